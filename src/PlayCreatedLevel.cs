/*
 * Shows the user-created levels from the API as one fixed-width button per level, filtered by a
 * featured checkbox and a title search, and loads the level the player picks. A refresh asks the
 * API for the list; on success the API's level list is taken over and the buttons are rebuilt.
 * Pressing a level button requests that level, and success switches to gameplay. Rank updates
 * arrive from the API or from the completed menu and are written into the held levels before a
 * rebuild, and logging out zeroes them. Every handler relies on the node lookups and signal
 * connections made in _Ready.
 */
using Godot;
using System;
using System.Collections.Generic;

public class PlayCreatedLevel : PanelContainer
{
	[Signal]
	private delegate void Cancel();

	public const int RANK_WIDTH = 4;
	public const int TITLE_WIDTH = 55;
	public const int TAGS_WIDTH = 15;
	public const int CREATOR_WIDTH = 15;

	public API API;
	public App App;
	public AppData AppData;
	public CompletedMenu CompletedMenu;
	public Gameplay Gameplay;

	public CheckBox FeaturedCheckBox;
	public LineEdit SearchLineEdit;
	public Label HeaderLabel;
	public VBoxContainer LevelListContainer;
	public Button RefreshButton;

	public List<LevelInfo> CreatedLevels;
	public Theme ButtonTheme;

	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		API = GetNode<API>("/root/App/API");
		App = GetNode<App>("/root/App");
		AppData = GetNode<AppData>("/root/App/AppData");
		Gameplay = GetNode<Gameplay>("/root/App/Gameplay");
		CompletedMenu = Gameplay.GetNode<CompletedMenu>("CompletedMenu");

		FeaturedCheckBox = FindNode("FeaturedCheckBox", true, true) as CheckBox;
		SearchLineEdit = FindNode("SearchLineEdit", true, true) as LineEdit;
		HeaderLabel = FindNode("HeaderLabel", true, true) as Label;
		LevelListContainer = FindNode("LevelListContainer", true, true) as VBoxContainer;
		RefreshButton = FindNode("RefreshButton", true, true) as Button;

		CreatedLevels = new List<LevelInfo>();

		// The header uses the same widths as the button text, so the columns line up: rank
		// right-aligned in 4 characters, then title, tags and creator left-aligned and padded to
		// 55, 15 and 15.
		HeaderLabel.Text = string.Format("{0," + RANK_WIDTH + "}  {1,-" + TITLE_WIDTH + "}  {2,-" + TAGS_WIDTH + "}  {3,-" + CREATOR_WIDTH + "}  Updated", "Rank", "Title", "Tags", "Creator");

		// Restores the saved featured filter before any list is built.
		FeaturedCheckBox.Pressed = AppData.FilterFeatured;

		ButtonTheme = GD.Load<Theme>("res://Style/LevelButton.tres");

		API.Connect("LevelListSucceeded", this, nameof(LevelListSucceeded));
		API.Connect("LevelListFailed", this, nameof(LevelListFailed));
		API.Connect("LevelGetSucceeded", this, nameof(LevelGetSucceeded));
		API.Connect("LevelGetFailed", this, nameof(LevelGetFailed));
		API.Connect("RanksReceived", this, nameof(UpdateAllRanks));

		App.Connect("UserLoggedOut", this, nameof(ClearRanks));

		CompletedMenu.Connect("RankChanged", this, nameof(UpdateOneRank));
	}

	public void LevelListSucceeded()
	{
		// Takes the API's list object itself, so later rank writes in SetRank land on those
		// LevelInfo objects.
		CreatedLevels = API.CreatedLevels;
		UpdateLevelButtons();
		App.HideWait();
	}

	public void LevelListFailed()
	{
		App.HideWait();
		App.ShowAlert("Failed to get the list of levels. Please try again later.");
	}

	public void UpdateOneRank(int LevelID, int Rank)
	{
		// Rebuilds only when the level is in the current list.
		if (SetRank(LevelID, Rank))
		{
			UpdateLevelButtons();
		}
	}

	public void UpdateAllRanks(Godot.Collections.Dictionary Ranks)
	{
		bool WereAnyChanged = false;

		foreach (var key in Ranks.Keys)
		{
			// Keys and values are turned into level IDs and ranks by going through their string
			// form.
			var LevelID = key.ToString().ToInt();
			var Rank = Ranks[key].ToString().ToInt();

			if (SetRank(LevelID, Rank))
			{
				WereAnyChanged = true;
			}
		}

		// The list is rebuilt once for the whole batch, not once per rank.
		if (WereAnyChanged)
		{
			UpdateLevelButtons();
		}
	}

	/// <summary>
	/// Sets the rank on the first level with a matching ID and reports whether one was found, so
	/// callers can skip a needless rebuild.
	/// </summary>
	public bool SetRank(int LevelID, int Rank)
	{
		foreach (var level in CreatedLevels)
		{
			if (level.LevelID == LevelID)
			{
				level.Rank = Rank;
				return true;
			}
		}
		return false;
	}

	public void ClearRanks()
	{
		foreach (var level in CreatedLevels)
		{
			// A rank of 0 shows as a blank column, because only ranks above 0 are printed.
			level.Rank = 0;
		}
		UpdateLevelButtons();
	}

	public void FeaturedCheckBoxToggled(bool ButtonPressed)
	{
		AppData.FilterFeatured = ButtonPressed;
		AppData.SaveData();
		UpdateLevelButtons();
	}

	public void SearchLineEditTextChanged(string NewText)
	{
		UpdateLevelButtons();
	}

	public void UpdateLevelButtons()
	{
		// QueueFree frees the old buttons at the end of the frame rather than at once.
		foreach (Button child in LevelListContainer.GetChildren())
		{
			child.QueueFree();
		}

		foreach (var level in CreatedLevels)
		{
			if (FeaturedCheckBox.Pressed && !level.Tags.Contains("Featured"))
			{
				continue;
			}

			// The trimmed search text must occur somewhere in the title, and FindN matches without
			// regard to case.
			var SearchText = SearchLineEdit.Text.Trim();
			if (SearchText != "")
			{
				if (level.Title.FindN(SearchText) == -1)
				{
					continue;
				}
			}

			// Ranks of 0 or below stay blank, 1 to 999 print as they are, and anything above 999
			// becomes "999+", which still fits the 4-character column.
			var LevelRank = "";
			if (level.Rank > 999)
			{
				LevelRank = "999+";
			}
			else if (level.Rank > 0)
			{
				LevelRank = level.Rank.ToString();
			}

			// Each field is cut to its column width so long values do not push later columns out.
			// For example, tags "Featured, Puzzle" (16 characters) become "Featured, Puzzl".
			var LevelTitle = level.Title.Left(TITLE_WIDTH);
			var LevelTags = string.Join(", ", level.Tags).Left(TAGS_WIDTH);
			var LevelCreator = level.Creator.Left(CREATOR_WIDTH);
			var ButtonText = string.Format("{0," + RANK_WIDTH + "}  {1,-" + TITLE_WIDTH + "}  {2,-" + TAGS_WIDTH + "}  {3,-" + CREATOR_WIDTH + "}  {4}", LevelRank, LevelTitle, LevelTags, LevelCreator, level.Updated);

			var Button = new Button
			{
				Theme = ButtonTheme,
				RectMinSize = new Vector2(864, 20),
				SizeFlagsHorizontal = 0,
				Text = ButtonText,
			};
			// Binds the level ID as an extra argument, so the shared handler knows which level was
			// pressed.
			Button.Connect("pressed", this, nameof(PlayCreatedLevelItemSelected), new Godot.Collections.Array { level.LevelID });
			LevelListContainer.AddChild(Button);
		}
	}

	public void PlayCreatedLevelItemSelected(int LevelID)
	{
		App.ShowWait();
		// The wait overlay stays up until LevelGetSucceeded or LevelGetFailed hides it.
		API.LevelGet(LevelID);
	}

	public void LevelGetSucceeded()
	{
		App.HideWait();
		App.GoToGameplay();
	}

	public void LevelGetFailed()
	{
		App.HideWait();
		App.ShowAlert("Failed to load the level. Please try again later.");
	}

	public void RefreshButtonPressed()
	{
		App.ShowWait();
		API.LevelList();
	}

	public void CancelButtonPressed()
	{
		this.EmitSignal("Cancel");
	}
}
