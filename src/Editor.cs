/*
 * Runs the level editor screen in Godot: it finds its scene nodes and shared app objects in
 * _Ready, and Init, called afterwards, builds the entity palette and applies saved preferences.
 * Mouse input on the level goes through LevelGUIInput to one handler per Mode (draw, fill, corner,
 * select), and each handler turns pixel positions into 48-pixel tiles and edits the shared Level.
 * The select mode has two layers: a Selection rectangle and a FloatingSelection holding lifted or
 * pasted tiles, which gets written back into the level or dropped before most toolbar actions.
 * Actions that need a yes/no answer store a CONFIRM_CONTEXT_* value in ConfirmContext before
 * showing Confirm, and ConfirmOKPressed runs the stored action. Save, publish and unpublish show a
 * wait overlay and finish in the API result handlers.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Editor : Control
{

	//CONSTANTS
	public const int MODE_DRAW = 1;
	public const int MODE_FILL = 2;
	public const int MODE_CORNER = 3;
	public const int MODE_SELECT = 4;

	/// <summary>
	/// Duration in seconds of the zoom tween started by SetViewScale.
	/// </summary>
	public const float SCALE_SPEED = 0.25f;

	/// <summary>
	/// Values stored in ConfirmContext to remember which action the shared Confirm dialog is asking
	/// about; ConfirmOKPressed switches on them.
	/// </summary>
	public const int CONFIRM_CONTEXT_EXIT = 1;
	public const int CONFIRM_CONTEXT_NEW = 2;
	public const int CONFIRM_CONTEXT_LOAD = 3;
	public const int CONFIRM_CONTEXT_SAVE_PUBLISHED = 4;
	public const int CONFIRM_CONTEXT_SAVE_AS_NEW = 5;
	public const int CONFIRM_CONTEXT_PUBLISH = 6;
	public const int CONFIRM_CONTEXT_UNPUBLISH = 7;
	public const int CONFIRM_CONTEXT_CROP = 8;

	//MAJOR OBJECTS
	public API API;
	public App App;
	public AppData AppData;
	public EntityImage EntityImage;
	public Level Level;

	//CHILD NODES
	public EditorLoadLevel EditorLoadLevel;
	public ResizeLevel ResizeLevel;
	public LevelProperties LevelProperties;

	public Label LevelLabel;
	public Button SaveChangesButton;
	public Button PublishButton;
	public Button UnpublishButton;
	public PanelContainer NotLoggedInPanelContainer;
	public TextureRect PrimaryEntityTextureRect;
	public TextureRect SecondaryEntityTextureRect;
	public GridContainer EntitiesGridContainer;
	public GridContainer LettersGridContainer;
	public GridContainer DigitsGridContainer;
	public GridContainer SymbolsGridContainer;
	/// <summary>
	/// The six door and key buttons are not found in _Ready; AddEntityButton assigns them while the
	/// palette is built, so they stay null until Init has run CreateEntityButtons.
	/// </summary>
	public Button EntityKeyButton;
	public Button EntityDoorClosedButton;
	public Button EntityDoorOpenButton;
	public Button EntityDoorRemoteButtonButton;
	public Button EntityDoorRemoteClosedButton;
	public Button EntityDoorRemoteOpenButton;
	public CheckBox GridCheckBox;
	public Button DrawButton;
	public PanelContainer FillPanelContainer;
	public CheckBox MultiFillCheckBox;
	public PanelContainer SelectionPanelContainer;
	public PanelContainer FloatingSelectionPanelContainer;
	public CheckBox AutoDefloatCheckBox;
	public ScrollContainer LevelScrollContainer;
	public Control LevelSizeControl;
	public Control LevelScaleControl;
	public ColorRect LevelColorRect;
	public TileMap LevelTileMap;
	public ColorRect CornerColorRect;
	public Selection Selection;
	public FloatingSelection FloatingSelection;
	public Tween Tween;
	public Alert Alert;

	//OTHER OBJECTS
	public Confirm Confirm;
	public Theme EntityButtonTheme;

	//VARIABLES
	public int PrimaryEntity;
	public int SecondaryEntity;
	/// <summary>
	/// One of the MODE_* constants; it is 0 until Init sets MODE_DRAW, and Init relies on this so
	/// SetPrimaryEntity does not switch modes.
	/// </summary>
	public int Mode;
	/// <summary>
	/// Zoom divisor: the level is drawn at 1/Scale size, and the scroll and paste maths multiply by
	/// it to get back to unscaled tiles.
	/// </summary>
	public int Scale;
	public int ConfirmContext;
	/// <summary>
	/// Tiles copied from a selection, indexed [x, y]; a width of 0, the default, means nothing has
	/// been copied yet and PasteFloatingSelection refuses.
	/// </summary>
	public int CopyBufferWidth;
	public int CopyBufferHeight;
	public int[,] CopyBuffer;
	/// <summary>
	/// Left-button state from the previous select-mode event, used to tell a new press (false) from
	/// a drag (true).
	/// </summary>
	public bool SelectMouseLeftPressedLastFrame;
	

	/// <summary>
	/// Uses FindNode with recursive and owned set to true to look up children by name; each result
	/// is cast with "as", so a node of the wrong type becomes null.
	/// </summary>
	public override void _Ready()
	{

		//MAJOR OBJECTS
		API = GetNode<API>("/root/App/API");
		App = GetNode<App>("/root/App");
		AppData = GetNode<AppData>("/root/App/AppData");
		EntityImage = GetNode<EntityImage>("/root/App/EntityImage");
		Level = GetNode<Level>("/root/App/Level");

		//CHILD NODES
		EditorLoadLevel = FindNode("EditorLoadLevel", true, true) as EditorLoadLevel;
		ResizeLevel = FindNode("ResizeLevel", true, true) as ResizeLevel;
		LevelProperties = FindNode("LevelProperties", true, true) as LevelProperties;

		LevelLabel = FindNode("LevelLabel", true, true) as Label;
		SaveChangesButton = FindNode("SaveChangesButton", true, true) as Button;
		PublishButton = FindNode("PublishButton", true, true) as Button;
		UnpublishButton = FindNode("UnpublishButton", true, true) as Button;
		NotLoggedInPanelContainer = FindNode("NotLoggedInPanelContainer", true, true) as PanelContainer;
		PrimaryEntityTextureRect = FindNode("PrimaryEntityTextureRect", true, true) as TextureRect;
		SecondaryEntityTextureRect = FindNode("SecondaryEntityTextureRect", true, true) as TextureRect;
		EntitiesGridContainer = FindNode("EntitiesGridContainer", true, true) as GridContainer;
		LettersGridContainer = FindNode("LettersGridContainer", true, true) as GridContainer;
		DigitsGridContainer = FindNode("DigitsGridContainer", true, true) as GridContainer;
		SymbolsGridContainer = FindNode("SymbolsGridContainer", true, true) as GridContainer;
		GridCheckBox = FindNode("GridCheckBox", true, true) as CheckBox;
		DrawButton = FindNode("DrawButton", true, true) as Button;
		FillPanelContainer = FindNode("FillPanelContainer", true, true) as PanelContainer;
		MultiFillCheckBox = FindNode("MultiFillCheckBox", true, true) as CheckBox;
		SelectionPanelContainer = FindNode("SelectionPanelContainer", true, true) as PanelContainer;
		FloatingSelectionPanelContainer = FindNode("FloatingSelectionPanelContainer", true, true) as PanelContainer;
		AutoDefloatCheckBox = FindNode("AutoDefloatCheckBox", true, true) as CheckBox;
		LevelScrollContainer = FindNode("LevelScrollContainer", true, true) as ScrollContainer;
		LevelSizeControl = FindNode("LevelSizeControl", true, true) as Control;
		LevelScaleControl = FindNode("LevelScaleControl", true, true) as Control;
		LevelColorRect = FindNode("LevelColorRect", true, true) as ColorRect;
		LevelTileMap = FindNode("LevelTileMap", true, true) as TileMap;
		CornerColorRect = FindNode("CornerColorRect", true, true) as ColorRect;
		Selection = FindNode("Selection", true, true) as Selection;
		FloatingSelection = FindNode("FloatingSelection", true, true) as FloatingSelection;
		Tween = FindNode("Tween", true, true) as Tween;
		Alert = FindNode("Alert", true, true) as Alert;

		//OTHER OBJECTS
		Confirm = FindNode("Confirm", true, true) as Confirm;
		EntityButtonTheme = GD.Load<Theme>("res://Style/EntityButton.tres");

		//CALLBACKS
		Level.Connect("LevelCleared", this, nameof(LevelCleared));
		Level.Connect("SizeChanged", this, nameof(LevelSizeChanged));
		Level.Connect("ModifiedChanged", this, nameof(LevelModifiedChanged));
		Level.Connect("TitleChanged", this, nameof(LevelTitleChanged));
		Level.Connect("PublicChanged", this, nameof(LevelPublicChanged));
		API.Connect("LevelPublishFailed", this, nameof(APILevelPublishFailed));
		API.Connect("LevelPublishSucceeded", this, nameof(APILevelPublishSucceeded));
		API.Connect("LevelSaveFailed", this, nameof(APILevelSaveFailed));
		API.Connect("LevelSaveSucceeded", this, nameof(APILevelSaveSucceeded));
		API.Connect("LevelUnpublishFailed", this, nameof(APILevelUnpublishFailed));
		API.Connect("LevelUnpublishSucceeded", this, nameof(APILevelUnpublishSucceeded));
		FloatingSelection.Connect("visibility_changed", this, nameof(FloatingSelectionVisibilityChanged));
		EditorLoadLevel.Connect("LevelLoaded", this, nameof(EditorLoadLevelLevelLoaded));
		Alert.Connect("OK", this, nameof(AlertOKPressed));
		Confirm.Connect("OK", this, nameof(ConfirmOKPressed));
		Confirm.Connect("Cancel", this, nameof(ConfirmCancelPressed));
	}

	/// <summary>
	/// Must run after _Ready. The floating selection's TileMap gets the same TileSet as the level
	/// so lifted tiles look identical, with or without the grid overlay.
	/// </summary>
	public void Init()
	{
		LevelTileMap.TileSet = AppData.EditorGrid ? EntityImage.TilesWithGrid : EntityImage.Tiles;
		FloatingSelection.TileMap.TileSet = LevelTileMap.TileSet;
		CreateEntityButtons();
		SetPrimaryEntity(Entity.BOULDER);
		SetSecondaryEntity(Entity.DIRT);
		Mode = MODE_DRAW;
		(FindNode($"ScaleButton{AppData.EditorScale}", true, true) as Button).Pressed = true;
		// Immediate mode sets the sizes at once and skips writing AppData, since the value was
		// just read from it.
		SetViewScale(AppData.EditorScale, true);
		GridCheckBox.Pressed = AppData.EditorGrid;
		MultiFillCheckBox.Pressed = AppData.EditorMultiFill;
		AutoDefloatCheckBox.Pressed = AppData.EditorAutoDefloat;
	}

	/// <summary>
	/// Builds a fresh 64x32 level: a titanium border ring, dirt inside, the entry at tile (1,1) and
	/// the exit replacing the border tile at (0,1). Modified is then cleared so the new level
	/// counts as unsaved-free, and scrolling and both selection layers are reset.
	/// </summary>
	public void Reset()
	{
		Level.Clear();
		Level.SetSize(64, 32);
		Level.DrawBox(0, 0, Level.Width, Level.Height, Entity.WALL_TITANIUM_0000);
		Level.DrawFilledBox(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT);
		Level.Draw(1, 1, Entity.ENTRY);
		Level.Draw(0, 1, Entity.EXIT);
		Level.Modified = false;
		LevelScrollContainer.ScrollHorizontal = 0;
		LevelScrollContainer.ScrollVertical = 0;
		DeselectSelection();
		DiscardFloatingSelection();
	}
	
	/// <summary>
	/// Shows the not-logged-in panel over the editor when App reports no user.
	/// </summary>
	public void LoggedInStateChanged()
	{
		if (App.IsLoggedIn())
		{
			NotLoggedInPanelContainer.Hide();
		}
		else
		{
			NotLoggedInPanelContainer.Show();
		}
	}
	
	/// <summary>
	/// Takes a pixel position and reports which quarter of its 48-pixel tile it falls in. Example:
	/// (100, 30) gives (4, 30) after the modulo; y is not below 24 and x is below 24, so it returns
	/// CORNER_BIT_BOTTOM_LEFT.
	/// </summary>
	public int GetTileBit(Vector2 Position)
	{
		Vector2 TilePosition = Position % new Vector2(48, 48);
		if (TilePosition.y < 24)
		{
			if (TilePosition.x < 24) { return Entity.CORNER_BIT_TOP_LEFT; }
			else { return Entity.CORNER_BIT_TOP_RIGHT; }
		}
		else
		{
			if (TilePosition.x < 24) { return Entity.CORNER_BIT_BOTTOM_LEFT; }
			else {return Entity.CORNER_BIT_BOTTOM_RIGHT; }
		}
	}

	/// <summary>
	/// Swaps the toolbar panels when a floating selection appears or goes away; the plain selection
	/// panel only comes back if the editor is still in select mode.
	/// </summary>
	public void FloatingSelectionVisibilityChanged()
	{
		if (FloatingSelection.Visible)
		{
			SelectionPanelContainer.Hide();
			FloatingSelectionPanelContainer.Show();
		}
		else
		{
			if (Mode == MODE_SELECT) { SelectionPanelContainer.Show(); }
			FloatingSelectionPanelContainer.Hide();
		}
	}
	
	/// <summary>
	/// Fill reacts only to button events, while the other modes take every mouse event, motion
	/// included, so holding a button and dragging keeps acting.
	/// </summary>
	public void LevelGUIInput(InputEvent Event)
	{
		switch (Mode)
		{
			case MODE_DRAW:
				if (Event is InputEventMouse)
				{
					HandleDrawInput(Event as InputEventMouse);
				}
				break;
			case MODE_FILL:
				if (Event is InputEventMouseButton)
				{
					HandleFillInput(Event as InputEventMouseButton);
				}
				break;
			case MODE_CORNER:
				if (Event is InputEventMouse)
				{
					HandleCornerInput(Event as InputEventMouse);
				}
				break;
			case MODE_SELECT:
				if (Event is InputEventMouse)
				{
					HandleSelectInput(Event as InputEventMouse);
					// Stored after the handler runs, so during HandleSelectInput the flag still
					// holds the previous event's state; mask bit 1 is the left button.
					SelectMouseLeftPressedLastFrame = ((Event as InputEventMouse).ButtonMask & 1) != 0;
				}
				break;
		}
	}
	
	/// <summary>
	/// Ignores events with no button held. Bit 1 is left and bit 2 is right, and the left test
	/// comes first, so holding both paints the primary entity.
	/// </summary>
	public void HandleDrawInput(InputEventMouse Event)
	{
		if (Event.ButtonMask == 0) { return; }
		// Pixels are divided by 48, the tile size, and floored; e.g. x = 100 becomes tile 2.
		Vector2 TilePosition = (Event.Position / 48).Floor();
		if ((Event.ButtonMask & 1) != 0)
		{
			int EntityID = PrimaryEntity;
			// The upward acid entity is replaced by whichever variant AutoCorrectAcid picks from
			// the neighbouring tiles.
			if (EntityID == Entity.ACID_UP) { EntityID = AutoCorrectAcid((int)TilePosition.x, (int)TilePosition.y); }
			Level.Draw((int)TilePosition.x, (int)TilePosition.y, EntityID);
		}
		else if ((Event.ButtonMask & 2) != 0)
		{
			int EntityID = SecondaryEntity;
			if (EntityID == Entity.ACID_UP) { EntityID = AutoCorrectAcid((int)TilePosition.x, (int)TilePosition.y); }
			Level.Draw((int)TilePosition.x, (int)TilePosition.y, EntityID);
		}
	}

	/// <summary>
	/// Acts once per press, never on release or motion. Without multi-fill, one fill switches back
	/// to draw mode and presses DrawButton so the toggle matches.
	/// </summary>
	public void HandleFillInput(InputEventMouseButton Event)
	{
		if (!Event.Pressed) { return; }
		Vector2 TilePosition = (Event.Position / 48).Floor();
		if (Event.ButtonIndex == 1)
		{
			Level.Fill((int)TilePosition.x, (int)TilePosition.y, PrimaryEntity);
			if (!MultiFillCheckBox.Pressed)
			{
				DrawButton.Pressed = true;
				ModeButtonPressed(MODE_DRAW);
			}
		}
		else if (Event.ButtonIndex == 2)
		{
			Level.Fill((int)TilePosition.x, (int)TilePosition.y, SecondaryEntity);
			if (!MultiFillCheckBox.Pressed)
			{
				DrawButton.Pressed = true;
				ModeButtonPressed(MODE_DRAW);
			}
		}
	}
	
	/// <summary>
	/// Moves a marker over the half-tile quadrant under the cursor, green when
	/// Level.CornerModeValid accepts the tile and red otherwise, then rounds (left) or squares
	/// (right) that corner.
	/// </summary>
	public void HandleCornerInput(InputEventMouse Event)
	{
		Vector2 TilePosition = (Event.Position / 48).Floor();
		// Snaps to the 24-pixel quadrant grid; e.g. (100, 30) / 24 floors to (4, 1), giving a
		// marker at (96, 24).
		Vector2 CornerTilePosition = (Event.Position / 24).Floor() * 24;
		int Bit = GetTileBit(Event.Position);
		CornerColorRect.Color = Level.CornerModeValid((int)TilePosition.x, (int)TilePosition.y) ? new Color(0, 0.75f, 0, 0.5f) : new Color(1, 0, 0, 0.5f);
		CornerColorRect.RectPosition = CornerTilePosition;
		if ((Event.ButtonMask & 1) != 0)
		{
			Level.RoundCorner((int)TilePosition.x, (int)TilePosition.y, Bit);
		}
		else if ((Event.ButtonMask & 2) != 0)
		{
			Level.SquareCorner((int)TilePosition.x, (int)TilePosition.y, Bit);
		}
	}
	
	/// <summary>
	/// While a floating selection is shown, left presses grab or drop it and left drags move it.
	/// Otherwise the right button clears the selection, hover updates the hotspot, a left press
	/// starts or grabs the selection, and a left drag creates, moves or resizes it by the stored
	/// hotspot.
	/// </summary>
	public void HandleSelectInput(InputEventMouse Event)
	{
		if (FloatingSelection.Visible)
		{
			Vector2 TilePosition = (Event.Position / 48).Floor();
			if ((Event.ButtonMask & 1) == 0) { return; }
			// On a new press inside the floating selection, OriginTile records which tile of it
			// was grabbed; a press outside commits or drops it.
			if (!SelectMouseLeftPressedLastFrame)
			{
				if (Event.Position.x >= FloatingSelection.RectPosition.x &&
					Event.Position.x < FloatingSelection.RectPosition.x + FloatingSelection.RectSize.x &&
					Event.Position.y >= FloatingSelection.RectPosition.y &&
					Event.Position.y < FloatingSelection.RectPosition.y + FloatingSelection.RectSize.y)
				{
					FloatingSelection.OriginTile = TilePosition - FloatingSelection.RectPosition / 48;
				}
				else
				{
					// This hides the floating selection, so the check below lets the same click go
					// on to the plain-selection code.
					DefloatOrDiscardFloatingSelection();
				}
			}
			else
			{
				// Dragging keeps the size and places the grabbed tile under the cursor, then
				// pushes the box back inside the level. Example: width 4, OriginTile.x 1, cursor
				// at tile 64 in a 64-wide level gives Left 63, Right 66, clamped to Right 63, Left
				// 60.
				int CurrentLeft = (int)FloatingSelection.RectPosition.x / 48;
				int CurrentTop = (int)FloatingSelection.RectPosition.y / 48;
				// Right and Bottom are inclusive tile indices, hence the minus 1 after dividing
				// the far edge by 48.
				int CurrentRight = (int)(FloatingSelection.RectPosition.x + FloatingSelection.RectSize.x) / 48 - 1;
				int CurrentBottom = (int)(FloatingSelection.RectPosition.y + FloatingSelection.RectSize.y) / 48 - 1;
				int Width = CurrentRight - CurrentLeft + 1;
				int Height = CurrentBottom - CurrentTop + 1;
				int Left = (int)(TilePosition.x - FloatingSelection.OriginTile.x);
				int Top = (int)(TilePosition.y - FloatingSelection.OriginTile.y);
				int Right = Left + Width - 1;
				int Bottom = Top + Height - 1;
				if (Left < 0)
				{
					Left = 0;
					Right = Left + Width - 1;
				}
				if (Top < 0)
				{
					Top = 0;
					Bottom = Top + Height - 1;
				}
				if (Right > Level.Width- 1)
				{
					Right = Level.Width - 1;
					Left = Right - Width + 1;
				}
				if (Bottom > Level.Height - 1)
				{
					Bottom = Level.Height - 1;
					Top = Bottom - Height + 1;
				}
				FloatingSelection.RectPosition = new Vector2(Left, Top) * 48;
				FloatingSelection.RectSize = new Vector2(Right - Left + 1, Bottom - Top + 1) * 48;
			}
		}
		if (FloatingSelection.Visible) { return; }
		// The right button clears the selection but does not return, so left-button handling below
		// can still run in the same event.
		if ((Event.ButtonMask & 2) != 0)
		{
			DeselectSelection();
		}
		Vector2 CursorTile = (Event.Position / 48).Floor();
		if ((Event.ButtonMask & 1) == 0)
		{
			// With no left button held, only the hotspot under the cursor is updated, which
			// decides what the next press does.
			Selection.UpdateHotspot(Event.Position);
		}
		else
		{
			if (!SelectMouseLeftPressedLastFrame)
			{
				// A press outside the existing selection's border or body starts a new one-tile
				// selection here. The centre hotspot grabs the whole selection for moving.
				if (Selection.Hotspot == Selection.HOTSPOT_OUTSIDE)
				{
					Selection.OriginTile = CursorTile;
					Selection.RectPosition = CursorTile * 48;
					Selection.RectSize = new Vector2(48, 48);
					Selection.Hotspot = Selection.HOTSPOT_NEW;
					Selection.UpdateBorder();
					Selection.Show();
				}
				else if (Selection.Hotspot == Selection.HOTSPOT_CENTER)
				{
					Selection.OriginTile = CursorTile - Selection.RectPosition / 48;
				}
			}
			else
			{
				// The current selection in inclusive tile bounds, which each hotspot case below
				// overwrites in part.
				int Left = (int)Selection.RectPosition.x / 48;
				int Top = (int)Selection.RectPosition.y / 48;
				int Right = (int)(Selection.RectPosition.x + Selection.RectSize.x) / 48 - 1;
				int Bottom = (int)(Selection.RectPosition.y + Selection.RectSize.y) / 48 - 1;
				switch (Selection.Hotspot)
				{
					case Selection.HOTSPOT_NEW:
						// Spans the start tile and the cursor, with the cursor clamped into the
						// level. Example: origin (10, 5) and cursor (7, 8) give Left 7, Top 5,
						// Right 10, Bottom 8.
						Left = (int)Mathf.Min(Selection.OriginTile.x, Mathf.Clamp(CursorTile.x, 0f, Level.Width - 1));
						Top = (int)Mathf.Min(Selection.OriginTile.y, Mathf.Clamp(CursorTile.y, 0f, Level.Height - 1));
						Right = (int)Mathf.Max(Selection.OriginTile.x, Mathf.Clamp(CursorTile.x, 0f, Level.Width - 1));
						Bottom = (int)Mathf.Max(Selection.OriginTile.y, Mathf.Clamp(CursorTile.y, 0f, Level.Height - 1));
						break;
					case Selection.HOTSPOT_CENTER:
						// Same move-and-push-inside rule as the floating selection above, with
						// OriginTile as the grab offset.
						int Width = Right - Left + 1;
						int Height = Bottom - Top + 1;
						Left = (int)(CursorTile.x - Selection.OriginTile.x);
						Top = (int)(CursorTile.y - Selection.OriginTile.y);
						Right = Left + Width - 1;
						Bottom = Top + Height - 1;
						if (Left < 0)
						{
							Left = 0;
							Right = Left + Width - 1;
						}
						if (Top < 0)
						{
							Top = 0;
							Bottom = Top + Height - 1;
						}
						if (Right > Level.Width - 1)
						{
							Right = Level.Width - 1;
							Left = Right - Width + 1;
						}
						if (Bottom > Level.Height - 1)
						{
							Bottom = Level.Height - 1;
							Top = Bottom - Height + 1;
						}
						break;
					case Selection.HOTSPOT_TOP_LEFT:
						// Each edge is clamped between the level border and the opposite edge, so
						// the selection can shrink to one tile but never turns inside out.
						Top = (int)Mathf.Clamp(CursorTile.y, 0f, Bottom);
						Left = (int)Mathf.Clamp(CursorTile.x, 0f, Right);
						break;
					case Selection.HOTSPOT_TOP:
						Top = (int)Mathf.Clamp(CursorTile.y, 0f, Bottom);
						break;
					case Selection.HOTSPOT_TOP_RIGHT:
						Top = (int)Mathf.Clamp(CursorTile.y, 0f, Bottom);
						Right = (int)Mathf.Clamp(CursorTile.x, Left, Level.Width - 1);
						break;
					case Selection.HOTSPOT_LEFT:
						Left = (int)Mathf.Clamp(CursorTile.x, 0f, Right);
						break;
					case Selection.HOTSPOT_RIGHT:
						Right = (int)Mathf.Clamp(CursorTile.x, Left, Level.Width - 1);
						break;
					case Selection.HOTSPOT_BOTTOM_LEFT:
						Bottom = (int)Mathf.Clamp(CursorTile.y, Top, Level.Height - 1);
						Left = (int)Mathf.Clamp(CursorTile.x, 0f, Right);
						break;
					case Selection.HOTSPOT_BOTTOM:
						Bottom = (int)Mathf.Clamp(CursorTile.y, Top, Level.Height - 1);
						break;
					case Selection.HOTSPOT_BOTTOM_RIGHT:
						Bottom = (int)Mathf.Clamp(CursorTile.y, Top, Level.Height - 1);
						Right = (int)Mathf.Clamp(CursorTile.x, Left, Level.Width - 1);
						break;
				}
				Selection.RectPosition = new Vector2(Left, Top) * 48;
				Selection.RectSize = new Vector2(Right - Left + 1, Bottom - Top + 1) * 48;
			}
		}
	}
	
	/// <summary>
	/// Exit, New, Load and the other toolbar actions first clear the selection and commit or drop
	/// any floating tiles, so those changes land before the level's state is checked.
	/// </summary>
	public void ExitButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (Level.Modified)
		{
			ConfirmContext = CONFIRM_CONTEXT_EXIT;
			Confirm.Show("The level has been modified. Are you sure you want to exit?");
		}
		else
		{
			ExitEditor();
		}
	}
	
	/// <summary>
	/// Asks before discarding modified work; otherwise starts over at once.
	/// </summary>
	public void NewButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (Level.Modified)
		{
			ConfirmContext = CONFIRM_CONTEXT_NEW;
			Confirm.Show("The level has been modified. Are you sure you want to start over?");
		}
		else
		{
			NewLevel();
		}
	}
	
	/// <summary>
	/// Loading needs a login; a modified level asks first, and ListLevels opens the load dialog.
	/// </summary>
	public void LoadButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (!App.IsLoggedIn())
		{
			Alert.Show("You must be logged in to load levels.");
			return;
		}
		if (Level.Modified)
		{
			ConfirmContext = CONFIRM_CONTEXT_LOAD;
			Confirm.Show("The level has been modified. Are you sure you want to load?");
		}
		else
		{
			ListLevels();
		}
	}
	
	/// <summary>
	/// Saving over a published level needs confirmation because of the consequences stated in the
	/// message; unpublished levels save straight away.
	/// </summary>
	public void SaveChangesButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (!App.IsLoggedIn())
		{
			Alert.Show("You must be logged in to save levels.");
			return;
		}
		if (Level.Public)
		{
			ConfirmContext = CONFIRM_CONTEXT_SAVE_PUBLISHED;
			Confirm.Show("You are about to save changes to a published level. This will unpublish the\r\nlevel and reset its high score list. If you still want others to be able to play\r\nthis level, you will need to re-publish it afterwards.");
		}
		else
		{
			SaveLevel(false);
		}
	}
	
	/// <summary>
	/// A positive LevelID means the level already exists on the server, so saving a copy is
	/// confirmed first.
	/// </summary>
	public void SaveAsNewButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (!App.IsLoggedIn())
		{
			Alert.Show("You must be logged in to save levels.");
			return;
		}
		if (Level.LevelID > 0)
		{
			ConfirmContext = CONFIRM_CONTEXT_SAVE_AS_NEW;
			Confirm.Show("Are you sure you want to save this as a new level rather than overwrite the existing one?");
		}
		else
		{
			SaveLevel(true);
		}
	}
	
	public void ResizeButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		ResizeLevel.Show();
	}
	
	public void PropertiesButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		LevelProperties.Show();
	}
	
	/// <summary>
	/// Plays the level only when Level.GetErrors returns an empty list; otherwise all errors are
	/// shown.
	/// </summary>
	public void TestButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		List<string> Errors = Level.GetErrors();
		if (Errors.Count > 0)
		{
			ShowErrors(Errors);
		}
		else
		{
			App.GoToGameplay();
		}
	}
	
	/// <summary>
	/// Checks in turn: logged in, title set, no unsaved changes, no level errors. The first failure
	/// shows its message and stops before the confirm dialog.
	/// </summary>
	public void PublishButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (!App.IsLoggedIn())
		{
			Alert.Show("You must be logged in to publish levels.");
			return;
		}
		if (Level.Title == "")
		{
			Alert.Show("Please give the level a title before publishing. (Click the Properties button.)");
			return;
		}
		if (Level.Modified)
		{
			Alert.Show("There are unsaved changes to the level. Please save them before publishing.");
			return;
		}
		List<string> Errors = Level.GetErrors();
		if (Errors.Count > 0)
		{
			ShowErrors(Errors);
			return;
		}
		ConfirmContext = CONFIRM_CONTEXT_PUBLISH;
		Confirm.Show("Are you sure you want to publish this level?");
	}
	
	public void UnpublishButtonPressed()
	{
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		if (!App.IsLoggedIn())
		{
			Alert.Show("You must be logged in to unpublish levels.");
			return;
		}
		ConfirmContext = CONFIRM_CONTEXT_UNPUBLISH;
		Confirm.Show("Are you sure you want to unpublish this level? This will prevent others from\r\nplaying it. (You can re-publish it later, if you wish.)");
	}

	public void LogInButtonPressed()
	{
		App.ShowLogInForm();
	}

	public void CreateAccountButtonPressed()
	{
		App.ShowCreateAccountForm();
	}

	/// <summary>
	/// Connected per palette button with its entity ID bound as an extra argument; left picks the
	/// primary entity and right the secondary.
	/// </summary>
	public void EntityButtonGUIInput(InputEvent Event, int EntityID)
	{
		if (!(Event is InputEventMouseButton)) { return; }
		InputEventMouseButton MouseEvent = Event as InputEventMouseButton;
		if (MouseEvent.ButtonIndex == 1)
		{
			SetPrimaryEntity(EntityID);
		}
		else if (MouseEvent.ButtonIndex == 2)
		{
			SetSecondaryEntity(EntityID);
		}
	}

	/// <summary>
	/// Picking an entity from corner or select mode switches back to draw mode, since those modes
	/// don't paint.
	/// </summary>
	public void SetPrimaryEntity(int Entity)
	{
		PrimaryEntity = Entity;
		PrimaryEntityTextureRect.Texture = EntityImage.GetTile(Entity);
		if (Mode == MODE_CORNER || Mode == MODE_SELECT)
		{
			DrawButton.Pressed = true;
			ModeButtonPressed(MODE_DRAW);
		}
	}

	public void SetSecondaryEntity(int Entity)
	{
		SecondaryEntity = Entity;
		SecondaryEntityTextureRect.Texture = EntityImage.GetTile(Entity);
		if (Mode == MODE_CORNER || Mode == MODE_SELECT)
		{
			DrawButton.Pressed = true;
			ModeButtonPressed(MODE_DRAW);
		}
	}

	public void ScaleButtonPressed(int NewScale)
	{
		SetViewScale(NewScale);
	}

	/// <summary>
	/// Swaps both tile maps between the plain and gridded tile sets and saves the choice.
	/// </summary>
	public void GridCheckBoxToggled(bool ButtonPressed)
	{
		LevelTileMap.TileSet = ButtonPressed ? EntityImage.TilesWithGrid : EntityImage.Tiles;
		FloatingSelection.TileMap.TileSet = LevelTileMap.TileSet;
		AppData.EditorGrid = ButtonPressed;
		AppData.SaveData();
	}

	/// <summary>
	/// Sets which option panels and corner marker are visible. Leaving select mode clears the
	/// selection and commits or drops floating tiles, so neither lingers in other modes.
	/// </summary>
	public void ModeButtonPressed(int NewMode)
	{
		Mode = NewMode;
		FillPanelContainer.Visible = Mode == MODE_FILL;
		SelectionPanelContainer.Visible = Mode == MODE_SELECT;
		if (Mode == MODE_CORNER)
		{
			// Starts the corner marker fully transparent until HandleCornerInput colours it.
			CornerColorRect.Color = new Color(1, 1, 1, 0);
			CornerColorRect.Show();
		}
		else
		{
			CornerColorRect.Hide();
		}
		if (Mode != MODE_SELECT)
		{
			DeselectSelection();
			DefloatOrDiscardFloatingSelection();
		}
	}

	public void MultiFillCheckBoxToggled(bool ButtonPressed)
	{
		AppData.EditorMultiFill = ButtonPressed;
		AppData.SaveData();
	}

	/// <summary>
	/// Copies the selected tiles into CopyBuffer without changing the level. The bounds are clipped
	/// to the level with Max and Min, so the buffer never reads outside it.
	/// </summary>
	public void SelectionCopyButtonPressed()
	{
		if (!Selection.Visible)
		{
			Alert.Show("No selection to copy.");
			return;
		}
		int Left = (int)Mathf.Max(Selection.RectPosition.x / 48, 0);
		int Top = (int)Mathf.Max(Selection.RectPosition.y / 48, 0);
		int Right = (int)Mathf.Min((Selection.RectPosition.x + Selection.RectSize.x) / 48 - 1, Level.Width - 1);
		int Bottom = (int)Mathf.Min((Selection.RectPosition.y + Selection.RectSize.y) / 48 - 1, Level.Height - 1);
		CopyBufferWidth = Right - Left + 1;
		CopyBufferHeight = Bottom - Top + 1;
		CopyBuffer = new int[CopyBufferWidth, CopyBufferHeight];
		for (int i = 0; i < CopyBufferHeight; i++)
		{
			for (int j = 0; j < CopyBufferWidth; j++)
			{
				CopyBuffer[j, i] = Level.GetTile(Left + j, Top + i);
			}
		}
	}

	public void SelectionPasteButtonPressed()
	{
		PasteFloatingSelection();
	}

	/// <summary>
	/// Lifts the selected tiles into the floating selection at the same spot and fills the vacated
	/// cells with SecondaryEntity. The TileMap cells use coordinates relative to the floating
	/// selection's corner.
	/// </summary>
	public void SelectionFloatButtonPressed()
	{
		if (!Selection.Visible) { return; }
		int Left = (int)Mathf.Max(Selection.RectPosition.x / 48, 0);
		int Top = (int)Mathf.Max(Selection.RectPosition.y / 48, 0);
		int Right = (int)Mathf.Min((Selection.RectPosition.x + Selection.RectSize.x) / 48 - 1, Level.Width - 1);
		int Bottom = (int)Mathf.Min((Selection.RectPosition.y + Selection.RectSize.y) / 48 - 1, Level.Height - 1);
		DeselectSelection();
		int Width = Right - Left + 1;
		int Height = Bottom - Top + 1;
		FloatingSelection.SetSize(Width, Height);
		FloatingSelection.TileMap.Clear();
		for (int i = 0; i < Height; i++)
		{
			for (int j = 0; j < Width; j++)
			{
				FloatingSelection.TileMap.SetCell(j, i, Level.GetTile(Left + j, Top + i));
				Level.Draw(Left + j, Top + i, SecondaryEntity);
			}
		}
		FloatingSelection.RectPosition = new Vector2(Left, Top) * 48;
		FloatingSelection.Show();
	}

	/// <summary>
	/// Replaces the selection with a prebuilt acid pool in the floating selection: a top row of
	/// ACID_UP between two acid wall pieces, over a row of acid walls. Example: width 5 gives acid
	/// in columns 1 to 3.
	/// </summary>
	public void SelectionAcidButtonPressed()
	{
		if (!Selection.Visible) { return; }
		int Left = (int)Mathf.Max(Selection.RectPosition.x / 48, 0);
		int Top = (int)Mathf.Max(Selection.RectPosition.y / 48, 0);
		int Right = (int)Mathf.Min((Selection.RectPosition.x + Selection.RectSize.x) / 48 - 1, Level.Width - 1);
		int Bottom = (int)Mathf.Min((Selection.RectPosition.y + Selection.RectSize.y) / 48 - 1, Level.Height - 1);
		// Requires width at least 3 and height exactly 2, matching the two-row pool built below.
		if (Right - Left + 1 < 3 || Bottom - Top + 1 != 2)
		{
			Alert.Show("The selection must be at least 3 tiles wide and exactly 2 tiles tall to be\r\nfilled with acid.");
			return;
		}
		DeselectSelection();
		int Width = Right - Left + 1;
		int Height = Bottom - Top + 1;
		FloatingSelection.SetSize(Width, Height);
		FloatingSelection.TileMap.Clear();
		FloatingSelection.TileMap.SetCell(0, 0, Entity.WALL_ACID_0010);
		FloatingSelection.TileMap.SetCell(0, 1, Entity.WALL_ACID_0100);
		for (int i = 1; i < Width - 1; i++)
		{
			FloatingSelection.TileMap.SetCell(i, 0, Entity.ACID_UP);
			FloatingSelection.TileMap.SetCell(i, 1, Entity.WALL_ACID_0000);
		}
		FloatingSelection.TileMap.SetCell(Width - 1, 0, Entity.WALL_ACID_0001);
		FloatingSelection.TileMap.SetCell(Width - 1, 1, Entity.WALL_ACID_1000);
		FloatingSelection.RectPosition = new Vector2(Left, Top) * 48;
		FloatingSelection.Show();
	}
	
	/// <summary>
	/// Only asks for confirmation; the crop itself happens in CropToSelection after OK.
	/// </summary>
	public void SelectionCropButtonPressed()
	{
		if (!Selection.Visible)
		{
			Alert.Show("No selection to crop.");
			return;
		}
		ConfirmContext = CONFIRM_CONTEXT_CROP;
		Confirm.Show("This will remove EVERYTHING outside the selection. This cannot be undone.\r\nAre you sure?");
	}

	public void SelectionDeselectButtonPressed()
	{
		DeselectSelection();
	}

	/// <summary>
	/// Copies the floating tiles, in their current flipped or rotated state, into CopyBuffer; the
	/// size in tiles comes from RectSize divided by 48.
	/// </summary>
	public void FloatingSelectionCopyButtonPressed()
	{
		if (!FloatingSelection.Visible) { return; }
		CopyBufferWidth = (int)FloatingSelection.RectSize.x / 48;
		CopyBufferHeight = (int)FloatingSelection.RectSize.y / 48;
		CopyBuffer = new int[CopyBufferWidth, CopyBufferHeight];
		for (int i = 0; i < CopyBufferHeight; i++)
		{
			for (int j = 0; j < CopyBufferWidth; j++)
			{
				CopyBuffer[j, i] = FloatingSelection.TileMap.GetCell(j, i);
			}
		}
	}

	public void FloatingSelectionPasteButtonPressed()
	{
		PasteFloatingSelection();
	}

	public void FloatingSelectionFlipHButtonPressed()
	{
		FloatingSelection.FlipHorizontal();
	}

	public void FloatingSelectionFlipVButtonPressed()
	{
		FloatingSelection.FlipVertical();
	}

	/// <summary>
	/// Rotating clockwise swaps width and height, so the check compares the current width with the
	/// level height and the current height with the level width.
	/// </summary>
	public void FloatingSelectionRotateButtonPressed()
	{
		int Width = (int)FloatingSelection.RectSize.x / 48;
		int Height = (int)FloatingSelection.RectSize.y / 48;
		if (Width > Level.Height || Height > Level.Width)
		{
			Alert.Show("Not enough room to rotate.");
			return;
		}
		FloatingSelection.RotateClockwise();
		int Left = (int)FloatingSelection.RectPosition.x / 48;
		int Top = (int)FloatingSelection.RectPosition.y / 48;
		// Pushes the rotated block back inside the level using the swapped sizes: the old Height
		// is the new width and the old Width the new height.
		if (Left < 0) { Left = 0; }
		if (Left > Level.Width - Height) { Left = Level.Width - Height; }
		if (Top < 0) { Top = 0; }
		if (Top > Level.Height - Width) { Top = Level.Height - Width; }
		FloatingSelection.RectPosition = new Vector2(Left, Top) * 48;
	}

	public void FloatingSelectionDefloatButtonPressed()
	{
		DefloatFloatingSelection();
	}

	public void FloatingSelectionDiscardButtonPressed()
	{
		DiscardFloatingSelection();
	}

	public void AutoDefloatCheckBoxToggled(bool ButtonPressed)
	{
		AppData.EditorAutoDefloat = ButtonPressed;
		AppData.SaveData();
	}

	/// <summary>
	/// Switches the six key and door palette buttons to one colour: icons change and each gui_input
	/// connection is replaced so the bound entity ID matches. The code treats each kind's six
	/// colours as consecutive IDs starting at its _0 constant.
	/// </summary>
	public void DoorKeyColorButtonPressed(int DoorKeyColor)
	{
		EntityKeyButton.Icon = EntityImage.GetTile(Entity.KEY_COLOR_0 + DoorKeyColor);
		EntityDoorClosedButton.Icon = EntityImage.GetTile(Entity.DOOR_CLOSED_COLOR_0 + DoorKeyColor);
		EntityDoorOpenButton.Icon = EntityImage.GetTile(Entity.DOOR_OPEN_COLOR_0 + DoorKeyColor);
		EntityDoorRemoteButtonButton.Icon = EntityImage.GetTile(Entity.DOOR_REMOTE_BUTTON_COLOR_0 + DoorKeyColor);
		EntityDoorRemoteClosedButton.Icon = EntityImage.GetTile(Entity.DOOR_REMOTE_CLOSED_COLOR_0 + DoorKeyColor);
		EntityDoorRemoteOpenButton.Icon = EntityImage.GetTile(Entity.DOOR_REMOTE_OPEN_COLOR_0 + DoorKeyColor);
		// Disconnect comes first because the connection to the same method already exists, with
		// the old bound ID.
		EntityKeyButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityDoorClosedButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityDoorOpenButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityDoorRemoteButtonButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityDoorRemoteClosedButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityDoorRemoteOpenButton.Disconnect("gui_input", this, nameof(EntityButtonGUIInput));
		EntityKeyButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.KEY_COLOR_0 + DoorKeyColor });
		EntityDoorClosedButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.DOOR_CLOSED_COLOR_0 + DoorKeyColor });
		EntityDoorOpenButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.DOOR_OPEN_COLOR_0 + DoorKeyColor });
		EntityDoorRemoteButtonButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.DOOR_REMOTE_BUTTON_COLOR_0 + DoorKeyColor });
		EntityDoorRemoteClosedButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.DOOR_REMOTE_CLOSED_COLOR_0 + DoorKeyColor });
		EntityDoorRemoteOpenButton.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { Entity.DOOR_REMOTE_OPEN_COLOR_0 + DoorKeyColor });
		// If the primary entity is a coloured key or door, it becomes the same kind in the new
		// colour. Example: DOOR_CLOSED_COLOR_2 with colour 4 becomes DOOR_CLOSED_COLOR_0 + 4.
		if (PrimaryEntity >= Entity.KEY_COLOR_0 && PrimaryEntity <= Entity.KEY_COLOR_5)
		{
			SetPrimaryEntity(Entity.KEY_COLOR_0 + DoorKeyColor);
		}
		else if (PrimaryEntity >= Entity.DOOR_CLOSED_COLOR_0 && PrimaryEntity <= Entity.DOOR_CLOSED_COLOR_5)
		{
			SetPrimaryEntity(Entity.DOOR_CLOSED_COLOR_0 + DoorKeyColor);
		}
		else if (PrimaryEntity >= Entity.DOOR_OPEN_COLOR_0 && PrimaryEntity <= Entity.DOOR_OPEN_COLOR_5)
		{
			SetPrimaryEntity(Entity.DOOR_OPEN_COLOR_0 + DoorKeyColor);
		}
		else if (PrimaryEntity >= Entity.DOOR_REMOTE_BUTTON_COLOR_0 && PrimaryEntity <= Entity.DOOR_REMOTE_BUTTON_COLOR_5)
		{
			SetPrimaryEntity(Entity.DOOR_REMOTE_BUTTON_COLOR_0 + DoorKeyColor);
		}
		else if (PrimaryEntity >= Entity.DOOR_REMOTE_CLOSED_COLOR_0 && PrimaryEntity <= Entity.DOOR_REMOTE_CLOSED_COLOR_5)
		{
			SetPrimaryEntity(Entity.DOOR_REMOTE_CLOSED_COLOR_0 + DoorKeyColor);
		}
		else if (PrimaryEntity >= Entity.DOOR_REMOTE_OPEN_COLOR_0 && PrimaryEntity <= Entity.DOOR_REMOTE_OPEN_COLOR_5)
		{
			SetPrimaryEntity(Entity.DOOR_REMOTE_OPEN_COLOR_0 + DoorKeyColor);
		}
		if (SecondaryEntity >= Entity.KEY_COLOR_0 && SecondaryEntity <= Entity.KEY_COLOR_5)
		{
			SetSecondaryEntity(Entity.KEY_COLOR_0 + DoorKeyColor);
		}
		else if (SecondaryEntity >= Entity.DOOR_CLOSED_COLOR_0 && SecondaryEntity <= Entity.DOOR_CLOSED_COLOR_5)
		{
			SetSecondaryEntity(Entity.DOOR_CLOSED_COLOR_0 + DoorKeyColor);
		}
		else if (SecondaryEntity >= Entity.DOOR_OPEN_COLOR_0 && SecondaryEntity <= Entity.DOOR_OPEN_COLOR_5)
		{
			SetSecondaryEntity(Entity.DOOR_OPEN_COLOR_0 + DoorKeyColor);
		}
		else if (SecondaryEntity >= Entity.DOOR_REMOTE_BUTTON_COLOR_0 && SecondaryEntity <= Entity.DOOR_REMOTE_BUTTON_COLOR_5)
		{
			SetSecondaryEntity(Entity.DOOR_REMOTE_BUTTON_COLOR_0 + DoorKeyColor);
		}
		else if (SecondaryEntity >= Entity.DOOR_REMOTE_CLOSED_COLOR_0 && SecondaryEntity <= Entity.DOOR_REMOTE_CLOSED_COLOR_5)
		{
			SetSecondaryEntity(Entity.DOOR_REMOTE_CLOSED_COLOR_0 + DoorKeyColor);
		}
		else if (SecondaryEntity >= Entity.DOOR_REMOTE_OPEN_COLOR_0 && SecondaryEntity <= Entity.DOOR_REMOTE_OPEN_COLOR_5)
		{
			SetSecondaryEntity(Entity.DOOR_REMOTE_OPEN_COLOR_0 + DoorKeyColor);
		}
		// Always ends in draw mode so the newly coloured item can be painted at once.
		DrawButton.Pressed = true;
		ModeButtonPressed(MODE_DRAW);
	}

	public void LevelCleared()
	{
	}
	
	/// <summary>
	/// LevelSizeControl reserves the scaled area for the scroll container while LevelColorRect
	/// keeps the full unscaled size. Example: 64 tiles wide at Scale 2 gives a 1536-pixel minimum
	/// width and a 3072-pixel rect.
	/// </summary>
	public void LevelSizeChanged()
	{
		LevelSizeControl.RectMinSize = new Vector2(Level.Width * 48 / Scale, Level.Height * 48 / Scale);
		LevelColorRect.RectSize = new Vector2(Level.Width * 48, Level.Height * 48);
	}

	/// <summary>
	/// The label shows at most 72 characters of the title, "Untitled" when empty, and a trailing *
	/// while modified. Save Changes stays disabled for a level with LevelID 0 or with no changes.
	/// </summary>
	public void LevelModifiedChanged(bool Modified)
	{
		LevelLabel.Text = "Level: " + (Level.Title != "" ? Level.Title.Left(72) : "Untitled") + (Modified ? "*" : "");
		SaveChangesButton.Disabled = Level.LevelID == 0 || !Modified;
	}

	public void LevelTitleChanged(String Title)
	{
		LevelLabel.Text = "Level: " + (Title != "" ? Title.Left(72) : "Untitled") + (Level.Modified ? "*" : "");
	}

	/// <summary>
	/// Only one of Publish and Unpublish is visible, matching the level's public state.
	/// </summary>
	public void LevelPublicChanged(bool Public)
	{
		PublishButton.Visible = !Public;
		UnpublishButton.Visible = Public;
	}

	public void AlertOKPressed()
	{
		Alert.Hide();
	}
	
	/// <summary>
	/// Runs the action whose CONFIRM_CONTEXT_* value was stored just before the dialog opened.
	/// </summary>
	public void ConfirmOKPressed()
	{
		Confirm.Hide();
		switch (ConfirmContext)
		{
			case CONFIRM_CONTEXT_EXIT:
				ExitEditor();
				break;
			case CONFIRM_CONTEXT_NEW:
				NewLevel();
				break;
			case CONFIRM_CONTEXT_LOAD:
				ListLevels();
				break;
			case CONFIRM_CONTEXT_SAVE_PUBLISHED:
				SaveLevel(false);
				break;
			case CONFIRM_CONTEXT_SAVE_AS_NEW:
				SaveLevel(true);
				break;
			case CONFIRM_CONTEXT_PUBLISH:
				PublishLevel();
				break;
			case CONFIRM_CONTEXT_UNPUBLISH:
				UnpublishLevel();
				break;
			case CONFIRM_CONTEXT_CROP:
				CropToSelection();
				break;
		}
	}

	public void ConfirmCancelPressed()
	{
		Confirm.Hide();
	}
	
	/// <summary>
	/// Each API result handler hides the wait overlay shown when the request started and reports
	/// the outcome in the alert.
	/// </summary>
	public void APILevelPublishFailed()
	{
		App.HideWait();
		Alert.Show("Failed to publish the level. Please try again later.");
	}

	public void APILevelPublishSucceeded()
	{
		App.HideWait();
		Alert.Show("The level has been published.");
	}
	
	public void APILevelSaveFailed()
	{
		App.HideWait();
		Alert.Show("Failed to save the level. Please try again later.");
	}
	
	/// <summary>
	/// The success message text comes from the API signal.
	/// </summary>
	public void APILevelSaveSucceeded(string Text)
	{
		App.HideWait();
		Alert.Show(Text);
	}	

	public void APILevelUnpublishFailed()
	{
		App.HideWait();
		Alert.Show("Failed to unpublish the level. Please try again later.");
	}

	public void APILevelUnpublishSucceeded()
	{
		App.HideWait();
		Alert.Show("The level has been unpublished.");
	}
	
	/// <summary>
	/// Converts the selection to inclusive tile bounds and refuses to crop unless it lies wholly
	/// inside the level; Level.Crop receives the inclusive bounds.
	/// </summary>
	public void CropToSelection()
	{
		int Left = (int)Selection.RectPosition.x / 48;
		int Top = (int)Selection.RectPosition.y / 48;
		int Right = (int)(Selection.RectPosition.x + Selection.RectSize.x) / 48 - 1;
		int Bottom = (int)(Selection.RectPosition.y + Selection.RectSize.y) / 48 - 1;
		if (Left < 0 || Top < 0 || Right > Level.Width - 1 || Bottom > Level.Height - 1)
		{
			Alert.Show("The selection must be completely inside the level to be cropped.");
			return;
		}
		Level.Crop(Left, Top, Right, Bottom);
		DeselectSelection();
	}

	public void DeselectSelection()
	{
		Selection.Hide();
	}

	/// <summary>
	/// Builds the floating selection from CopyBuffer and centres it in the visible part of the
	/// level, clamped so it fits. Anything already floating is committed or dropped first.
	/// </summary>
	public void PasteFloatingSelection()
	{
		if (CopyBufferWidth == 0)
		{
			Alert.Show("Nothing to paste.");
			return;
		}
		if (CopyBufferWidth > Level.Width || CopyBufferHeight > Level.Height)
		{
			Alert.Show("Not enough room to paste.");
			return;
		}
		DeselectSelection();
		DefloatOrDiscardFloatingSelection();
		FloatingSelection.SetSize(CopyBufferWidth, CopyBufferHeight);
		FloatingSelection.TileMap.Clear();
		for (int i = 0; i < CopyBufferHeight; i++)
		{
			for (int j = 0; j < CopyBufferWidth; j++)
			{
				FloatingSelection.TileMap.SetCell(j, i, CopyBuffer[j, i]);
			}
		}
		// Scroll offsets are in zoomed pixels, so dividing by 48 and multiplying by Scale gives
		// tiles. Example: Scale 2, scroll 480, view 960 wide gives Left 20 and Right 59; a 10-wide
		// buffer lands at X = 20 + (40 - 10) / 2 = 35.
		int Left = Mathf.RoundToInt((LevelScrollContainer.ScrollHorizontal / 48f) * Scale);
		int Top = Mathf.RoundToInt((LevelScrollContainer.ScrollVertical / 48f) * Scale);
		int Right = Mathf.Min(Level.Width - 1, Mathf.RoundToInt(Left + (LevelScrollContainer.RectSize.x / 48f) * Scale - 1));
		int Bottom = Mathf.Min(Level.Height - 1, Mathf.RoundToInt(Top + (LevelScrollContainer.RectSize.y / 48f) * Scale - 1));
		int X = Left + (Right - Left + 1 - CopyBufferWidth) / 2;
		int Y = Top + (Bottom - Top + 1 - CopyBufferHeight) / 2;
		if (X < 0) { X = 0; }
		if (X > Level.Width - CopyBufferWidth) { X = Level.Width - CopyBufferWidth; }
		if (Y < 0) { Y = 0; }
		if (Y > Level.Height - CopyBufferHeight) { Y = Level.Height - CopyBufferHeight; }
		FloatingSelection.RectPosition = new Vector2(X, Y) * 48;
		FloatingSelection.Show();
	}

	/// <summary>
	/// Writes each floating tile into the level at its position and skips cells outside the level,
	/// then hides the floating selection. Does nothing when none is shown.
	/// </summary>
	public void DefloatFloatingSelection()
	{
		if (!FloatingSelection.Visible) { return; }
		int Left = (int)FloatingSelection.RectPosition.x / 48;
		int Top = (int)FloatingSelection.RectPosition.y / 48;
		int Right = (int)(FloatingSelection.RectPosition.x + FloatingSelection.RectSize.x) / 48 - 1;
		int Bottom = (int)(FloatingSelection.RectPosition.y + FloatingSelection.RectSize.y) / 48 - 1;
		for (int i = Top; i <= Bottom; i++)
		{
			for (int j = Left; j <= Right; j++)
			{
				if (j >= 0 && i >= 0 && j <= Level.Width - 1 && i <= Level.Height - 1)
				{
					Level.Draw(j, i, FloatingSelection.TileMap.GetCell(j - Left, i - Top));
				}
			}
		}
		FloatingSelection.Hide();
	}

	/// <summary>
	/// Hiding is enough to drop the tiles; the level was already changed when they were lifted.
	/// </summary>
	public void DiscardFloatingSelection()
	{
		FloatingSelection.Hide();
	}

	/// <summary>
	/// The auto-defloat checkbox decides whether floating tiles are committed or lost whenever
	/// another action clears them.
	/// </summary>
	public void DefloatOrDiscardFloatingSelection()
	{
		if (AutoDefloatCheckBox.Pressed)
		{
			DefloatFloatingSelection();
		}
		else
		{
			DiscardFloatingSelection();
		}
	}

	/// <summary>
	/// Fills the general palette from a fixed list of entity IDs, then adds 26 letters, 10 digits
	/// and 22 symbols as consecutive IDs counted from CHAR_A, CHAR_0 and CHAR_ARROW_UP.
	/// </summary>
	public void CreateEntityButtons()
	{
		int[] EntityList = {
			0, 5, 3, 4, 240, 190, 193, 196, 208, 199, 202, 205,
			11, 26, 15, 20, 12, 27, 17, 23, 7, 28, 30, 33,
			97, 98, 99, 100, 102, 103, 104, 105, 113, 114, 115, 106,
			224, 34, 38, 39, 123, 65, 84, 75, 122, 46, 58, 52,
			124, 125, 126, 127, 40
		};
		foreach (int Entity in EntityList)
		{
			AddEntityButton(EntitiesGridContainer, Entity);
		}

		for (int i = 0; i < 26; i++)
		{
			AddEntityButton(LettersGridContainer, Entity.CHAR_A + i);
		}

		for (int i = 0; i < 10; i++)
		{
			AddEntityButton(DigitsGridContainer, Entity.CHAR_0 + i);
		}

		for (int i = 0; i < 22; i++)
		{
			AddEntityButton(SymbolsGridContainer, Entity.CHAR_ARROW_UP + i);
		}
	}

	/// <summary>
	/// An ID of -1 adds an empty 50x50 spacer instead of a button. Each real button binds its ID to
	/// EntityButtonGUIInput, and the colour-0 key and door buttons are kept in fields for
	/// DoorKeyColorButtonPressed.
	/// </summary>
	public void AddEntityButton(GridContainer GridContainer, int EntityID)
	{
		if (EntityID == -1)
		{
			Control Control = new Control();
			Control.RectMinSize = new Vector2(50, 50);
			GridContainer.AddChild(Control);
		}
		else
		{
			Button Button = new Button();
			// Named by entity, so the buttons can be told apart without their icons.
			Button.Name = "Entity" + EntityID;
			Button.RectMinSize = new Vector2(48, 48);
			Button.Icon = EntityImage.GetTile(EntityID);
			Button.Theme = EntityButtonTheme;
			Button.Connect("gui_input", this, nameof(EntityButtonGUIInput), new Godot.Collections.Array { EntityID });
			GridContainer.AddChild(Button);
			switch (EntityID) //ugly, but it works
			{
				case Entity.KEY_COLOR_0: EntityKeyButton = Button; break;
				case Entity.DOOR_OPEN_COLOR_0: EntityDoorOpenButton = Button; break;
				case Entity.DOOR_CLOSED_COLOR_0: EntityDoorClosedButton = Button; break;
				case Entity.DOOR_REMOTE_BUTTON_COLOR_0: EntityDoorRemoteButtonButton = Button; break;
				case Entity.DOOR_REMOTE_OPEN_COLOR_0: EntityDoorRemoteOpenButton = Button; break;
				case Entity.DOOR_REMOTE_CLOSED_COLOR_0: EntityDoorRemoteClosedButton = Button; break;
			}
		}
	}

	public void ExitEditor()
	{
		App.GoToMainMenu();
	}
	
	/// <summary>
	/// Builds the same starting level as Reset, but leaves scrolling and selections alone.
	/// </summary>
	public void NewLevel()
	{
		Level.Clear();
		Level.SetSize(64, 32);
		Level.DrawBox(0, 0, Level.Width, Level.Height, Entity.WALL_TITANIUM_0000);
		Level.DrawFilledBox(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT);
		Level.Draw(0, 1, Entity.EXIT);
		Level.Draw(1, 1, Entity.ENTRY);
		Level.Modified = false;
	}

	/// <summary>
	/// Opens the load dialog and fetches the level list only if it is still empty, so an earlier
	/// list is reused.
	/// </summary>
	public void ListLevels()
	{
		EditorLoadLevel.Show();
		if (EditorLoadLevel.MyLevels.Count == 0)
		{
			EditorLoadLevel.RefreshButtonPressed();
		}
	}

	/// <summary>
	/// The wait overlay stays until an API result signal reaches one of the handlers above.
	/// </summary>
	public void SaveLevel(bool AsNew)
	{
		App.ShowWait();
		API.LevelSave(AsNew);
	}

	public void PublishLevel()
	{
		App.ShowWait();
		API.LevelPublish();
	}

	public void UnpublishLevel()
	{
		App.ShowWait();
		API.LevelUnpublish();
	}

	/// <summary>
	/// Joins the errors one per line; Trim drops the trailing line break.
	/// </summary>
	public void ShowErrors(List<string> Errors)
	{
		string Text = "";
		foreach (string Error in Errors)
		{
			Text += Error + "\r\n";
		}
		Text = Text.Trim();
		Alert.Show(Text);
	}

	/// <summary>
	/// Hides the corner marker by making it transparent once the mouse leaves the level.
	/// </summary>
	public void LevelColorRectMouseExited()
	{
		if (Mode == MODE_CORNER)
		{
			CornerColorRect.Color = new Color(1, 1, 1, 0);
		}
	}

	/// <summary>
	/// Zoom works by scaling LevelScaleControl to 1/Scale and sizing LevelSizeControl to match, so
	/// the scroll range follows. Example: Scale 4 gives a rect scale of 0.25.
	/// </summary>
	public void SetViewScale(int NewScale, bool Immediate = false)
	{
		Scale = NewScale;
		Vector2 NewMinSize = new Vector2(Level.Width * 48 / Scale, Level.Height * 48 / Scale);
		Vector2 NewRectScale = new Vector2(1.0f / Scale, 1.0f / Scale);
		if (Immediate)
		{
			LevelSizeControl.RectMinSize = NewMinSize;
			LevelScaleControl.RectScale = NewRectScale;
		}
		else
		{
			AppData.EditorScale = Scale;
			AppData.SaveData();
			// Clears running tweens so a new zoom replaces one still in progress.
			Tween.RemoveAll();
			Tween.InterpolateProperty(LevelSizeControl, "rect_min_size", null, NewMinSize, SCALE_SPEED, Tween.TransitionType.Sine, Tween.EaseType.Out, 0);
			Tween.InterpolateProperty(LevelScaleControl, "rect_scale", null, NewRectScale, SCALE_SPEED, Tween.TransitionType.Sine, Tween.EaseType.Out, 0);
			Tween.Start();
		}
	}

	/// <summary>
	/// The tests run in a fixed order: three walls in the row above, then below, then the column to
	/// the left, then right. The first match wins, and ACID_UP is the fallback.
	/// </summary>
	public int AutoCorrectAcid(int X, int Y)
	{
		// Example: drawing at (5,3) with acid walls at (4,4), (5,4) and (6,4), but not all three
		// of (4,2), (5,2) and (6,2), gives ACID_UP.
		if (Level.IsAcidWall(X - 1, Y - 1) && Level.IsAcidWall(X, Y - 1) && Level.IsAcidWall(X + 1, Y - 1))
		{
			return Entity.ACID_DOWN;
		}
		if (Level.IsAcidWall(X - 1, Y + 1) && Level.IsAcidWall(X, Y + 1) && Level.IsAcidWall(X + 1, Y + 1))
		{
			return Entity.ACID_UP;
		}
		if (Level.IsAcidWall(X - 1, Y - 1) && Level.IsAcidWall(X - 1, Y) && Level.IsAcidWall(X - 1, Y + 1))
		{
			return Entity.ACID_RIGHT;
		}
		if (Level.IsAcidWall(X + 1, Y - 1) && Level.IsAcidWall(X + 1, Y) && Level.IsAcidWall(X + 1, Y + 1))
		{
			return Entity.ACID_LEFT;
		}
		return Entity.ACID_UP;
	}

	/// <summary>
	/// Returns the view to the top-left after the load dialog reports a loaded level.
	/// </summary>
	public void EditorLoadLevelLevelLoaded()
	{
		LevelScrollContainer.ScrollHorizontal = 0;
		LevelScrollContainer.ScrollVertical = 0;
	}
}
