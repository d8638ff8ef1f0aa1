using Godot;

/// <summary>
/// Shown when the player reaches the exit: time and gems, play again, generate a new level (for
/// generated levels) and quit, and the registration of the score for a created level.
/// </summary>
public class CompletedMenu : CenterContainer
{
	[Signal] private delegate void PlayAgain();
	[Signal] private delegate void GenerateNewLevel();
	[Signal] private delegate void Quit();
	[Signal] private delegate void RankChanged(int LevelID, int Rank);

	public API API;
	public App App;
	public Level Level;
	public Playfield Current;

	public Label ResultLabel;
	public Label ScoreLabel;
	public Button GenerateNewLevelButton;

	public override void _Ready()
	{
		API = GetNode<API>("/root/App/API");
		App = GetNode<App>("/root/App");
		Level = GetNode<Level>("/root/App/Level");
		Current = GetNode<Playfield>("/root/App/Current");

		ResultLabel = FindNode("ResultLabel") as Label;
		ScoreLabel = FindNode("ScoreLabel") as Label;
		GenerateNewLevelButton = FindNode("GenerateNewLevelButton") as Button;

		API.Connect("HighScoreSubmitSucceeded", this, nameof(HighScoreSubmitSucceeded));
		API.Connect("HighScoreSubmitFailed", this, nameof(HighScoreSubmitFailed));
	}

	/// <summary>
	/// Called when a level starts: only generated levels offer a new one.
	/// </summary>
	public void UpdateCompletedMenu()
	{
		ResultLabel.Text = "";
		ScoreLabel.Text = "";
		GenerateNewLevelButton.Visible = Level.Context == Level.CONTEXT_GENERATED;
	}

	/// <summary>
	/// Called on completion. Scores are registered for created levels only, and only for a
	/// logged-in player; the time is sent in seconds at 5 cycles a second.
	/// </summary>
	public void UpdateScoreRegistration()
	{
		ResultLabel.Text = string.Format("Completed in {0} with {1} gems.", Current.Player.GetTimeElapsedAtCompletion(), Current.Player.Gems);
		if (Level.Context != Level.CONTEXT_CREATED || Level.LevelID == 0)
		{
			ScoreLabel.Text = "";
		}
		else if (!App.IsLoggedIn())
		{
			ScoreLabel.Text = "Log in to register your score.";
		}
		else
		{
			ScoreLabel.Text = "Registering your score...";
			API.HighScoreSubmit(Level.LevelID, Level.Version, "Normal", Current.Player.Gems, Current.Player.CyclesElapsedAtCompletion / 5.0f);
		}
	}

	public void HighScoreSubmitSucceeded(string Status, int Rank, int OldRank, int NewRank, int GemsDifference, float TimeElapsedDifference)
	{
		switch (Status)
		{
			case "New": ScoreLabel.Text = string.Format("Your score has been registered at rank {0}.", Rank); break;
			case "Improved": ScoreLabel.Text = string.Format("You improved your score by {0:0.0} seconds and {1} gems: rank {2} (was {3}).", -TimeElapsedDifference, GemsDifference, NewRank, OldRank); break;
			default: ScoreLabel.Text = string.Format("Your earlier score at rank {0} stands.", Rank); break;
		}
		EmitSignal("RankChanged", Level.LevelID, Rank);
	}

	public void HighScoreSubmitFailed(string Error)
	{
		ScoreLabel.Text = "Your score could not be registered: " + Error;
	}

	public void PlayAgainButtonPressed()
	{
		EmitSignal("PlayAgain");
	}

	public void GenerateNewLevelButtonPressed()
	{
		EmitSignal("GenerateNewLevel");
	}

	public void QuitButtonPressed()
	{
		EmitSignal("Quit");
	}
}
