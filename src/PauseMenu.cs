/*
 * Runs the in-game pause menu, mapping keyboard shortcuts onto its buttons. Most buttons only emit
 * a signal for other code to act on, but music is toggled here directly. UpdatePauseMenu relabels
 * the quickload and restart buttons depending on whether a quicksave exists, and the R key follows
 * the same rule. Key input is ignored unless gameplay is visible and no completion, death or info
 * menu is up. While the confirm dialog shows, only Q and Escape are handled.
 */
using Godot;

// PauseMenu : CenterContainer
// - Level
// - Quicksave
// - Gameplay
// - CompletedMenu
// - DeathMenu
// - InfoMenu
// - Confirm
// - Music
// - QuickloadButton
// - RestartButton
// - GenerateNewLevelButton
// - MusicButton
public class PauseMenu : CenterContainer
{
  [Signal]
  delegate void ContinueSignal();
  [Signal]
  delegate void GenerateNewLevelSignal();
  [Signal]
  delegate void QuickloadSignal();
  [Signal]
  delegate void QuicksaveSignal();
  [Signal]
  delegate void QuitSignal();
  [Signal]
  delegate void RestartSignal();

  public Level Level;
  public Playfield Quicksave;
  public Gameplay Gameplay;
  public CompletedMenu CompletedMenu;
  public DeathMenu DeathMenu;
  public InfoMenu InfoMenu;
  public Confirm Confirm;
  public Music Music;

  public Button QuickloadButton;
  public Button RestartButton;
  public Button GenerateNewLevelButton;
  public Button MusicButton;

  public override void _Ready()
  {
    Level = GetNode<Level>("/root/App/Level");
    Quicksave = GetNode<Playfield>("/root/App/Quicksave");
    Gameplay = GetNode<Gameplay>("/root/App/Gameplay");
    CompletedMenu = Gameplay.GetNode<CompletedMenu>("CompletedMenu");
    DeathMenu = Gameplay.GetNode<DeathMenu>("DeathMenu");
    InfoMenu = Gameplay.GetNode<InfoMenu>("InfoMenu");
    Confirm = Gameplay.GetNode<Confirm>("Confirm");
    Music = GetNode<Music>("/root/App/Music");

    QuickloadButton = FindNode("QuickloadButton", true, true) as Button;
    RestartButton = FindNode("RestartButton", true, true) as Button;
    GenerateNewLevelButton = FindNode("GenerateNewLevelButton", true, true) as Button;
    MusicButton = FindNode("MusicButton", true, true) as Button;

    Music.Connect("MusicStarted", this, "MusicStarted");
    Music.Connect("MusicStopped", this, "MusicStopped");

    // No shortcut is handled until SetProcessUnhandledKeyInput(true) is called.
    SetProcessUnhandledKeyInput(false);
  }
  
  public override void _UnhandledKeyInput(InputEventKey Event)
  {
    if (!Gameplay.Visible) { return; }
    if (CompletedMenu.Visible || DeathMenu.Visible || InfoMenu.Visible) { return; }
    // Key releases and auto-repeat echoes are dropped, so holding a key triggers its action once.
    if (!Event.Pressed || Event.Echo) { return; }

    // The confirm dialog's keys are checked first, and while it is visible the normal shortcuts
    // are skipped.
    if (Confirm.Visible)
    {
      switch (Event.Scancode)
      {
        case (uint) KeyList.Q:
        {
          // Marking the event handled stops it from reaching other nodes' unhandled-input
          // handlers.
          GetTree().SetInputAsHandled();
          QuitButtonPressed();
          break;
        }

        case (uint) KeyList.Escape:
        {
          GetTree().SetInputAsHandled();
          Gameplay.ConfirmCancel();
          break;
        }
      }
    }
    else
    {
      switch (Event.Scancode)
      {
        case (uint) KeyList.Escape:
        {
          GetTree().SetInputAsHandled();
          ContinueButtonPressed();
          break;
        }

        case (uint) KeyList.R:
        {
          GetTree().SetInputAsHandled();
          // R mirrors the button labels: with a quicksave present, R quickloads and Shift-R
          // restarts; without one, R restarts whether or not Shift is held.
          if (Quicksave.CyclesElapsed > 0 && !Event.Shift)
          {
            QuickloadButtonPressed();
          }
          else
          {
            RestartButtonPressed();
          }
          break;
        }

        case (uint) KeyList.Home:
        {
          GetTree().SetInputAsHandled();
          QuicksaveButtonPressed();
          break;
        }

        case (uint) KeyList.G:
        {
          GetTree().SetInputAsHandled();
          GenerateNewLevelButtonPressed();
          break;
        }

        case (uint) KeyList.M:
        {
          GetTree().SetInputAsHandled();
          MusicButtonPressed();
          break;
        }

        case (uint) KeyList.Q:
        {
          GetTree().SetInputAsHandled();
          QuitButtonPressed();
          break;
        }
      }
    }
  }

  /// <summary>
  /// CyclesElapsed above 0 means a quicksave exists, and the time shown comes from that quicksave.
  /// </summary>
  public void UpdatePauseMenu()
  {
    if (Quicksave.CyclesElapsed > 0)
    {
      QuickloadButton.Text = "Quickload (from " + Quicksave.GetTimeElapsed() + ") [R]";
      QuickloadButton.Disabled = false;
      RestartButton.Text = "Restart [Shift-R]";
    }
    else
    {
      QuickloadButton.Text = "Quickload";
      QuickloadButton.Disabled = true;
      RestartButton.Text = "Restart [R]";
    }
    // Generating a new level is enabled only when the current level was generated.
    GenerateNewLevelButton.Disabled = Level.Context != Level.CONTEXT_GENERATED;
  }

  public void ContinueButtonPressed()
  {
    // Each button only emits its signal; whatever listens decides what happens.
    EmitSignal("ContinueSignal");
  }

  public void QuickloadButtonPressed()
  {
    EmitSignal("QuickloadSignal");
  }

  public void QuicksaveButtonPressed()
  {
    EmitSignal("QuicksaveSignal");
  }

  public void RestartButtonPressed()
  {
    EmitSignal("RestartSignal");
  }

  public void GenerateNewLevelButtonPressed()
  {
    EmitSignal("GenerateNewLevelSignal");
  }

  public void MusicButtonPressed()
  {
    // The button label changes only through the MusicStarted and MusicStopped handlers below.
    Music.Toggle();
  }

  public void MusicStarted()
  {
    MusicButton.Text = "Disable Music [M]";
  }

  public void MusicStopped()
  {
    MusicButton.Text = "Enable Music [M]";
  }

  public void QuitButtonPressed()
  {
    EmitSignal("QuitSignal");
  }
}
