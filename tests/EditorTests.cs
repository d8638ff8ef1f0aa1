/*
 * Drives the level editor as a player would. Each test opens it through GameHarness, sends mouse
 * events straight to the level's ColorRect or clicks named buttons, and then reads the tiles,
 * selection rectangles and dialog texts back from App. The helpers turn tile coordinates into
 * pixels on a 48-pixel grid, so the tests work in tiles while the editor sees pixels. A drag is a
 * hover, two presses and a final motion with no buttons held, and that last motion ends the drag.
 * Settings are checked by reopening a second harness on the first one's user directory.
 */
using Godot;
using Xunit;

/// <summary>
/// The level editor's jobs through App: each tool, the dialogs, test play and the settings.
/// </summary>
public class EditorTests
{
	/// <summary>
	/// Passing UserDir reuses the user directory of an earlier harness, which is how a test reopens
	/// the game with what the first run stored.
	/// </summary>
	static GameHarness OpenEditor(string UserDir = null)
	{
		var Game = new GameHarness(UserDir);
		Game.Click("MainMenu/LevelEditorButton");
		Assert.True(Game.Shown("Editor"));
		return Game;
	}

	/// <summary>
	/// A mouse event over a tile of the level; a mask other than 0 is a button press.
	/// </summary>
	static void Mouse(GameHarness Game, int TileX, int TileY, int Mask, int OffsetX = 24, int OffsetY = 24)
	{
		// A zero mask gives a motion event and anything else a press. If mask bit 1 is set the
		// press uses button 1, otherwise button 2, so a mask of 3 still presses button 1.
		InputEventMouse Event = Mask == 0 ? new InputEventMouseMotion() : new InputEventMouseButton { Pressed = true, ButtonIndex = (Mask & 1) != 0 ? 1 : 2 };
		// Tiles are 48 pixels square, and the default offset of 24 lands on the tile's centre:
		// tile (5, 5) becomes pixel (264, 264).
		Event.Position = new Vector2(TileX * 48 + OffsetX, TileY * 48 + OffsetY);
		Event.ButtonMask = Mask;
		// The signal is emitted directly on the level's ColorRect, so no focus or viewport
		// dispatch takes part, and the positions are in the rect's own coordinates.
		Game.Find<ColorRect>("LevelColorRect").EmitSignal("gui_input", Event);
	}

	static void PickEntity(GameHarness Game, int EntityID, int ButtonIndex)
	{
		// One number serves as both button index and mask, because buttons 1 and 2 match mask bits
		// 1 and 2. Button 1 sets PrimaryEntity and button 2 sets SecondaryEntity.
		Game.Find<Button>("Editor/Entity" + EntityID).EmitSignal("gui_input", new InputEventMouseButton { Pressed = true, ButtonIndex = ButtonIndex, ButtonMask = ButtonIndex });
	}

	/// <summary>
	/// Moves to a tile, drags from there to another and lets go.
	/// </summary>
	static void Select(GameHarness Game, int X1, int Y1, int X2, int Y2)
	{
		// No release event is ever sent: the final mask-0 motion is what ends the drag.
		Mouse(Game, X1, Y1, 0);
		Mouse(Game, X1, Y1, 1);
		Mouse(Game, X2, Y2, 1);
		Mouse(Game, X2, Y2, 0);
	}

	[Fact]
	public void NewLevelAsksWhenModified()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			// Later tests rely on this layout, since one step left from the entry reaches the
			// exit.
			Assert.Equal((64, 32), (Level.Width, Level.Height));
			Assert.Equal(Entity.ENTRY, Level.GetTile(1, 1));
			Assert.Equal(Entity.EXIT, Level.GetTile(0, 1));
			Assert.False(Level.Modified);
			// No entity has been picked, so button 1 draws the default primary entity, a boulder.
			// Drawing sets Modified, and that adds the asterisk to the level label.
			Mouse(Game, 5, 5, 1);
			Assert.Equal(Entity.BOULDER, Level.GetTile(5, 5));
			Assert.EndsWith("*", Game.Find<Label>("LevelLabel").Text);
			Game.Click("Editor/NewButton");
			Game.Click("Editor/Confirm/CancelButton");
			Assert.Equal(Entity.BOULDER, Level.GetTile(5, 5));
			Game.Click("Editor/NewButton");
			Game.Click("Editor/Confirm/OKButton");
			Assert.Equal(Entity.DIRT, Level.GetTile(5, 5));
			Assert.False(Level.Modified);
		}
	}

	[Fact]
	public void DrawsWithBothButtonsAndCorrectsAcid()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			PickEntity(Game, Entity.EMERALD, 1);
			PickEntity(Game, Entity.SAPPHIRE, 2);
			Mouse(Game, 3, 3, 1);
			Mouse(Game, 4, 3, 1);
			Mouse(Game, 5, 3, 2);
			// A motion with no button held draws nothing, so (6, 3) keeps its dirt.
			Mouse(Game, 6, 3, 0);
			Assert.Equal(new[] { Entity.EMERALD, Entity.EMERALD, Entity.SAPPHIRE, Entity.DIRT }, new[] { Level.GetTile(3, 3), Level.GetTile(4, 3), Level.GetTile(5, 3), Level.GetTile(6, 3) });
			// Acid drawn under a row of acid walls is turned to hang from them.
			PickEntity(Game, Entity.WALL_ACID_0000, 1);
			for (int X = 2; X <= 4; X++) { Mouse(Game, X, 8, 1); }
			PickEntity(Game, Entity.ACID_UP, 1);
			// (3, 9) lies directly under the wall at (3, 8), while (3, 7) lies above it and keeps
			// the acid as it was picked.
			Mouse(Game, 3, 9, 1);
			Mouse(Game, 3, 7, 1);
			Assert.Equal(Entity.ACID_DOWN, Level.GetTile(3, 9));
			Assert.Equal(Entity.ACID_UP, Level.GetTile(3, 7));
		}
	}

	[Fact]
	public void FillsOnceOrManyTimes()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			// The box drawn from (10, 10) encloses (12, 12) and (11, 13), so the first fill stays
			// inside it and (5, 5) keeps its dirt.
			Level.DrawBox(10, 10, 5, 5, Entity.WALL_0000);
			PickEntity(Game, Entity.EMERALD, 1);
			Game.Click("Editor/FillButton");
			Assert.True(Game.Shown("Editor/FillPanelContainer"));
			Mouse(Game, 12, 12, 1);
			Assert.Equal(Entity.EMERALD, Level.GetTile(11, 13));
			Assert.Equal(Entity.DIRT, Level.GetTile(5, 5));
			Assert.Equal(Editor.MODE_DRAW, Game.App.Editor.Mode);
			Game.Click("Editor/FillButton");
			// With multi-fill on, fill mode stays active between fills. The right click fills the
			// outside with the secondary sapphire, which reaches (1, 2) but never replaces the
			// walls.
			Game.Click("Editor/MultiFillCheckBox");
			PickEntity(Game, Entity.SAPPHIRE, 2);
			Mouse(Game, 5, 5, 2);
			Mouse(Game, 12, 12, 1);
			Assert.Equal(Editor.MODE_FILL, Game.App.Editor.Mode);
			Assert.Equal(Entity.SAPPHIRE, Level.GetTile(1, 2));
			Assert.Equal(Entity.WALL_0000, Level.GetTile(10, 10));
		}
	}

	[Fact]
	public void CornerModeRoundsAndSquaresWallCorners()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			Game.Click("Editor/CornerButton");
			var Marker = Game.Find<ColorRect>("CornerColorRect");
			// Pixel (30, 10) lies near the top-right of tile (0, 0). The marker snaps to (24, 0)
			// on the 24-pixel half-tile grid, and it turns green there because that spot is a
			// corner of the titanium border.
			Mouse(Game, 0, 0, 0, 30, 10);
			Assert.Equal(new Color(0, 0.75f, 0, 0.5f), Marker.Color);
			Assert.Equal(new Vector2(24, 0), Marker.RectPosition);
			Mouse(Game, 0, 0, 1, 30, 10);
			Assert.Equal(Entity.WALL_TITANIUM_0010, Level.GetTile(0, 0));
			Mouse(Game, 0, 0, 2, 30, 10);
			Assert.Equal(Entity.WALL_TITANIUM_0000, Level.GetTile(0, 0));
			// The dirt at (5, 5) has no wall corner, so the marker turns red and the click changes
			// nothing.
			Mouse(Game, 5, 5, 1);
			Assert.Equal(new Color(1, 0, 0, 0.5f), Marker.Color);
			Assert.Equal(Entity.DIRT, Level.GetTile(5, 5));
		}
	}

	[Fact]
	public void SelectionIsMadeMovedAndResized()
	{
		using (var Game = OpenEditor())
		{
			var Selection = Game.App.Editor.Selection;
			Game.Click("Editor/SelectButton");
			// Dragging up and left from (4, 3) to (2, 2) still gives a normalised rectangle over
			// tiles 2 to 4 by 2 to 3: position (96, 96), size 144 by 96.
			Select(Game, 4, 3, 2, 2);
			Assert.True(Selection.Visible);
			Assert.Equal((new Vector2(96, 96), new Vector2(144, 96)), (Selection.RectPosition, Selection.RectSize));
			// Dragging the middle moves it; dragging the bottom-right handle resizes it.
			Select(Game, 3, 2, 5, 4);
			Assert.Equal((new Vector2(192, 192), new Vector2(144, 96)), (Selection.RectPosition, Selection.RectSize));
			// The moved selection covers pixels 192 to 335 across and 192 to 287 down. Tile (6, 5)
			// with offset 47 hits pixel (335, 287), its very last pixel.
			Mouse(Game, 6, 5, 0, 47, 47);
			Assert.Equal(Selection.HOTSPOT_BOTTOM_RIGHT, Selection.Hotspot);
			Mouse(Game, 6, 5, 1, 47, 47);
			// Releasing on tile (8, 6) moves the bottom-right edge to pixel (432, 336), which
			// gives a size of 240 by 144 while the top-left stays at (192, 192).
			Mouse(Game, 8, 6, 1);
			Mouse(Game, 8, 6, 0);
			Assert.Equal((new Vector2(192, 192), new Vector2(240, 144)), (Selection.RectPosition, Selection.RectSize));
			Game.Click("Editor/SelectionDeselectButton");
			Assert.False(Selection.Visible);
		}
	}

	[Fact]
	public void CopyPasteFloatAndDefloatMoveTiles()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			var Floating = Game.App.Editor.FloatingSelection;
			Level.Draw(2, 2, Entity.EMERALD);
			Level.Draw(3, 2, Entity.BOULDER);
			Game.Click("Editor/SelectButton");
			Select(Game, 2, 2, 3, 2);
			Game.Click("Editor/SelectionCopyButton");
			// Paste puts the clipboard into the floating selection and shows its panel.
			Game.Click("Editor/SelectionPasteButton");
			Assert.True(Game.Shown("Editor/FloatingSelectionPanelContainer"));
			Assert.Equal(Entity.EMERALD, Floating.TileMap.GetCell(0, 0));
			// Grab the floating block and drop it two tiles down, then stamp it.
			Mouse(Game, (int)Floating.RectPosition.x / 48, (int)Floating.RectPosition.y / 48, 1);
			// The earlier press used the block's pixel position divided by 48, which is the tile
			// under its top-left corner, so it grabbed the block. This press and the mask-0 motion
			// after it drop the block at (10, 12).
			Mouse(Game, 10, 12, 1);
			Mouse(Game, 10, 12, 0);
			Game.Click("Editor/FloatingSelectionDefloatButton");
			Assert.Equal(new[] { Entity.EMERALD, Entity.BOULDER }, new[] { Level.GetTile(10, 12), Level.GetTile(11, 12) });
			// Floating lifts the tiles and leaves the secondary entity behind.
			Select(Game, 2, 2, 3, 2);
			// The cut leaves dirt at (2, 2). The boulder from (3, 2) becomes floating cell (1, 0),
			// since cells are counted from the block's top-left.
			Game.Click("Editor/SelectionFloatButton");
			Assert.Equal(Entity.DIRT, Level.GetTile(2, 2));
			Assert.Equal(Entity.BOULDER, Floating.TileMap.GetCell(1, 0));
			Game.Click("Editor/FloatingSelectionDiscardButton");
			Assert.False(Floating.Visible);
		}
	}

	[Fact]
	public void FloatingSelectionFlipsAndRotates()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			var Floating = Game.App.Editor.FloatingSelection;
			Level.Draw(2, 2, Entity.FIREFLY_LEFT);
			Level.Draw(3, 2, Entity.WALL_0001);
			Level.Draw(4, 2, Entity.CHAR_ARROW_UP);
			Game.Click("Editor/SelectButton");
			Select(Game, 2, 2, 4, 3);
			Game.Click("Editor/SelectionFloatButton");
			// Flipping reverses the columns and mirrors direction-bearing entities along with
			// them: the firefly turns from left to right and the wall's 0001 becomes 0010, while
			// the up arrow only changes place.
			Game.Click("Editor/FloatingSelectionFlipHButton");
			Assert.Equal(new[] { Entity.CHAR_ARROW_UP, Entity.WALL_0010, Entity.FIREFLY_RIGHT }, new[] { Floating.TileMap.GetCell(0, 0), Floating.TileMap.GetCell(1, 0), Floating.TileMap.GetCell(2, 0) });
			// The vertical flip moves the arrow from row 0 to row 1 and turns it to point down.
			Game.Click("Editor/FloatingSelectionFlipVButton");
			Assert.Equal(Entity.CHAR_ARROW_DOWN, Floating.TileMap.GetCell(0, 1));
			Game.Click("Editor/FloatingSelectionRotateButton");
			// Rotating swaps width and height, so the block of 3 by 2 tiles becomes 2 by 3.
			Assert.Equal(new Vector2(96, 144), Floating.RectSize);
			// The bottom row turns into the left column: the arrow points left, the wall's corner
			// moves from bottom-right to bottom-left.
			Assert.Equal(Entity.CHAR_ARROW_LEFT, Floating.TileMap.GetCell(0, 0));
			Assert.Equal(Entity.WALL_0100, Floating.TileMap.GetCell(0, 1));
			Assert.Equal(Entity.FIREFLY_DOWN, Floating.TileMap.GetCell(0, 2));
			Game.Click("Editor/FloatingSelectionDiscardButton");
			// A tall block at the right edge, turned, is moved back inside the level whole.
			for (int Y = 0; Y < 6; Y++) { Level.Draw(Level.Width - 2, Y, Entity.EMERALD); }
			// On the 64-wide default level this selects columns 62 and 63, rows 0 to 5. Once
			// rotated, the block is six wide, so it ends up starting at column 58.
			Select(Game, Level.Width - 2, 0, Level.Width - 1, 5);
			Game.Click("Editor/SelectionFloatButton");
			Game.Click("Editor/FloatingSelectionRotateButton");
			Game.Click("Editor/FloatingSelectionDefloatButton");
			for (int X = Level.Width - 6; X < Level.Width; X++) { Assert.Equal(Entity.EMERALD, Level.GetTile(X, 0)); }
		}
	}

	[Fact]
	public void AcidFillAndCrop()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			Game.Click("Editor/SelectButton");
			Select(Game, 5, 5, 6, 6);
			// A 2-by-2 selection is too narrow, and the alert must be dismissed before the test
			// goes on.
			Game.Click("Editor/SelectionAcidButton");
			Assert.StartsWith("The selection must be at least 3 tiles wide", Game.Find<Label>("Editor/Alert/Label").Text);
			Game.Click("Editor/Alert/OKButton");
			Game.Click("Editor/SelectionDeselectButton");
			Select(Game, 5, 5, 8, 6);
			// At 4 tiles wide the acid result goes into the floating selection and reaches the
			// level only on defloat. The expected values are raw tile numbers.
			Game.Click("Editor/SelectionAcidButton");
			Game.Click("Editor/FloatingSelectionDefloatButton");
			Assert.Equal(new[] { 226, 34, 34, 225, 228, 224, 224, 232 }, new[] { Level.GetTile(5, 5), Level.GetTile(6, 5), Level.GetTile(7, 5), Level.GetTile(8, 5), Level.GetTile(5, 6), Level.GetTile(6, 6), Level.GetTile(7, 6), Level.GetTile(8, 6) });
			// Cropping to the 6-by-4 selection from (4, 4) makes it the whole level, so the old
			// (5, 5) becomes (1, 1).
			Select(Game, 4, 4, 9, 7);
			Game.Click("Editor/SelectionCropButton");
			Game.Click("Editor/Confirm/OKButton");
			Assert.Equal((6, 4), (Level.Width, Level.Height));
			Assert.Equal(226, Level.GetTile(1, 1));
			Assert.False(Game.App.Editor.Selection.Visible);
		}
	}

	[Fact]
	public void AutoDefloatStampsOrDropsTheFloatingSelection()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			Level.Draw(2, 2, Entity.EMERALD);
			Game.Click("Editor/SelectButton");
			Select(Game, 2, 2, 2, 2);
			Game.Click("Editor/SelectionCopyButton");
			Game.Click("Editor/SelectionPasteButton");
			// With AutoDefloatCheckBox in its starting state, leaving select mode stamps the
			// pasted block, which sits at (0, 0).
			Game.Click("Editor/DrawButton");
			Assert.Equal(Entity.EMERALD, Level.GetTile(0, 0));
			// Toggled off, the same switch drops the block instead. Dirt drawn at (0, 0)
			// beforehand shows that nothing was stamped over it.
			Game.Click("Editor/AutoDefloatCheckBox");
			Game.Click("Editor/SelectButton");
			Game.Click("Editor/SelectionPasteButton");
			Level.Draw(0, 0, Entity.DIRT);
			Game.Click("Editor/DrawButton");
			Assert.Equal(Entity.DIRT, Level.GetTile(0, 0));
			Assert.False(Game.App.Editor.FloatingSelection.Visible);
		}
	}

	[Fact]
	public void KeyColourButtonsSwitchTheKeyAndDoorButtons()
	{
		using (var Game = OpenEditor())
		{
			PickEntity(Game, Entity.KEY_COLOR_0, 1);
			// Colour 2 recolours the picked key, so PrimaryEntity follows, and the door button's
			// icon becomes the colour-2 door tile.
			Game.Click("Editor/DoorKeyColorButton2");
			Assert.Equal(Entity.KEY_COLOR_2, Game.App.Editor.PrimaryEntity);
			Assert.Same(Game.App.EntityImage.GetTile(Entity.DOOR_CLOSED_COLOR_2), Game.Find<Button>("Editor/Entity84").Icon);
			// Picking a colour-0 remote door still gives colour 2, because the buttons now use the
			// chosen colour.
			PickEntity(Game, Entity.DOOR_REMOTE_CLOSED_COLOR_0, 2);
			Assert.Equal(Entity.DOOR_REMOTE_CLOSED_COLOR_2, Game.App.Editor.SecondaryEntity);
		}
	}

	[Fact]
	public void SettingsAreKeptBetweenRuns()
	{
		// Dispose(false) is called by hand so that Game.UserDir can be handed to the second
		// harness.
		var Game = OpenEditor();
		// The grid starts on; turning it off switches the level TileMap to the plain EntityImage
		// tiles.
		Game.Click("Editor/GridCheckBox");
		Assert.Same(Game.App.EntityImage.Tiles, Game.Find<TileMap>("LevelTileMap").TileSet);
		Game.Click("Editor/ScaleButton3");
		Game.Frames(30);
		Assert.Equal(new Vector2(1 / 3f, 1 / 3f), Game.Find<Control>("LevelScaleControl").RectScale);
		Game.Click("Editor/FillButton");
		Game.Click("Editor/MultiFillCheckBox");
		Game.Click("Editor/AutoDefloatCheckBox");
		Game.Dispose(false);
		// The second run finds what the first stored: grid off, scale 3, multi-fill on and
		// auto-defloat off.
		using (var Again = OpenEditor(Game.UserDir))
		{
			Assert.False(Again.Find<CheckBox>("Editor/GridCheckBox").Pressed);
			Assert.Same(Again.App.EntityImage.Tiles, Again.Find<TileMap>("LevelTileMap").TileSet);
			Assert.Equal(3, Again.App.Editor.Scale);
			Assert.True(Again.Find<CheckBox>("Editor/MultiFillCheckBox").Pressed);
			Assert.False(Again.Find<CheckBox>("Editor/AutoDefloatCheckBox").Pressed);
		}
	}

	[Fact]
	public void ResizeDialogChecksTheSizes()
	{
		using (var Game = OpenEditor())
		{
			Game.Click("Editor/ResizeButton");
			Assert.Equal("64", Game.Find<LineEdit>("ResizeLevel/WidthLineEdit").Text);
			var OK = Game.Find<Button>("ResizeLevel/OKButton");
			// Zero, 401, a fraction and an empty field each disable OK. Each input is also used as
			// the assertion message, so a failure names the case.
			foreach (var Wrong in new[] { "0", "401", "1.5", "" })
			{
				Game.Type("ResizeLevel/WidthLineEdit", Wrong);
				Assert.True(OK.Disabled, Wrong);
			}
			// An invalid height keeps OK disabled even when the width is valid, so both fields
			// must pass.
			Game.Type("ResizeLevel/HeightLineEdit", "x");
			Game.Type("ResizeLevel/WidthLineEdit", "400");
			Assert.True(OK.Disabled);
			Game.Type("ResizeLevel/HeightLineEdit", "10");
			Game.Click("ResizeLevel/OKButton");
			Assert.Equal((400, 10), (Game.App.Level.Width, Game.App.Level.Height));
			// Growing the level fills the new tiles with space, and reading beyond the new height
			// of 10 returns TileMap.InvalidCell.
			Assert.Equal(Entity.SPACE, Game.App.Level.GetTile(399, 5));
			Assert.Equal(TileMap.InvalidCell, Game.App.Level.GetTile(5, 10));
		}
	}

	[Fact]
	public void PropertiesDialogChecksFieldsAndCountsGems()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			Level.Draw(2, 2, Entity.EMERALD);
			Level.Draw(3, 2, Entity.EMERALD);
			Level.Draw(4, 2, Entity.SAPPHIRE_IN_WALL);
			Level.Draw(5, 2, Entity.BUTTERFLY_LEFT);
			Game.Click("Editor/PropertiesButton");
			// The totals are filled in as the dialog opens and already count the entities drawn
			// just before.
			Assert.Equal("Total: 16", Game.Find<Label>("LevelProperties/TotalLabel").Text);
			Assert.Equal("3", Game.Find<Label>("SapphireInWallGemStatisticsCell/SumLabel").Text);
			// The title is trimmed on OK. A time limit of "2m" disables OK, while "120" passes.
			Game.Type("LevelProperties/TitleLineEdit", "  Gem Mine ");
			Game.Type("LevelProperties/TimeLimitLineEdit", "2m");
			Assert.True(Game.Find<Button>("LevelProperties/OKButton").Disabled);
			Game.Type("LevelProperties/TimeLimitLineEdit", "120");
			Game.Type("LevelProperties/GemsNeededLineEdit", "10");
			// The item IDs of GravityOptionButton are the Playfield gravity constants, so
			// GetItemIndex finds the entry for GRAVITY_UP.
			Game.Find<OptionButton>("GravityOptionButton").Selected = Game.Find<OptionButton>("GravityOptionButton").GetItemIndex(Playfield.GRAVITY_UP);
			Game.Click("LevelProperties/OKButton");
			Assert.Equal(("Gem Mine", 120, 10, Playfield.GRAVITY_UP), (Level.Title, Level.TimeLimit, Level.GemsNeeded, Level.Gravity));
			Assert.Equal("Level: Gem Mine*", Game.Find<Label>("LevelLabel").Text);
		}
	}

	[Fact]
	public void TestPlayChecksTheLevelAndReturnsToTheEditor()
	{
		using (var Game = OpenEditor())
		{
			var Level = Game.App.Level;
			Level.Draw(1, 1, Entity.DIRT);
			Level.Draw(5, 5, Entity.ACID_UP);
			Game.Click("Editor/TestButton");
			// Both faults are listed together, one per line, the acid first and then the entry.
			Assert.Equal("Acid is malformed at (5, 5).\r\nThere must be exactly one entry (player).", Game.Find<Label>("Editor/Alert/Label").Text);
			Game.Click("Editor/Alert/OKButton");
			Level.Draw(1, 1, Entity.ENTRY);
			Level.Draw(5, 5, Entity.DIRT);
			Level.Draw(3, 1, Entity.EMERALD);
			Game.Click("Editor/TestButton");
			Assert.True(Game.Shown("Gameplay"));
			Assert.False(Game.Shown("Gameplay/InfoMenu"));
			Assert.True(Game.App.Gameplay.Playing);
			// Escape then Q asks to quit, and the second Q confirms it. The emerald still at (3,
			// 1) afterwards shows the editor gets its level back.
			Game.Key(KeyList.Escape);
			Game.Key(KeyList.Q);
			Assert.True(Game.Shown("Gameplay/Confirm"));
			Game.Key(KeyList.Q);
			Assert.True(Game.Shown("Editor"));
			Assert.Equal(Entity.EMERALD, Level.GetTile(3, 1));
			// Completing the level goes back to the editor too.
			Game.Click("Editor/TestButton");
			// Holding left walks the player from the entry at (1, 1) into the exit at (0, 1).
			Input.ActionPress("left");
			Game.Until(() => Game.Shown("Gameplay/CompletedMenu"));
			Input.ActionRelease("left");
			Game.Click("CompletedMenu/QuitButton");
			Assert.True(Game.Shown("Editor"));
		}
	}
}

/// <summary>
/// The rules the editor's tools rest on.
/// </summary>
public class EditorRuleTests
{
	[Fact]
	public void SelectionHotspotsCoverBorderAndBody()
	{
		using (var Game = new GameHarness())
		{
			var Selection = Game.App.Editor.Selection;
			Selection.RectPosition = new Vector2(96, 96);
			Selection.RectSize = new Vector2(144, 96);
			// The selection covers x 96 to 239 and y 96 to 191, but while it is hidden every point
			// counts as outside.
			Assert.Equal(Selection.HOTSPOT_OUTSIDE, Selection.GetHotspot(new Vector2(100, 100)));
			Selection.Show();
			// (96, 111) is 15 pixels below the top edge yet still counts as the top-left corner.
			// Column 239 is the last inside, so 240 is outside.
			Assert.Equal(Selection.HOTSPOT_TOP_LEFT, Selection.GetHotspot(new Vector2(96, 111)));
			Assert.Equal(Selection.HOTSPOT_TOP, Selection.GetHotspot(new Vector2(150, 96)));
			Assert.Equal(Selection.HOTSPOT_RIGHT, Selection.GetHotspot(new Vector2(239, 150)));
			Assert.Equal(Selection.HOTSPOT_CENTER, Selection.GetHotspot(new Vector2(150, 150)));
			Assert.Equal(Selection.HOTSPOT_BOTTOM_LEFT, Selection.GetHotspot(new Vector2(100, 191)));
			Assert.Equal(Selection.HOTSPOT_OUTSIDE, Selection.GetHotspot(new Vector2(240, 150)));
		}
	}
}
