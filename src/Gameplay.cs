/*
 * Runs a level in play. Start converts the loaded level's tiles into the Current playfield, and
 * each physics frame ticks Current while Playing is set and refreshes the HUD labels. The Playing
 * flag gates the simulation, and the menus and the confirm dialog switch it on and off. Current
 * reports the player's death and exit through signals, which open the death and completed menus.
 * Quicksave is a second playfield copied to and from Current, and a CyclesElapsed of zero on it
 * means no quicksave exists. On quitting, control returns to the editor or the main menu depending
 * on Level.Context.
 */
using Godot;
using System;
using static Godot.GD;

public class Gameplay : Control
{
  public API API;
  public App App;
  public AppData AppData;
  public EntityImage EntityImage;
  public Level Level;
  public SoundEffects SoundEffects;
  public Playfield Current, Quicksave;
  public PlayerControls PlayerControls;
  public Randomizer Randomizer;

  public PlayfieldView PlayfieldView;

  public Label TimesLabel, PerformanceLabel;
  public Control KeyControl;
  public TextureRect Dynamite;
  public Label DynamiteLabel, GemsLabel, ControlsLabel, TitleLabel;

  public Confirm Confirm;

  public InfoMenu InfoMenu;
  public PauseMenu PauseMenu;
  public DeathMenu DeathMenu;
  public CompletedMenu CompletedMenu;

  /// <summary>
  /// Set by the first Init call; later calls return at once.
  /// </summary>
  public bool InitDone;
  /// <summary>
  /// Gates ticking and view redraws in _PhysicsProcess; the HUD labels still update while it is
  /// false.
  /// </summary>
  public bool Playing = false;
  /// <summary>
  /// Milliseconds measured in _PhysicsProcess and shown by UpdatePerformanceLabel.
  /// </summary>
  public ulong LogicMS;
  public ulong RenderMS;

  public override void _Ready()
  {
    API = GetNode<API>("/root/App/API");
    App = GetNode<App>("/root/App");
    AppData = GetNode<AppData>("/root/App/AppData");
    EntityImage = GetNode<EntityImage>("/root/App/EntityImage");
    Level = GetNode<Level>("/root/App/Level");
    SoundEffects = GetNode<SoundEffects>("/root/App/SoundEffects");
    Current = GetNode<Playfield>("/root/App/Current");
    Quicksave = GetNode<Playfield>("/root/App/Quicksave");
    PlayerControls = GetNode<PlayerControls>("/root/App/PlayerControls");
    Randomizer = GetNode<Randomizer>("/root/App/Randomizer");

    PlayfieldView = GetNode<PlayfieldView>("PlayfieldView");

    TimesLabel = FindNode("TimesLabel", true, true) as Label;
    PerformanceLabel = FindNode("PerformanceLabel", true, true) as Label;
    KeyControl = FindNode("KeyContainer", true, true) as HBoxContainer;
    Dynamite = FindNode("Dynamite", true, true) as TextureRect;
    DynamiteLabel = FindNode("DynamiteLabel", true, true) as Label;
    GemsLabel = FindNode("GemsLabel", true, true) as Label;
    ControlsLabel = FindNode("ControlsLabel", true, true) as Label;
    TitleLabel = FindNode("TitleLabel", true, true) as Label;

    Confirm = GetNode<Confirm>("Confirm");

    InfoMenu = GetNode<InfoMenu>("InfoMenu");
    // Each menu reaches this node only through these signal connections to the handlers below.
    InfoMenu.Connect("Play", this, nameof(InfoMenuPlayButtonPressed));
    InfoMenu.Connect("GenerateNewLevel", this, nameof(InfoMenuGenerateNewLevelButtonPressed));
    InfoMenu.Connect("Quit", this, nameof(InfoMenuQuitButtonPressed));

    PauseMenu = GetNode<PauseMenu>("PauseMenu");
    PauseMenu.Connect("ContinueSignal", this, nameof(PauseMenuContinueButtonPressed));
    PauseMenu.Connect("QuickloadSignal", this, nameof(PauseMenuQuickloadButtonPressed));
    PauseMenu.Connect("QuicksaveSignal", this, nameof(PauseMenuQuicksaveButtonPressed));
    PauseMenu.Connect("RestartSignal", this, nameof(PauseMenuRestartButtonPressed));
    PauseMenu.Connect("GenerateNewLevelSignal", this, nameof(PauseMenuGenerateNewLevelButtonPressed));
    PauseMenu.Connect("QuitSignal", this, nameof(PauseMenuQuitButtonPressed));

    DeathMenu = GetNode<DeathMenu>("DeathMenu");
    DeathMenu.Connect("Restart", this, nameof(DeathMenuRestartButtonPressed));
    DeathMenu.Connect("Quickload", this, nameof(DeathMenuQuickloadButtonPressed));
    DeathMenu.Connect("Quit", this, nameof(DeathMenuQuitButtonPressed));

    CompletedMenu = GetNode<CompletedMenu>("CompletedMenu");
    CompletedMenu.Connect("PlayAgain", this, nameof(CompletedMenuPlayAgainButtonPressed));
    CompletedMenu.Connect("GenerateNewLevel", this, nameof(CompletedMenuGenerateNewLevelButtonPressed));
    CompletedMenu.Connect("Quit", this, nameof(CompletedMenuQuitButtonPressed));

    // These two connections use strings rather than nameof, so renaming ConfirmOK or ConfirmCancel
    // would break them without a compile error.
    Confirm.Connect("OK", this, "ConfirmOK");
    Confirm.Connect("Cancel", this, "ConfirmCancel");

    Current.Connect("PlayerDied", this, nameof(PlayerDied));
    Current.Connect("PlayerExited", this, nameof(LevelCompleted));
  }

  public override void _PhysicsProcess(float delta)
  {
    // While gameplay is hidden, neither the simulation nor the labels update.
    if (!Visible) { return; }

    if (Playing)
    {
      int Repeat = 1;
      // Holding warp runs six logic ticks per physics frame instead of one.
      if (Input.IsActionPressed("warp")) { Repeat = 6; }

      ulong BeforeTicks = OS.GetTicksMsec();
      for (int i = 0; i < Repeat; i++)
      {
        Current.Tick();
        // LogicMS is measured from the start of this batch up to the tick that leaves Frame at 0,
        // so with warp it can cover several ticks.
        if (Current.Frame == 0) { LogicMS = OS.GetTicksMsec() - BeforeTicks; }
      }

      ulong BeforeRender = OS.GetTicksMsec();
      // The view is redrawn once per physics frame however many ticks ran, and only while playing.
      PlayfieldView.Update();
      RenderMS = OS.GetTicksMsec() - BeforeRender;
    }

    // Labels refresh on every visible frame, paused or not, so they follow quickloads and
    // restarts.
    UpdateTimesLabel();
    UpdatePerformanceLabel();
    UpdateInventory();
    UpdateControlsLabel();
    UpdateTitleLabel();
  }

  public void Init()
  {
    if (InitDone) { return; }
    InitDone = true;
  }

  public void InfoMenuPlayButtonPressed()
  {
    InfoMenu.Hide();
    Playing = true;
    // Only generated levels report the start of play to the API.
    if (Level.Context == Level.CONTEXT_GENERATED) { API.GeneratedLevelPlay(); }
  }

  public void InfoMenuGenerateNewLevelButtonPressed()
  {
    // Shares the pause menu action, so it does nothing unless the level is generated.
    PauseMenuGenerateNewLevelButtonPressed();
  }

  public void InfoMenuQuitButtonPressed()
  {
    App.GoToMainMenu();
  }

  public void PauseMenuContinueButtonPressed()
  {
    // Works as a toggle. Called with the menu hidden, it opens the menu and pauses; otherwise it
    // closes the menu and resumes. DoQuickload relies on the second branch.
    if (!PauseMenu.Visible)
    {
      PauseMenu.Show();
      Playing = false;
      return;
    }
    PauseMenu.Hide();
    Playing = true;
  }

  public void PauseMenuQuickloadButtonPressed()
  {
    DoQuickload();
  }

  public void PauseMenuQuicksaveButtonPressed()
  {
    // A dead player's state is never quicksaved, so a quickload cannot restore a death.
    if (!Current.Player.Alive) { return; }
    DoQuicksave();
  }

  public void PauseMenuRestartButtonPressed()
  {
    Start();
  }

  public void PauseMenuGenerateNewLevelButtonPressed()
  {
    // Only generated levels can be regenerated; elsewhere the request is ignored.
    if (Level.Context != Level.CONTEXT_GENERATED) { return; }

    // GenerateLevel refills Level before Start rebuilds Current from it.
    Randomizer.GenerateLevel();
    Start();
  }

  public void PauseMenuQuitButtonPressed()
  {
    // Quitting takes two calls. The first asks through Confirm and pauses. The second, made by
    // ConfirmOK while Confirm is still visible, hides the dialog and leaves.
    if (Confirm.Visible)
    {
      Confirm.Hide();
      EndGameplay();
      return;
    }
    Confirm.Show("Quit level?");
    Playing = false;
  }

  public void DeathMenuRestartButtonPressed()
  {
    Start();
  }

  public void DeathMenuQuickloadButtonPressed()
  {
    DoQuickload();
  }

  public void DeathMenuQuitButtonPressed()
  {
    // Key input to the death menu is turned off before leaving, as Start also does.
    DeathMenu.SetProcessUnhandledKeyInput(false);
    EndGameplay();
  }

  public void CompletedMenuPlayAgainButtonPressed()
  {
    Start();
  }

  public void CompletedMenuGenerateNewLevelButtonPressed()
  {
    PauseMenuGenerateNewLevelButtonPressed();
  }

  public void CompletedMenuQuitButtonPressed()
  {
    EndGameplay();
  }

  public void ConfirmOK()
  {
    PauseMenuQuitButtonPressed();
  }

  public void ConfirmCancel()
  {
    Confirm.Hide();
    // Play resumes only if the pause menu is not open beneath the dialog.
    if (!PauseMenu.Visible) { Playing = true; }
  }

  public void UpdateTimesLabel()
  {
    string Text = "Time left: " + Current.GetTimeLeft() + "   Time elapsed: " + Current.GetTimeElapsed();
    // Quicksave and result times are appended only when they exist, and a completion time takes
    // precedence over a death time.
    if (Quicksave.CyclesElapsed > 0) { Text += "   Quicksaved: " + Quicksave.GetTimeElapsed(); }
    if (Current.Player.CyclesElapsedAtCompletion > 0) { Text += "   Completed: " + Current.Player.GetTimeElapsedAtCompletion(); }
    else if (!Current.Player.Alive) { Text += "   Died: " + Current.Player.GetTimeElapsedAtDeath(); }
    TimesLabel.Text = Text;
  }

  public void UpdatePerformanceLabel()
  {
    PerformanceLabel.Text = string.Format("{0} ms logic   {1} ms render   {2} fps", LogicMS, RenderMS, Engine.GetFramesPerSecond());
  }

  public void UpdateInventory()
  {
    // Key slot i in KeyControl shows key color i, either filled or empty.
    for (int KeyIndex = 0; KeyIndex < Entity.KEY_COLORS; KeyIndex++)
    {
      if (Current.Player.Keys[KeyIndex]) { KeyControl.GetChild<TextureRect>(KeyIndex).Texture = EntityImage.KeySmall[KeyIndex]; }
      else { KeyControl.GetChild<TextureRect>(KeyIndex).Texture = EntityImage.KeySmallNone; }
    }
    
    if (Current.Player.Dynamite > 0)
    {
      Dynamite.Texture = EntityImage.DynamiteSmall;
      DynamiteLabel.Text = Current.Player.Dynamite.ToString();
      DynamiteLabel.Show();
    }
    else
    {
      Dynamite.Texture = EntityImage.DynamiteSmallNone;
      DynamiteLabel.Hide();
    }

    // Shown as collected over needed, for example 7/20.
    GemsLabel.Text = Current.Player.Gems.ToString() + "/" + Level.GemsNeeded.ToString();
  }

  public void UpdateControlsLabel()
  {
    string Text = "Esc: Menu   Arrows: Move   Shift+Arrows: Nudge   Enter: Dynamite   Space: Warp   Home: Quicksave";
    // The hint text offers quickload on R only when a quicksave exists.
    if (Quicksave.CyclesElapsed > 0) { Text += "   R: Quickload   Shift+R: Restart"; }
    else { Text += "   R: Restart"; }
    if (Level.Context == Level.CONTEXT_GENERATED) { Text += "   G: Generate New Level"; }
    ControlsLabel.Text = Text;
  }

  public void UpdateTitleLabel()
  {
    string Text;
    if (Level.Context == Level.CONTEXT_GENERATED) { Text = "Generated Level"; }
    else
    {
      // An empty title falls back to Untitled. An empty level username falls back to the local
      // AppData username, but only in the editor context.
      if (Level.Title != "") { Text = Level.Title; }
      else { Text = "Untitled"; }
      if (Level.Username != "") { Text += " (by " + Level.Username + ")"; }
      else if (Level.Context == Level.CONTEXT_EDITOR && AppData.Username != "") { Text += " (by " + AppData.Username + ")"; }
    }
    // The title gets what remains of a 190-character budget after the controls text and 3 more
    // characters. For example, a 130-character controls line leaves 57, and longer titles are cut
    // to that length.
    int MaxLength = 190 - ControlsLabel.Text.Length - 3;
    if (Text.Length > MaxLength) { Text = Text.Left(MaxLength); }
    TitleLabel.Text = Text;
  }

  public void DoQuicksave()
  {
    // Copies the whole playfield into Quicksave and then refreshes the pause menu.
    Current.CopyTo(Quicksave);
    PauseMenu.UpdatePauseMenu();
  }

  public void DoQuickload()
  {
    // Quicksave is copied back over Current and PlayerControls.Fill runs. An open pause menu is
    // then toggled closed so play resumes, and the death menu is hidden in case the player had
    // died.
    Quicksave.CopyTo(Current);
    PlayerControls.Fill();
    if (PauseMenu.Visible) { PauseMenuContinueButtonPressed(); }
    DeathMenu.Hide();
  }

  public void EndGameplay()
  {
    if (Level.Context == Level.CONTEXT_EDITOR) { App.GoToEditor(); }
    else { App.GoToMainMenu(); }
  }

  public void ClearQuicksave()
  {
    // Zero cycles marks that no quicksave exists; the playfield contents are left untouched.
    Quicksave.CyclesElapsed = 0;
    PauseMenu.UpdatePauseMenu();
  }

  public void PlayerDied(string Reason)
  {
    DeathMenu.UpdateDeathMenu(Reason);
    // Key input on the death menu is enabled only while it is shown; Start and the quit handler
    // switch it off.
    DeathMenu.SetProcessUnhandledKeyInput(true);
    DeathMenu.Show();
  }

  public void LevelCompleted()
  {
    // Finishing the level discards the quicksave.
    ClearQuicksave();
    CompletedMenu.UpdateScoreRegistration();
    CompletedMenu.Show();
    // Logged-in players report completion only for generated levels; without a login, both created
    // and generated levels are reported.
    if (App.IsLoggedIn())
    {
      if (Level.Context == Level.CONTEXT_GENERATED) { API.LevelCompleted(); }
    }
    else
    if (Level.Context == Level.CONTEXT_CREATED || Level.Context == Level.CONTEXT_GENERATED) { API.LevelCompleted(); }
  }

  public void Start()
  {
    // Init runs first so its setup happens once, before the first level.
    Init();

    // A level needs an entry tile for the player; without one nothing is reset and play does not start.
    bool PlayerFound = false;
    // The break leaves only the inner loop, so the outer loop keeps scanning, but the flag stays
    // true.
    for (int y = 0; y < Level.Height; y++)
    {
      for (int x = 0; x < Level.Width; x++)
      {
        if (Level.GetTile(x, y) == Entity.ENTRY) { PlayerFound = true; break; }
      }
    }
    if (!PlayerFound)
    {
      Print("No player found.");
      return;
    }

    // Both playfields are resized to the level before filling. Current is cleared so cells from
    // the previous run do not survive, and it takes its gravity from the level.
    Current.UpdateSize();
    Current.Clear();
    Current.SetGravity(Level.Gravity);

    Quicksave.UpdateSize();

    // Remote-door lists are emptied so a restart does not add the same doors twice.
    for (int DoorIndex = 0; DoorIndex < Entity.KEY_COLORS; DoorIndex++) { Level.DoorRemotes[DoorIndex].Clear(); }

    // The loops start at 1, so level tile (0,0) lands at playfield cell (1,1); the playfield is
    // indexed one cell off from the level.
    for (int y = 1; y <= Level.Height; y++)
    {
      for (int x = 1; x <= Level.Width; x++)
      {
        int TileIndex = Level.GetTile(x - 1, y - 1);

        // Wall-connection and character tiles go to the back layer unchanged.
        if (TileIndex >= Entity.WALL_0000 && TileIndex <= Entity.WALL_1111
          || TileIndex >= Entity.WALL_ACID_0000 && TileIndex <= Entity.WALL_ACID_1111
          || TileIndex >= Entity.WALL_TITANIUM_0000 && TileIndex <= Entity.WALL_TITANIUM_1111
          || TileIndex >= Entity.FIRST_CHAR && TileIndex <= Entity.LAST_CHAR
        )
        {
          Current.Back[x, y] = TileIndex;
        }
        else
        {
          switch (TileIndex)
          {
            // If several entry tiles exist, the last one in row order sets the start position.
            case Entity.ENTRY: { Current.Player.X = x; Current.Player.Y = y; Current.Player.Alive = true; break; }

            case Entity.DIRT: { Current.Front[x, y] = TileIndex; Current.FrontData[x, y] = App.RandomIntRange(0, 63); break; }
            case Entity.AMOEBA: { Current.Front[x, y] = TileIndex; Current.FrontData[x, y] = App.RandomIntRange(0, 63); break; }

            // These go to the front layer unchanged, with no data set.
            case Entity.SPACE:
            case Entity.BOULDER:
            case Entity.EMERALD:
            case Entity.SAPPHIRE:
            case Entity.BOMB:
            case Entity.NUT:
            case Entity.DYNAMITE:
            case Entity.MONKEY:
            case Entity.MONKEY_INACTIVE:
            case Entity.GHOST:
            case Entity.WALL_TITANIUM_GROWING_HORIZONTAL:
            case Entity.WALL_TITANIUM_GROWING_VERTICAL:
            case Entity.WALL_GROWING_HORIZONTAL:
            case Entity.WALL_GROWING_VERTICAL:
              Current.Front[x, y] = TileIndex; break;

            // These go to the back layer unchanged.
            case Entity.EXIT:
            case Entity.ACID_UP:
            case Entity.ACID_DOWN:
            case Entity.ACID_LEFT:
            case Entity.ACID_RIGHT:
            case Entity.BEACON:
            case Entity.GRAVITY_FLIP:
            case Entity.GRAVITY_TURN_CW:
            case Entity.GRAVITY_TURN_CCW:
            case Entity.GRAVITY_UP:
            case Entity.GRAVITY_DOWN:
            case Entity.GRAVITY_LEFT:
            case Entity.GRAVITY_RIGHT:
            case Entity.WALL_TITANIUM_MAGIC:
            case Entity.WALL_MAGIC:
              Current.Back[x, y] = TileIndex; break;

            case Entity.EMERALD_IN_WALL:
            case Entity.SAPPHIRE_IN_WALL:
              Current.Back[x, y] = TileIndex;
              Current.BackData[x, y] = App.RandomIntRange(0, 3);
              break;

            case Entity.MUD:
              Current.Back[x, y] = Entity.MUD;
              Current.BackData[x, y] = App.RandomIntRange(0, 63);
              break;

            // These tiles split into a front entity over mud with random data.
            case Entity.BOULDER_IN_MUD:
              Current.Front[x, y] = Entity.BOULDER;
              Current.Back[x, y] = Entity.MUD;
              Current.BackData[x, y] = App.RandomIntRange(0, 63);
              break;
            case Entity.BOMB_IN_MUD:
              Current.Front[x, y] = Entity.BOMB;
              Current.Back[x, y] = Entity.MUD;
              Current.BackData[x, y] = App.RandomIntRange(0, 63);
              break;

            case Entity.DYNAMITE_LIT:
              Current.Front[x, y] = Entity.DYNAMITE_LIT;
              Current.FrontData[x, y] = 0;
              break;

            // An active beacon is stored as a plain beacon and its position is recorded in BeaconX
            // and BeaconY. If there are several, the last one in row order is kept.
            case Entity.BEACON_ACTIVE:
              Current.Back[x, y] = Entity.BEACON;
              Current.BackData[x, y] = 0;
              Current.BeaconX = x;
              Current.BeaconY = y;
              break;

            // Six-tile variant groups collapse into one base tile, with the variant index 0 to 5
            // kept in data: KEY_COLOR_2 becomes KEY with data 2.
            case Entity.KEY_COLOR_0:
            case Entity.KEY_COLOR_1:
            case Entity.KEY_COLOR_2:
            case Entity.KEY_COLOR_3:
            case Entity.KEY_COLOR_4:
            case Entity.KEY_COLOR_5:
              Current.Front[x, y] = Entity.KEY;
              Current.FrontData[x, y] = TileIndex - Entity.KEY_COLOR_0;
              break;

            case Entity.DOOR_CLOSED_COLOR_0:
            case Entity.DOOR_CLOSED_COLOR_1:
            case Entity.DOOR_CLOSED_COLOR_2:
            case Entity.DOOR_CLOSED_COLOR_3:
            case Entity.DOOR_CLOSED_COLOR_4:
            case Entity.DOOR_CLOSED_COLOR_5:
              Current.Back[x, y] = Entity.DOOR_CLOSED;
              Current.BackData[x, y] = TileIndex - Entity.DOOR_CLOSED_COLOR_0;
              break;

            case Entity.DOOR_OPEN_COLOR_0:
            case Entity.DOOR_OPEN_COLOR_1:
            case Entity.DOOR_OPEN_COLOR_2:
            case Entity.DOOR_OPEN_COLOR_3:
            case Entity.DOOR_OPEN_COLOR_4:
            case Entity.DOOR_OPEN_COLOR_5:
              Current.Back[x, y] = Entity.DOOR_OPEN;
              Current.BackData[x, y] = TileIndex - Entity.DOOR_OPEN_COLOR_0;
              break;

            case Entity.DOOR_REMOTE_BUTTON_COLOR_0:
            case Entity.DOOR_REMOTE_BUTTON_COLOR_1:
            case Entity.DOOR_REMOTE_BUTTON_COLOR_2:
            case Entity.DOOR_REMOTE_BUTTON_COLOR_3:
            case Entity.DOOR_REMOTE_BUTTON_COLOR_4:
            case Entity.DOOR_REMOTE_BUTTON_COLOR_5:
              Current.Back[x, y] = Entity.DOOR_REMOTE_BUTTON;
              Current.BackData[x, y] = TileIndex - Entity.DOOR_REMOTE_BUTTON_COLOR_0;
              break;

            case Entity.DOOR_REMOTE_CLOSED_COLOR_0:
            case Entity.DOOR_REMOTE_CLOSED_COLOR_1:
            case Entity.DOOR_REMOTE_CLOSED_COLOR_2:
            case Entity.DOOR_REMOTE_CLOSED_COLOR_3:
            case Entity.DOOR_REMOTE_CLOSED_COLOR_4:
            case Entity.DOOR_REMOTE_CLOSED_COLOR_5:
              Current.Back[x, y] = Entity.DOOR_REMOTE_CLOSED;
              Current.BackData[x, y] = TileIndex - Entity.DOOR_REMOTE_CLOSED_COLOR_0;
              // Remote doors are also listed in DoorRemotes under their color, by their
              // CoordsToIndex value.
              Level.DoorRemotes[TileIndex - Entity.DOOR_REMOTE_CLOSED_COLOR_0].Add(Current.CoordsToIndex(x, y));
              break;

            case Entity.DOOR_REMOTE_OPEN_COLOR_0:
            case Entity.DOOR_REMOTE_OPEN_COLOR_1:
            case Entity.DOOR_REMOTE_OPEN_COLOR_2:
            case Entity.DOOR_REMOTE_OPEN_COLOR_3:
            case Entity.DOOR_REMOTE_OPEN_COLOR_4:
            case Entity.DOOR_REMOTE_OPEN_COLOR_5:
              Current.Back[x, y] = Entity.DOOR_REMOTE_OPEN;
              Current.BackData[x, y] = TileIndex - Entity.DOOR_REMOTE_OPEN_COLOR_0;
              Level.DoorRemotes[TileIndex - Entity.DOOR_REMOTE_OPEN_COLOR_0].Add(Current.CoordsToIndex(x, y));
              break;

            // Fireflies and butterflies store their facing as a unit step on one axis, so
            // FIREFLY_LEFT becomes FIREFLY with FrontDX -1. Only that one axis is written.
            case Entity.FIREFLY_UP: Current.Front[x, y] = Entity.FIREFLY; Current.FrontDY[x, y] = -1; break;
            case Entity.FIREFLY_DOWN: Current.Front[x, y] = Entity.FIREFLY; Current.FrontDY[x, y] = 1; break;
            case Entity.FIREFLY_LEFT: Current.Front[x, y] = Entity.FIREFLY; Current.FrontDX[x, y] = -1; break;
            case Entity.FIREFLY_RIGHT: Current.Front[x, y] = Entity.FIREFLY; Current.FrontDX[x, y] = 1; break;

            case Entity.BUTTERFLY_UP: Current.Front[x, y] = Entity.BUTTERFLY; Current.FrontDY[x, y] = -1; break;
            case Entity.BUTTERFLY_DOWN: Current.Front[x, y] = Entity.BUTTERFLY; Current.FrontDY[x, y] = 1; break;
            case Entity.BUTTERFLY_LEFT: Current.Front[x, y] = Entity.BUTTERFLY; Current.FrontDX[x, y] = -1; break;
            case Entity.BUTTERFLY_RIGHT: Current.Front[x, y] = Entity.BUTTERFLY; Current.FrontDX[x, y] = 1; break;

            // Unknown tiles are logged, and the cell keeps whatever Clear left in it.
            default: Print(string.Format("Unknown entity {0}", TileIndex)); break;
          }
        }
      }
    }

    // Every menu is hidden and reset, whatever state the restart came from.
    ClearQuicksave();
    PauseMenu.Hide();
    DeathMenu.Hide();
    DeathMenu.SetProcessUnhandledKeyInput(false);
    CompletedMenu.UpdateCompletedMenu();
    CompletedMenu.Hide();

    // The editor context starts playing at once; other contexts show the info menu first.
    if (Level.Context == Level.CONTEXT_EDITOR)
    {
      InfoMenu.Hide();
      Playing = true;
    }
    else
    {
      InfoMenu.UpdateInfoMenu();
      InfoMenu.Show();
      // The view is drawn once here because _PhysicsProcess redraws it only while Playing.
      PlayfieldView.Update();
      Playing = false;
    }
  }
}
