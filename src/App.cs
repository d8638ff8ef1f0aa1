/*
 * App is built entirely in the constructor, before it is in the tree. Every node is named and
 * placed under its parent there, so the absolute paths and FindNode lookups in the screens' _Ready
 * methods resolve once App is added under the root. All screens start hidden. GraphicsGenerated,
 * fired by EntityImage, sets up the editor and opens the main menu. After that the GoTo methods
 * switch screens by hiding the others, and set the music volume and whether the pause menu hears
 * keys. The login state lives in AppData's session ID. LogOut clears it, and LoggedInStateChanged
 * tells MainMenu and Editor to refresh.
 */
using Godot;
using System;

/// <summary>
/// The main node at /root/App. With no scene file, it builds in code the nodes that the scripts
/// reach and the controls that each screen looks up or binds, and switches between the screens.
/// </summary>
public class App : Control
{
	/// <summary>
	/// Emitted by LogOut after the session has been cleared and saved, and before the menus are
	/// refreshed.
	/// </summary>
	[Signal] private delegate void UserLoggedOut();

	public API API;
	public AppData AppData;
	public Level Level;
	public ImageTools ImageTools;
	public EntityImage EntityImage;
	public SoundEffects SoundEffects;
	/// <summary>
	/// Both playfields have the same build. Current is the one Ghost reads by path and the
	/// console's board command prints.
	/// </summary>
	public Playfield Current, Quicksave;
	public PlayerControls PlayerControls;
	public Randomizer Randomizer;
	public Music Music;
	public Editor Editor;
	public Gameplay Gameplay;
	public MainMenu MainMenu;
	public LogIn LogIn;
	public CreateAccount CreateAccount;
	public Wait Wait;
	public Alert Alert;

	/// <summary>
	/// One generator shared by the two range methods below.
	/// </summary>
	private Random Random = new Random();

	public App()
	{
		// This name is what lets the scripts' absolute paths of the form /root/App/... resolve
		// once App sits under the root.
		Name = "App";
		API = Add(this, new API(), "API");
		AppData = Add(this, new AppData(), "AppData");
		Level = Add(this, new Level(), "Level");
		ImageTools = Add(this, new ImageTools(), "ImageTools");
		// Each playfield gets a Player child. The name Current is the path Ghost.Init looks up.
		Current = AddPlayfield("Current");
		Quicksave = AddPlayfield("Quicksave");
		EntityImage = Add(this, new EntityImage(), "EntityImage");
		SoundEffects = Add(this, new SoundEffects(), "SoundEffects");
		PlayerControls = Add(this, new PlayerControls(), "PlayerControls");
		Randomizer = Add(this, new Randomizer(), "Randomizer");
		Music = Add(this, new Music(), "Music");
		Add(Music, new Tween(), "Tween");
		MainMenu = BuildMainMenu();
		Gameplay = BuildGameplay();
		Editor = BuildEditor();
		LogIn = BuildLogIn();
		CreateAccount = BuildCreateAccount();
		// The wait overlay starts hidden. When FadeOutTween finishes, it reports to
		// Wait.FadeOutTweenCompleted.
		Wait = Add(this, new Wait(), "Wait", false);
		Add(Wait, new Sprite(), "Spinner");
		Add(Wait, new Tween(), "FadeInTween");
		Add(Wait, new Tween(), "FadeOutTween").Connect("tween_completed", Wait, "FadeOutTweenCompleted");
		// The alert is App's last child, so Godot draws it above every screen added before it.
		Alert = BuildAlert(this);
		Alert.Connect("OK", this, nameof(AlertOK));
		// Nothing is on screen until this signal arrives, because every screen is added hidden and
		// only GraphicsGenerated shows the main menu.
		EntityImage.Connect("GraphicsGenerated", this, nameof(GraphicsGenerated));
	}

	public override void _Ready()
	{
		// In Godot a parent's _Ready runs after its children's, so MainMenu and Editor have
		// already looked up their nodes when they are told the login state here.
		LoggedInStateChanged();
	}

	/// <summary>
	/// The editor needs the tile set and the menus the entity images, so both open only now.
	/// </summary>
	public void GraphicsGenerated()
	{
		Editor.Init();
		// Music is toggled only when silent, so a second call does not turn it off.
		if (!Music.Playing) { Music.Toggle(); }
		GoToMainMenu();
	}

	public void GoToMainMenu()
	{
		// The pause menu hears unhandled keys only during gameplay, and each way out of gameplay
		// turns that off again.
		Gameplay.PauseMenu.SetProcessUnhandledKeyInput(false);
		Gameplay.Hide();
		Editor.Hide();
		MainMenu.Show();
		Music.AdjustVolume(Music.DEFAULT_VOLUME);
	}

	public void GoToEditor()
	{
		Level.Context = Level.CONTEXT_EDITOR;
		Gameplay.PauseMenu.SetProcessUnhandledKeyInput(false);
		Gameplay.Hide();
		MainMenu.Hide();
		Editor.Show();
		Music.AdjustVolume(Music.DEFAULT_VOLUME);
	}

	public void GoToGameplay()
	{
		MainMenu.Hide();
		Editor.Hide();
		Gameplay.Show();
		// Start runs with the screen already shown, and key input for the pause menu is turned on
		// only after it.
		Gameplay.Start();
		Gameplay.PauseMenu.SetProcessUnhandledKeyInput(true);
		Music.AdjustVolume(Music.INGAME_VOLUME);
	}

	public bool IsLoggedIn()
	{
		// An empty session ID means logged out, and LogOut sets it back to empty.
		return AppData.SessionID != "";
	}

	public bool IsEmailValid(string Email)
	{
		var RegularExpression = new RegEx();
		RegularExpression.Compile(@"^[^@\s]+@[^@\s]+\.[^@\s]+$");
		return RegularExpression.Search(Email) != null;
	}

	/// <summary>
	/// Both ends are included.
	/// </summary>
	public int RandomIntRange(int Min, int Max)
	{
		// Random.Next leaves out its upper bound, hence the +1. For example, (1, 6) calls Next(1,
		// 7) and gives 1 to 6. A Max of int.MaxValue wraps to int.MinValue, and Next then throws
		// because its lower bound is above the upper one.
		return Random.Next(Min, Max + 1);
	}

	public float RandomFloatRange(float Min, float Max)
	{
		// NextDouble lies in [0, 1), so Max itself is never returned. For example, (2, 4) with a
		// draw of 0.5 gives 3. If Min is above Max, the result falls in the reversed range.
		return Min + (float)Random.NextDouble() * (Max - Min);
	}

	public void ShowWait()
	{
		Wait.FadeIn();
	}

	public void HideWait()
	{
		Wait.FadeOut();
	}

	public void ShowAlert(string Text)
	{
		Alert.Show(Text);
	}

	public void AlertOK()
	{
		Alert.Hide();
	}

	public void ShowLogInForm()
	{
		// Reset comes before Show, so the form always opens empty; ShowCreateAccountForm does the
		// same.
		LogIn.Reset();
		LogIn.Show();
	}

	public void ShowCreateAccountForm()
	{
		CreateAccount.Reset();
		CreateAccount.Show();
	}

	/// <summary>
	/// The server is told first, while the session is still sent with the request.
	/// </summary>
	public void LogOut()
	{
		API.LogOut();
		// The cached list of the user's levels goes with him.
		API.UpdateMyLevels(new Godot.Collections.Array());
		AppData.SessionID = "";
		AppData.Username = "";
		AppData.SaveData();
		EmitSignal("UserLoggedOut");
		LoggedInStateChanged();
	}

	public void LoggedInStateChanged()
	{
		MainMenu.LoggedInStateChanged();
		Editor.LoggedInStateChanged();
	}

	// Node building: each control is named as its script looks it up, and each button, check box,
	// line edit and input area is connected to the handler its script expects.

	private static T Add<T>(Node Parent, T Child, string Name, bool Visible = true) where T : Node
	{
		// The name is set before AddChild, so the node enters the tree under the name its script
		// looks up. Hiding before the add means the node enters the tree already hidden. Visible =
		// false has no effect on nodes that are not canvas items, such as API.
		Child.Name = Name;
		if (!Visible && Child is CanvasItem Item) { Item.Hide(); }
		Parent.AddChild(Child);
		return Child;
	}

	private static Button AddButton(Node Parent, string Name, Godot.Object Target, string Method, params object[] Binds)
	{
		var Button = Add(Parent, new Button(), Name);
		// Binds are appended to the handler's arguments, so DoorKeyColorButton3 calls
		// DoorKeyColorButtonPressed(3). With no binds the array is empty and the handler takes no
		// arguments.
		Button.Connect("pressed", Target, Method, Bind(Binds));
		return Button;
	}

	private static CheckBox AddCheckBox(Node Parent, string Name, Godot.Object Target)
	{
		var CheckBox = Add(Parent, new CheckBox(), Name);
		// The handler receives the new state. For example, ShowPasswordCheckBox calls
		// ShowPasswordCheckBoxToggled(bool) on its target.
		CheckBox.Connect("toggled", Target, Name + "Toggled");
		return CheckBox;
	}

	private static LineEdit AddLineEdit(Node Parent, string Name, Godot.Object Target = null)
	{
		var LineEdit = Add(Parent, new LineEdit(), Name);
		// Without a target the field is left unconnected and is only read. With one,
		// SearchLineEdit, for example, calls SearchLineEditTextChanged with the new text.
		if (Target != null) { LineEdit.Connect("text_changed", Target, Name + "TextChanged"); }
		return LineEdit;
	}

	private static Godot.Collections.Array Bind(object[] Binds)
	{
		// Connect takes its binds as a Godot array, so the C# values are added to one.
		var Result = new Godot.Collections.Array();
		foreach (var Item in Binds) { Result.Add(Item); }
		return Result;
	}

	/// <summary>
	/// Buttons named after their handler: "OKButton" calls OKButtonPressed on the target.
	/// </summary>
	private static void AddButtons(Node Parent, Godot.Object Target, params string[] Names)
	{
		foreach (var Name in Names) { AddButton(Parent, Name, Target, Name + "Pressed"); }
	}

	private Playfield AddPlayfield(string Name)
	{
		var Playfield = Add(this, new Playfield(), Name);
		Add(Playfield, new Player(), "Player");
		return Playfield;
	}

	private static Alert BuildAlert(Node Parent)
	{
		// This is built for App and again inside LogIn, CreateAccount and the editor. A script's
		// FindNode("Alert") therefore finds the alert under its own screen rather than App's.
		var Alert = Add(Parent, new Alert(), "Alert", false);
		Add(Alert, new Label(), "Label");
		AddButtons(Alert, Alert, "OKButton");
		return Alert;
	}

	private static Confirm BuildConfirm(Node Parent)
	{
		var Confirm = Add(Parent, new Confirm(), "Confirm", false);
		Add(Confirm, new Label(), "Label");
		AddButtons(Confirm, Confirm, "OKButton", "CancelButton");
		return Confirm;
	}

	private MainMenu BuildMainMenu()
	{
		var Menu = Add(this, new MainMenu(), "MainMenu", false);
		var TopMenu = Add(Menu, new VBoxContainer(), "TopMenu");
		AddButtons(TopMenu, Menu, "PlayTutorialButton", "PlayCreatedLevelButton", "PlayGeneratedLevelButton", "LevelEditorButton", "MusicButton", "CreditsButton", "C64AudioButton");
		// Both login rows start hidden.
		var LoggedIn = Add(Menu, new HBoxContainer(), "LoggedInHBoxContainer", false);
		Add(LoggedIn, new Label(), "LoggedInAsLabel");
		AddButtons(LoggedIn, Menu, "LogOutButton");
		var NotLoggedIn = Add(Menu, new HBoxContainer(), "NotLoggedInHBoxContainer", false);
		AddButtons(NotLoggedIn, Menu, "LogInButton", "CreateAccountButton");

		// The sub-screens of the main menu start hidden, and each one is the target of its own
		// buttons.
		var Created = Add(Menu, new PlayCreatedLevel(), "PlayCreatedLevel", false);
		AddCheckBox(Created, "FeaturedCheckBox", Created);
		AddLineEdit(Created, "SearchLineEdit", Created);
		Add(Created, new Label(), "HeaderLabel");
		Add(Created, new VBoxContainer(), "LevelListContainer");
		AddButtons(Created, Created, "RefreshButton", "CancelButton");

		var Tutorial = Add(Menu, new PlayTutorial(), "PlayTutorial", false);
		Add(Tutorial, new Label(), "HeaderLabel");
		Add(Tutorial, new VBoxContainer(), "LevelListContainer");
		AddButtons(Tutorial, Tutorial, "RefreshButton", "CancelButton");

		var Credits = Add(Menu, new Credits(), "Credits", false);
		AddButtons(Credits, Credits, "OKButton");
		return Menu;
	}

	private LogIn BuildLogIn()
	{
		var Form = Add(this, new LogIn(), "LogIn", false);
		var LogInContainer = Add(Form, new PanelContainer(), "LogInContainer");
		AddLineEdit(LogInContainer, "EmailLineEdit");
		// Password fields start as Secret, which matches the show-password boxes starting
		// unchecked.
		AddLineEdit(LogInContainer, "PasswordLineEdit").Secret = true;
		AddCheckBox(LogInContainer, "ShowPasswordCheckBox", Form);
		AddButtons(LogInContainer, Form, "LogInButton", "ForgotPasswordButton", "CancelButton");
		// The change-password panel starts hidden next to the login panel.
		var ChangePasswordContainer = Add(Form, new PanelContainer(), "ChangePasswordContainer", false);
		AddLineEdit(ChangePasswordContainer, "OneTimeCodeLineEdit");
		AddLineEdit(ChangePasswordContainer, "NewPasswordLineEdit").Secret = true;
		AddCheckBox(ChangePasswordContainer, "ShowNewPasswordCheckBox", Form);
		AddButtons(ChangePasswordContainer, Form, "ChangePasswordButton", "ChangePasswordCancelButton");
		BuildAlert(Form);
		return Form;
	}

	private CreateAccount BuildCreateAccount()
	{
		var Form = Add(this, new CreateAccount(), "CreateAccount", false);
		AddLineEdit(Form, "EmailLineEdit");
		AddLineEdit(Form, "UsernameLineEdit");
		AddLineEdit(Form, "PasswordLineEdit").Secret = true;
		AddCheckBox(Form, "ShowPasswordCheckBox", Form);
		AddButtons(Form, Form, "CreateAccountButton", "CancelButton");
		BuildAlert(Form);
		return Form;
	}

	/// <summary>
	/// The HUD comes before the menus, so Gameplay's search for TitleLabel finds its own.
	/// </summary>
	private Gameplay BuildGameplay()
	{
		var Screen = Add(this, new Gameplay(), "Gameplay", false);
		Add(Screen, new PlayfieldView(), "PlayfieldView");
		var HUD = Add(Screen, new VBoxContainer(), "HUD");
		foreach (var Name in new[] { "TitleLabel", "TimesLabel", "GemsLabel", "DynamiteLabel", "ControlsLabel", "PerformanceLabel" })
		{
			Add(HUD, new Label(), Name);
		}
		Add(HUD, new TextureRect(), "Dynamite");
		var KeyContainer = Add(HUD, new HBoxContainer(), "KeyContainer");
		// One TextureRect per key colour, named Key0 up to Key(KEY_COLORS - 1).
		for (int KeyIndex = 0; KeyIndex < Entity.KEY_COLORS; KeyIndex++) { Add(KeyContainer, new TextureRect(), "Key" + KeyIndex); }

		var Info = Add(Screen, new InfoMenu(), "InfoMenu", false);
		Add(Info, new Label(), "TitleLabel");
		Add(Info, new Label(), "CreatorLabel");
		var HighScores = Add(Info, new PanelContainer(), "HighScorePanelContainer");
		Add(HighScores, new Label(), "HighScoreHeaderLabel");
		Add(HighScores, new VBoxContainer(), "HighScoreVBoxContainer");
		AddButtons(Info, Info, "PlayButton", "GenerateNewLevelButton", "QuitButton");

		var Pause = Add(Screen, new PauseMenu(), "PauseMenu", false);
		AddButtons(Pause, Pause, "ContinueButton", "QuicksaveButton", "QuickloadButton", "RestartButton", "GenerateNewLevelButton", "MusicButton", "QuitButton");

		var Death = Add(Screen, new DeathMenu(), "DeathMenu", false);
		Add(Death, new Label(), "ReasonLabel");
		AddButtons(Death, Death, "RestartButton", "QuickloadButton", "QuitButton");

		var Completed = Add(Screen, new CompletedMenu(), "CompletedMenu", false);
		Add(Completed, new Label(), "ResultLabel");
		Add(Completed, new Label(), "ScoreLabel");
		AddButtons(Completed, Completed, "PlayAgainButton", "GenerateNewLevelButton", "QuitButton");

		BuildConfirm(Screen);
		return Screen;
	}

	private Editor BuildEditor()
	{
		var Screen = Add(this, new Editor(), "Editor", false);
		Add(Screen, new Label(), "LevelLabel");
		AddButtons(Screen, Screen, "ExitButton", "NewButton", "LoadButton", "SaveChangesButton", "SaveAsNewButton", "ResizeButton", "PropertiesButton", "TestButton", "PublishButton");
		// Unlike the buttons above it, this one starts hidden.
		AddButton(Screen, "UnpublishButton", Screen, "UnpublishButtonPressed").Hide();
		var NotLoggedIn = Add(Screen, new PanelContainer(), "NotLoggedInPanelContainer");
		AddButtons(NotLoggedIn, Screen, "LogInButton", "CreateAccountButton");
		Add(Screen, new TextureRect(), "PrimaryEntityTextureRect");
		Add(Screen, new TextureRect(), "SecondaryEntityTextureRect");
		foreach (var Name in new[] { "EntitiesGridContainer", "LettersGridContainer", "DigitsGridContainer", "SymbolsGridContainer" })
		{
			Add(Screen, new GridContainer(), Name);
		}
		for (int Color = 0; Color < Entity.KEY_COLORS; Color++)
		{
			// Each colour button passes its index as a bind, so a single handler serves every
			// colour.
			AddButton(Screen, "DoorKeyColorButton" + Color, Screen, "DoorKeyColorButtonPressed", Color);
		}
		AddCheckBox(Screen, "GridCheckBox", Screen);
		for (int Scale = 1; Scale <= 4; Scale++)
		{
			// ScaleButton1 to ScaleButton4 pass 1 to 4.
			AddButton(Screen, "ScaleButton" + Scale, Screen, "ScaleButtonPressed", Scale);
		}
		// The four mode buttons share ModeButtonPressed and differ only in the Editor mode
		// constant they pass.
		AddButton(Screen, "DrawButton", Screen, "ModeButtonPressed", Editor.MODE_DRAW);
		AddButton(Screen, "FillButton", Screen, "ModeButtonPressed", Editor.MODE_FILL);
		AddButton(Screen, "CornerButton", Screen, "ModeButtonPressed", Editor.MODE_CORNER);
		AddButton(Screen, "SelectButton", Screen, "ModeButtonPressed", Editor.MODE_SELECT);
		// The fill panel and both selection panels are created hidden, with their controls inside
		// them.
		AddCheckBox(Add(Screen, new PanelContainer(), "FillPanelContainer", false), "MultiFillCheckBox", Screen);
		AddButtons(Add(Screen, new PanelContainer(), "SelectionPanelContainer", false), Screen, "SelectionCopyButton", "SelectionPasteButton", "SelectionFloatButton", "SelectionAcidButton", "SelectionCropButton", "SelectionDeselectButton");
		AddButtons(Add(Screen, new PanelContainer(), "FloatingSelectionPanelContainer", false), Screen, "FloatingSelectionCopyButton", "FloatingSelectionPasteButton", "FloatingSelectionFlipHButton", "FloatingSelectionFlipVButton", "FloatingSelectionRotateButton", "FloatingSelectionDefloatButton", "FloatingSelectionDiscardButton");
		AddCheckBox(Screen, "AutoDefloatCheckBox", Screen);

		// The level area nests as scroll, then size, then scale, then the ColorRect that takes the
		// mouse. Its gui_input goes to LevelGUIInput, which the console's mouse command reaches by
		// emitting that signal on LevelColorRect.
		var Scroll = Add(Screen, new ScrollContainer(), "LevelScrollContainer");
		var Size = Add(Scroll, new Control(), "LevelSizeControl");
		var ScaleControl = Add(Size, new Control(), "LevelScaleControl");
		var Area = Add(ScaleControl, new ColorRect(), "LevelColorRect");
		Area.Connect("gui_input", Screen, "LevelGUIInput");
		Area.Connect("mouse_exited", Screen, "LevelColorRectMouseExited");
		Add(Area, new TileMap(), "LevelTileMap");
		Add(Area, new ColorRect(), "CornerColorRect", false);
		var Selection = Add(Area, new Selection(), "Selection", false);
		// Nine rectangles: the selection's four edges, four corners and centre.
		foreach (var Name in new[] { "TopLeft", "Top", "TopRight", "Left", "Center", "Right", "BottomLeft", "Bottom", "BottomRight" })
		{
			Add(Selection, new ColorRect(), Name + "ColorRect");
		}
		var Floating = Add(Area, new FloatingSelection(), "FloatingSelection", false);
		Add(Floating, new ColorRect(), "ShadowColorRect");
		Add(Floating, new TileMap(), "TileMap");
		Add(Screen, new Tween(), "Tween");

		var Load = Add(Screen, new EditorLoadLevel(), "EditorLoadLevel", false);
		AddLineEdit(Load, "SearchLineEdit", Load);
		Add(Load, new Label(), "HeaderLabel");
		Add(Load, new VBoxContainer(), "LevelListContainer");
		AddButtons(Load, Load, "RefreshButton", "CancelButton");

		var Resize = Add(Screen, new ResizeLevel(), "ResizeLevel", false);
		AddLineEdit(Resize, "WidthLineEdit", Resize);
		AddLineEdit(Resize, "HeightLineEdit", Resize);
		AddButtons(Resize, Resize, "OKButton", "CancelButton");

		var Properties = Add(Screen, new LevelProperties(), "LevelProperties", false);
		AddLineEdit(Properties, "TitleLineEdit");
		// The numeric fields report every change to LevelProperties, while the title field is left
		// unconnected.
		foreach (var Name in new[] { "TimeLimitLineEdit", "MagicWallTimeLimitLineEdit", "BeaconTimeLimitLineEdit", "GemsNeededLineEdit" })
		{
			AddLineEdit(Properties, Name, Properties);
		}
		Add(Properties, new OptionButton(), "GravityOptionButton");
		foreach (var Name in new[] { "Emerald", "Sapphire", "Nut", "EmeraldInWall", "SapphireInWall", "Butterfly" })
		{
			// Each cell is named after its entity, such as EmeraldGemStatisticsCell, and gets the
			// same four children.
			var Cell = Add(Properties, new GemStatisticsCell(), Name + "GemStatisticsCell");
			Add(Cell, new TextureRect(), "EntityTextureRect");
			Add(Cell, new Label(), "CountLabel");
			Add(Cell, new Label(), "ValueLabel");
			Add(Cell, new Label(), "SumLabel");
		}
		Add(Properties, new Label(), "TotalLabel");
		AddButtons(Properties, Properties, "OKButton", "CancelButton");

		BuildAlert(Screen);
		BuildConfirm(Screen);
		return Screen;
	}
}
