using System;
using System.Collections.Generic;
using Godot;

public class EditorLoadLevel : Control
{

	// Max lengths for each field
	public const int TITLE_WIDTH    = 55;
	public const int ADDED_WIDTH    = 10;
	public const int UPDATED_WIDTH  = 10;
	public const int PUBLIC_WIDTH    = 6;

	// Onready variables
	public API          API;
	public App          App;
	public LineEdit     SearchLineEdit;
	public Label        HeaderLabel;
	public VBoxContainer  LevelListContainer;
	public Button       RefreshButton;

	// Signals
	[Signal] private delegate void LevelLoaded();

	// Other variables
	public List<LevelInfo>  MyLevels;
	public Theme            ButtonTheme;





	// Called when the node enters the scene tree for the first time.
	public override void _Ready()
	{
		// Resolves nodes by absolute path, so this dialog only works while App and API are loaded
		// at those paths under the root.
		API                 = GetNode<API>                  ( "/root/App/API" );
		App                 = GetNode<App>                  ( "/root/App" );
		SearchLineEdit      = FindNode( "SearchLineEdit", true, true ) as LineEdit;
		HeaderLabel         = FindNode( "HeaderLabel", true, true ) as Label;
		LevelListContainer  = FindNode( "LevelListContainer", true, true ) as VBoxContainer;
		RefreshButton       = FindNode( "RefreshButton", true, true ) as Button;

		// Starts empty so UpdateLevelButtons can run before the first MyLevelsUpdated signal
		// without a null list.
		MyLevels = new List<LevelInfo>();

		// Prepare the header
		HeaderLabel.Text = String.Format( "{0,-" + TITLE_WIDTH.ToString() + "}  {1,-" + ADDED_WIDTH.ToString() + "}  {2,-" + UPDATED_WIDTH.ToString() + "}  {3,-" + PUBLIC_WIDTH.ToString() + "}",
			"Title", "Added", "Updated", "Public" );

		// Preload resources
		ButtonTheme = GD.Load<Theme>( "res://Style/LevelButton.tres" );

		// Attach events
		API.Connect( "LevelListMineSucceeded",  this,  "LevelListMineSucceeded"     );
		// Each handler name must match a public method here exactly, because Godot binds signals
		// by string and a mismatch fails only at runtime.
		API.Connect( "LevelListMineFailed",     this,  "LevelListMineFailed"        );

		API.Connect( "LevelGetMineSucceeded",   this,    "LevelGetMineSucceeded"      );
		API.Connect( "LevelGetMineFailed",      this,    "LevelGetMineFailed"         );
		API.Connect( "MyLevelsUpdated",         this,    "APIMyLevelsUpdated"        );
	}

	// Triggered by API signal
	public void APIMyLevelsUpdated()
	{
		// Takes the API's list by reference rather than copying it, so later changes to
		// API.MyLevels show up here on the next redraw.
		MyLevels = API.MyLevels;
		UpdateLevelButtons();
	}

	// Triggered by API signal
	public void LevelListMineSucceeded()
	{
		// Only closes the wait overlay; the buttons are rebuilt when the API raises
		// MyLevelsUpdated, not here.
		App.HideWait();
	}

	// Triggered by API signal
	public void LevelListMineFailed()
	{
		App.HideWait();
		App.ShowAlert( "Failed to get the list of levels. Please try again later." );
	}

	// Triggered when the text of the search bar changed
	public void SearchLineEditTextChanged( string NewText )
	{
		UpdateLevelButtons();
	}

	// Create a button for each level that fits the current search result
	public void UpdateLevelButtons()
	{
		// Remove all old buttons first
		foreach ( Button ThisButton in LevelListContainer.GetChildren() )
		{
			// QueueFree defers removal to the end of the frame, so the old buttons stay children
			// until then while the new ones are appended after them.
			ThisButton.QueueFree();
		}

		// Create one button for each record, if they all fit within the search parameters
		foreach ( var Level in MyLevels )
		{
			// Empty or whitespace-only search text matches every level. FindN searches without
			// regard to case, so "rock" also finds "Rock".
			string SearchTerms = SearchLineEdit.Text.Trim();
			if ( SearchTerms == "" || Level.Title.FindN( SearchTerms ) != -1 )
			{
				// Fields are cut to their column width and then left-padded by the format string,
				// so every row lines up under the header. A 60-character title keeps its first 55
				// characters.
				string LevelTitle   = Level.Title.Left(     TITLE_WIDTH     );
				string LevelAdded   = Level.Added.Left(    ADDED_WIDTH     );
				string LevelUpdated = Level.Updated.Left(  UPDATED_WIDTH   );
				string LevelPublic  = Level.Public ?         "Yes"           :   "No"  ;

				var ThisText = String.Format( "{0,-" + TITLE_WIDTH.ToString() + "}  {1,-" + ADDED_WIDTH.ToString() + "}  {2,-" + UPDATED_WIDTH.ToString() + "}  {3,-" + PUBLIC_WIDTH.ToString() + "}",
					LevelTitle, LevelAdded, LevelUpdated, LevelPublic );

				// Create a new button
				var NewButton = new Button();
					NewButton.Theme = ButtonTheme;
					// The width is 64*11 = 704 pixels, and SizeFlagsHorizontal 0 keeps the
					// container from stretching the button past its minimum size.
					NewButton.RectMinSize = new Vector2( 64*11, 20 );
					NewButton.SizeFlagsHorizontal = 0;
					NewButton.Text = ThisText;
					// The level ID is bound as an extra argument, so the pressed signal calls
					// LevelItemSelected(LevelID) without needing any state of its own.
					NewButton.Connect( "pressed", this, "LevelItemSelected", new Godot.Collections.Array() { Level.LevelID } );

				// Add the button to the container
				LevelListContainer.AddChild( NewButton );
			}
		}
	}

	// Triggered when a level was seleted in the list
	public void LevelItemSelected( int LevelID )
	{
		App.ShowWait();
		API.LevelGetMine( LevelID );
	}

	// Triggered when the API signals that the load has been successfully acquired
	public void LevelGetMineSucceeded()
	{
		App.HideWait();
		// The dialog hides before the signal is emitted, so listeners of LevelLoaded see it
		// already closed.
		Hide();
		EmitSignal( "LevelLoaded" );
	}

	// Triggered when the API signals that the load failed
	public void LevelGetMineFailed()
	{
		App.HideWait();
		App.ShowAlert( "Failed to load the level. Please try again later." );
	}

	// Triggered when the refresh button was pressed
	public void RefreshButtonPressed()
	{
		// Shows the wait overlay; both the success handler and the failure handler of the list
		// request close it again.
		App.ShowWait();
		API.LevelListMine();
	}

	// Triggered when the cancel button was pressed
	public void CancelButtonPressed()
	{
		Hide();
	}

}
