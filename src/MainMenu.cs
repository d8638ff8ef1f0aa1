/*
 * Drives the main menu: a top menu of buttons plus sub-panels for created levels, tutorials and
 * credits. Opening a sub-panel hides the top menu, and that panel's Cancel or OK signal brings it
 * back. Play buttons set Level.Context before any level loads. Music signals and
 * LoggedInStateChanged keep the music button and the account area in step with state held
 * elsewhere.
 */
using Godot;

// MainMenu : Control
// - App
// - AppData
// - Editor
// - Gameplay
// - Level
// - Music
// - Randomizer
// - TopMenu
// - PlayCreatedLevel
// - PlayTutorial
// - Credits
// - MusicButton
// - LoggedInHBoxContainer
// - NotLoggedInHBoxContainer
// - LoggedInAsLabel

public class MainMenu : Godot.Control
{
  public App App;
  public AppData AppData;
  public Editor Editor;
  public Gameplay Gameplay;
  public Level Level;
  public Music Music;
  public Randomizer Randomizer;

  public VBoxContainer TopMenu;
  public PlayCreatedLevel PlayCreatedLevel;
  public PlayTutorial PlayTutorial;
  public Credits Credits;

  public Button MusicButton;

  public HBoxContainer LoggedInHBoxContainer;
  public HBoxContainer NotLoggedInHBoxContainer;
  public Label LoggedInAsLabel;

  public override void _Ready()
  {
    App = GetNode<App>("/root/App");
    AppData = GetNode<AppData>("/root/App/AppData");
    Editor = GetNode<Editor>("/root/App/Editor");
    Gameplay = GetNode<Gameplay>("/root/App/Gameplay");
    Level = GetNode<Level>("/root/App/Level");
    Music = GetNode<Music>("/root/App/Music");
    Randomizer = GetNode<Randomizer>("/root/App/Randomizer");

    TopMenu = FindNode("TopMenu", true, true) as VBoxContainer;
    PlayCreatedLevel = FindNode("PlayCreatedLevel", true, true) as PlayCreatedLevel;
    PlayTutorial = FindNode("PlayTutorial", true, true) as PlayTutorial;
    Credits = FindNode("Credits", true, true) as Credits;
    MusicButton = FindNode("MusicButton", true, true) as Button;

    LoggedInHBoxContainer = FindNode("LoggedInHBoxContainer", true, true) as HBoxContainer;
    NotLoggedInHBoxContainer = FindNode("NotLoggedInHBoxContainer", true, true) as HBoxContainer;
    // The label is searched for only inside the logged-in container.
    LoggedInAsLabel = LoggedInHBoxContainer.FindNode("LoggedInAsLabel", true, true) as Label;

    PlayCreatedLevel.Connect("Cancel", this, "PlayCreatedLevelCancel");
    PlayTutorial.Connect("Cancel", this, "PlayTutorialCancel");
    Credits.Connect("OK", this, "CreditsOK");
    Music.Connect("MusicStarted", this, "MusicStarted");
    Music.Connect("MusicStopped", this, "MusicStopped");
  }

  public void PlayCreatedLevelButtonPressed()
  {
    // The context is set first, so it is already in place when the panel loads a level.
    Level.Context = Level.CONTEXT_CREATED;
    TopMenu.Hide();
    PlayCreatedLevel.Show();
    // The list is fetched on first open or whenever it is still empty; otherwise the cached list
    // is reused until the panel's refresh runs again.
    if (PlayCreatedLevel.CreatedLevels.Count == 0)
    {
      PlayCreatedLevel.RefreshButtonPressed();
    }
  }

  public void PlayGeneratedLevelButtonPressed()
  {
    Level.Context = Level.CONTEXT_GENERATED;
    // Generated levels skip any selection panel: a level is built at once and play starts.
    Randomizer.GenerateLevel();
    App.GoToGameplay();
  }

  public void PlayTutorialButtonPressed()
  {
    // Tutorials use the same context as created levels.
    Level.Context = Level.CONTEXT_CREATED;
    TopMenu.Hide();
    PlayTutorial.Show();
    if (PlayTutorial.TutorialLevels.Count == 0)
    {
      PlayTutorial.RefreshButtonPressed();
    }
  }

  public void LevelEditorButtonPressed()
  {
    Editor.Reset();
    App.GoToEditor();
  }
  
  public void CreditsButtonPressed()
  {
    TopMenu.Hide();
    Credits.Show();
  }
  
  public void PlayCreatedLevelCancel()
  {
    PlayCreatedLevel.Hide();
    TopMenu.Show();
  }
  
  public void PlayTutorialCancel()
  {
    PlayTutorial.Hide();
    TopMenu.Show();
  }
  
  public void CreditsOK()
  {
    Credits.Hide();
    TopMenu.Show();
  }

  public void MusicButtonPressed()
  {
    // The button text is not changed here; it follows the MusicStarted and MusicStopped signals,
    // so every menu's music button stays in step.
    Music.Toggle();
  }

  public void MusicStarted()
  {
    MusicButton.Text = "Disable Music";
  }

  public void MusicStopped()
  {
    MusicButton.Text = "Enable Music";
  }

  public void C64AudioButtonPressed()
  {
    OS.ShellOpen("https://c64audio.com/");
  }

  public void CreateAccountButtonPressed()
  {
    App.ShowCreateAccountForm();
  }

  public void LogInButtonPressed()
  {
    App.ShowLogInForm();
  }

  public void LogOutButtonPressed()
  {
    App.LogOut();
  }

  public void LoggedInStateChanged()
  {
    // The label is filled before its container is shown, so an old username is never displayed.
    if (App.IsLoggedIn())
    {
      NotLoggedInHBoxContainer.Hide();
      LoggedInAsLabel.Text = "Logged in as " + AppData.Username;
      LoggedInHBoxContainer.Show();
    }
    else {
      LoggedInHBoxContainer.Hide();
      NotLoggedInHBoxContainer.Show();
    }
  }
}
