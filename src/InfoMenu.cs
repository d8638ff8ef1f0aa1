/*
 * Fills the level information panel with title and creator text and a fixed-width high score table
 * built from the level's normal-difficulty scores. Its button handlers re-emit Play,
 * GenerateNewLevel and Quit as signals for other nodes. _Ready looks up the nodes it needs and
 * subscribes UpdateHighScores to the level's HighScoresUpdated signal, so the table is rebuilt
 * each time scores are loaded. UpdateInfoMenu is not tied to any signal here.
 */
using Godot;

public class InfoMenu : CenterContainer {

	public App App;
	public AppData AppData;
	public CompletedMenu CompletedMenu;
	public Level Level;

	public Label TitleLabel;
	public Label CreatorLabel;
	public PanelContainer HighScorePanelContainer;
	public VBoxContainer HighScoreVBoxContainer;
	public Label HighScoreHeaderLabel;
	public Button GenerateNewLevelButton;

	/// <summary>
	/// Column widths for the table. A positive width in a format item right-aligns the value and a
	/// negative one left-aligns it, so rank 3 in a width of 4 becomes "   3".
	/// </summary>
	private const int RANK_WIDTH = 4;
	private const int PLAYER_WIDTH = 20;
	private const int GEMS_WIDTH = 6;
	private const int TIME_ELAPSED_WIDTH = 12;
	private const int ADDED_WIDTH = 10;

	[Signal] private delegate void GenerateNewLevel();
	[Signal] private delegate void Play();
	[Signal] private delegate void Quit();

	public override void _Ready() {

		App = GetNode<App>("/root/App");
		AppData = GetNode<AppData>("/root/App/AppData");
		Level = GetNode<Level>("/root/App/Level");

		// FindNode searches recursively among owned nodes only; each "as" cast yields null if the
		// node is missing or of another type.
		TitleLabel = FindNode("TitleLabel", true, true) as Label;
		CreatorLabel = FindNode("CreatorLabel", true, true) as Label;
		HighScorePanelContainer = FindNode("HighScorePanelContainer", true, true) as PanelContainer;
		HighScoreVBoxContainer = FindNode("HighScoreVBoxContainer", true, true) as VBoxContainer;
		HighScoreHeaderLabel = FindNode("HighScoreHeaderLabel", true, true) as Label;
		GenerateNewLevelButton = FindNode("GenerateNewLevelButton", true, true) as Button;

		HighScoreHeaderLabel.Text = string.Format(
			"{0," + RANK_WIDTH + "}  {1,-" + PLAYER_WIDTH + "}  {2," + GEMS_WIDTH + "}  {3," + TIME_ELAPSED_WIDTH + "}  {4,-" + ADDED_WIDTH + "}", "Rank", "Player", "Gems", "Time Elapsed", "Added"
		);

		Level.Connect("HighScoresUpdated", this, "UpdateHighScores");

	}

	public void UpdateInfoMenu() {
		// Generated levels show fixed text and hide the score table; other levels show a title and
		// creator cut to 62 characters.
		if(Level.Context == Level.CONTEXT_GENERATED) {
			TitleLabel.Text = "Randomly Generated Level";
			CreatorLabel.Text = "by Randomizer";
			HighScorePanelContainer.Hide();
			GenerateNewLevelButton.Show();
		}
		else {
			TitleLabel.Text = Level.Title.Left(62);
			CreatorLabel.Text = ("by " + Level.Username).Left(62);
			HighScorePanelContainer.Show();
			GenerateNewLevelButton.Hide();
		}
	}

	public void UpdateHighScores() {

		// Every child must be a Label because the foreach casts each one. QueueFree removes the
		// old rows at the end of the frame, while the new rows below are added at once.
		foreach(Label ChildLabel in HighScoreVBoxContainer.GetChildren()) {
			ChildLabel.QueueFree();
		}

		foreach(HighScoreInfo HighScore in Level.HighScoresNormal) {
			var NewLabel = new Label();
			// Usernames are cut to the column width so the later columns stay aligned.
			NewLabel.Text = string.Format(
				"{0," + RANK_WIDTH + "}  {1,-" + PLAYER_WIDTH + "}  {2," + GEMS_WIDTH + "}  {3," + TIME_ELAPSED_WIDTH + "}  {4," + ADDED_WIDTH + "}",
				HighScore.Rank, HighScore.Username.Left(PLAYER_WIDTH), HighScore.Gems, HighScore.TimeElapsed, HighScore.AddedOn
			);
			// The logged-in user's own rows are drawn in yellow.
			if(App.IsLoggedIn() && HighScore.Username == AppData.Username) {
				NewLabel.Set("custom_colors/font_color", new Color(1, 1, 0, 1));
			}
			HighScoreVBoxContainer.AddChild(NewLabel);
		}
	}

	public void PlayButtonPressed() {
		EmitSignal("Play");
	}

	public void GenerateNewLevelButtonPressed() {
		EmitSignal("GenerateNewLevel");
	}

	public void QuitButtonPressed() {
		EmitSignal("Quit");
	}
}
