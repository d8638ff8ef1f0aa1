using Godot;
using System;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Tutorial level browser: fetches the list through API, shows one button per level with the
/// player's rank, and loads the chosen level.
/// </summary>
public class PlayTutorial : PanelContainer
{
	//Signal delegates
	[Signal]
	private delegate void Cancel();
	
	//Constants
	public const int RANK_WIDTH = 4;
	/// <summary>
	/// Column widths in characters; the header and every button row use the same widths so the
	/// columns line up when the button theme uses a monospaced font.
	/// </summary>
	public const int TITLE_WIDTH = 55;
	public const int TAGS_WIDTH = 15;
	public const int CREATOR_WIDTH = 15;

	//Public node references
	public API API;
	public App App;
	public AppData AppData;
	public CompletedMenu CompletedMenu;
	public Gameplay Gameplay;
	public Label HeaderLabel;
	public VBoxContainer LevelListContainer;
	public Button RefreshButton;
	
	//Public variables
	public List<LevelInfo> TutorialLevels;
	public Theme ButtonTheme;

	//Called when the node enters the scene tree for the first time
	public override void _Ready()
	{
		//Get node references
		API = this.GetNode<API>("/root/App/API");
		App = this.GetNode<App>("/root/App");
		AppData = this.GetNode<AppData>("/root/App/AppData");
		Gameplay = this.GetNode<Gameplay>("/root/App/Gameplay");
		CompletedMenu = Gameplay.GetNode<CompletedMenu>("CompletedMenu");
		HeaderLabel = FindNode("HeaderLabel", true, true) as Label;
		LevelListContainer = FindNode("LevelListContainer", true, true) as VBoxContainer;
		RefreshButton = FindNode("RefreshButton", true, true) as Button;
		
		//Set initial values
		TutorialLevels = new List<LevelInfo>();
		// Rank column is right-aligned to 4 characters, matching the widest rank text "999+".
		HeaderLabel.Text = string.Format("{0," + RANK_WIDTH + "}  {1,-" + TITLE_WIDTH + "}  {2,-" + TAGS_WIDTH + "}  {3,-" + CREATOR_WIDTH + "}  Updated",
				"Rank", "Title", "Tags", "Creator");
		ButtonTheme = GD.Load<Theme>("res://Style/LevelButton.tres");
		
		//Attach signal handlers
		API.Connect("LevelListTutorialSucceeded", this, "LevelListTutorialSucceeded");
		API.Connect("LevelListTutorialFailed", this, "LevelListTutorialFailed");
		API.Connect("LevelGetSucceeded", this, "LevelGetSucceeded");
		API.Connect("LevelGetFailed", this, "LevelGetFailed");
		API.Connect("RanksReceived", this, "UpdateAllRanks");
		App.Connect("UserLoggedOut", this, "ClearRanks");
		CompletedMenu.Connect("RankChanged", this, "UpdateOneRank");
	}

	//Called when the API tutorial level list query succeeds
	public void LevelListTutorialSucceeded()
	{
		//Update variables
		TutorialLevels = API.TutorialLevels;
		
		//Update the level buttons
		UpdateLevelButtons();
		
		//Remove the wait overlay
		App.HideWait();
	}

	//Called when the API tutorial level list query fails
	public void LevelListTutorialFailed()
	{
		//Remove the wait overlay
		App.HideWait();
		
		//Show an alert
		App.ShowAlert("Failed to get the list of levels. Please try again later.");
	}

	//Called when signal RankChanged is received
	public void UpdateOneRank(int LevelID, int Rank)
	{
		//Set the rank in the level array
		if (SetRank(LevelID, Rank))
		{
			//Update the level buttons
			UpdateLevelButtons();
		}
	}

	//Called when the RanksReceived signal is received
	public void UpdateAllRanks(Godot.Collections.Dictionary Ranks)
	{
		bool Changed = false;
		
		//Set each rank in the level array
		foreach (var LevelID_ in Ranks.Keys)
		{
			// Dictionary keys and values arrive as Variants, so they are converted through their
			// string form into ints.
			var LevelID = LevelID_.ToString().ToInt();
			var Rank = Ranks[LevelID_].ToString().ToInt();
			if (SetRank(LevelID, Rank))
			{
				// Buttons are rebuilt only once after the loop, and only if at least one listed
				// level matched.
				Changed = true;
			}
		}
		
		//Update the level buttons
		if (Changed)
		{
			UpdateLevelButtons();
		}
	}

	//Changes the rank displayed for the specified level in the level array
	public bool SetRank(int LevelID, int Rank)
	{
		// Stops at the first matching LevelID; if IDs repeat, only the first entry is updated.
		foreach (var Level in TutorialLevels)
		{
			if (Level.LevelID == LevelID)
			{
				//Update rank
				Level.Rank = Rank;
				return true;
			}
		}
		// False when the level is not in the tutorial list, so callers can skip a needless
		// rebuild.
		return false;
	}

	//Called when player logs out
	public void ClearRanks()
	{
		// A rank of 0 shows as a blank rank column.
		foreach (var Level in TutorialLevels)
		{
			//Reset rank indicator
			Level.Rank = 0;
		}

		//Update level buttons
		UpdateLevelButtons();
	}

	//Removes the current level buttons and creates new ones
	public void UpdateLevelButtons()
	{
		//Remove existing buttons
		foreach (Button Button_ in LevelListContainer.GetChildren())
		{
			// QueueFree frees at the end of the frame, so old and new buttons are both children
			// until then.
			Button_.QueueFree();
		}
		
		//Create buttons
		foreach (var Level in TutorialLevels)
		{
			//Apply formatting
			string RankText = "";
			// Ranks above 999 are capped at "999+" so they fit the 4-character column; 0 or less
			// shows blank.
			if (Level.Rank > 999) RankText = "999+";
			else if (Level.Rank > 0) RankText = Level.Rank.ToString();
			// Each field is cut to its column width so a long title cannot push the later columns
			// out of line.
			string TitleText = Level.Title.Left(TITLE_WIDTH);
			string TagsText = string.Join(", ", Level.Tags).Left(TAGS_WIDTH);
			string CreatorText = Level.Creator.Left(CREATOR_WIDTH);
			string ButtonText = string.Format("{0," + RANK_WIDTH + "}  {1,-" + TITLE_WIDTH + "}  {2,-" + TAGS_WIDTH + "}  {3,-" + CREATOR_WIDTH + "}  {4}",
				RankText, TitleText, TagsText, CreatorText, Level.Updated);
			// SizeFlagsHorizontal 0 keeps the button at its minimum width instead of filling the
			// container.
			var Button_ = new Button
			{
				Theme = ButtonTheme,
				RectMinSize = new Vector2(864, 20),
				SizeFlagsHorizontal = 0,
				Text = ButtonText
			};
			
			//Attach signal handler
			Button_.Connect("pressed", this, "PlayTutorialItemSelected", new Godot.Collections.Array { Level.LevelID });
			
			//Add to the scene tree
			LevelListContainer.AddChild(Button_);
		}
	}

	//Called when a tutorial level is selected
	public void PlayTutorialItemSelected(int LevelID)
	{
		//Show the wait overlay
		App.ShowWait();
		
		//Send API request
		API.LevelGet(LevelID);
	}

	//Called when the API level get query succeeds
	public void LevelGetSucceeded()
	{
		//Remove the wait overlay
		App.HideWait();
		
		//Switch to the gameplay scene
		App.GoToGameplay();
	}
	
	//Called when the API level get query fails
	public void LevelGetFailed()
	{
		//Remove the wait overlay
		App.HideWait();
		
		//Show an alert
		App.ShowAlert("Failed to load the level. Please try again later.");
	}

	//Called when the refresh button is pressed
	public void RefreshButtonPressed()
	{
		//Show the wait overlay
		App.ShowWait();
		
		//Send API request
		API.LevelListTutorial();
	}

	//Called when the Cancel button is pressed
	public void CancelButtonPressed()
	{
		//Emit signal
		EmitSignal("Cancel");
	}
}
