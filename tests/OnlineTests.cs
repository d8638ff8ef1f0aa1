/*
 * Runs the online features against a local game server that ServerFixture starts once for the
 * class, and reaches it through the API_URL environment variable. Each test builds a fresh
 * GameHarness and makes new names with NewName, so accounts and titles from different tests on the
 * shared server stay apart. Server replies arrive later, so after each request the tests poll with
 * Game.Until for the expected screen, label or server count. The helpers bundle common flows:
 * creating an account, publishing the default level and playing a level to its exit.
 */
using System;
using System.Linq;
using Godot;
using Microsoft.AspNetCore.Builder;
using Xunit;

/// <summary>
/// Starts the stand-in game server on 127.0.0.1 for the online tests and points the game at it.
/// </summary>
public class ServerFixture : IDisposable
{
	public readonly WebApplication Server;
	public readonly string Url;

	public ServerFixture()
	{
		// Port 0 lets the system pick a free port, and the actual address is then read back from
		// Urls.
		Server = global::Server.GameServer.Start("http://127.0.0.1:0");
		Url = Server.Urls.First() + "/api/";
		Environment.SetEnvironmentVariable("API_URL", Url);
	}

	/// <summary>
	/// Gives tests direct access to server state, which they use to read one-time codes and
	/// completion counts.
	/// </summary>
	public global::Server.GameState State => global::Server.GameServer.State(Server);

	public void Dispose()
	{
		Environment.SetEnvironmentVariable("API_URL", null);
		global::Server.GameServer.Stop(Server);
	}
}

/// <summary>
/// The online jobs, each through App and the stand-in server.
/// </summary>
public class OnlineTests : IClassFixture<ServerFixture>
{
	readonly ServerFixture Fixture;

	public OnlineTests(ServerFixture Fixture)
	{
		this.Fixture = Fixture;
		// xUnit makes a new instance for every test, so this runs before each one and restores the
		// address that UnreachableServerGivesAnError overwrites.
		Environment.SetEnvironmentVariable("API_URL", Fixture.Url);
	}

	/// <summary>
	/// An 11-character name: "u" followed by the first 10 hex digits of a new GUID. It serves as
	/// the account name, the start of the email and part of level titles.
	/// </summary>
	static string NewName() { return "u" + Guid.NewGuid().ToString("N").Substring(0, 10); }

	/// <summary>
	/// The wait overlay counts as waiting only while it is visible and not fully faded out.
	/// </summary>
	static bool Waiting(GameHarness Game) { return Game.App.Wait.Visible && Game.App.Wait.Modulate.a > 0; }

	static string CreateAccount(GameHarness Game, string Password = "secret")
	{
		string Name = NewName();
		Game.Click("MainMenu/CreateAccountButton");
		Game.Type("CreateAccount/EmailLineEdit", Name + "@example.com");
		Game.Type("CreateAccount/UsernameLineEdit", Name);
		Game.Type("CreateAccount/PasswordLineEdit", Password);
		Game.Click("CreateAccount/CreateAccountButton");
		// Creating an account also logs in, and the helper returns only once App reports that.
		Game.Until(() => Game.App.IsLoggedIn());
		return Name;
	}

	static void LogIn(GameHarness Game, string Name, string Password)
	{
		Game.Click("MainMenu/LogInButton");
		Game.Type("LogIn/EmailLineEdit", Name + "@example.com");
		Game.Type("LogIn/PasswordLineEdit", Password);
		// This helper does not wait, because the outcome may be a login or an alert; callers poll
		// for the one they expect.
		Game.Click("LogIn/LogInButton");
	}

	static void CloseEditorAlert(GameHarness Game, string Expected)
	{
		// The alert follows a server reply, so it is awaited before its text is checked and it is
		// closed.
		Game.Until(() => Game.Shown("Editor/Alert"));
		Assert.Equal(Expected, Game.Find<Label>("Editor/Alert/Label").Text);
		Game.Click("Editor/Alert/OKButton");
	}

	/// <summary>
	/// Saves the editor's default level (the exit one step left of the entry) under a title and
	/// publishes it; returns to the main menu.
	/// </summary>
	static int PublishDefaultLevel(GameHarness Game, string Title)
	{
		Game.Click("MainMenu/LevelEditorButton");
		Game.Click("Editor/PropertiesButton");
		Game.Type("LevelProperties/TitleLineEdit", Title);
		Game.Click("LevelProperties/OKButton");
		Game.Click("Editor/SaveAsNewButton");
		CloseEditorAlert(Game, "The level has been saved.");
		Game.Click("Editor/PublishButton");
		// Publishing asks for confirmation first. Each server step ends with an alert that must be
		// closed before the next button is pressed.
		Game.Click("Editor/Confirm/OKButton");
		CloseEditorAlert(Game, "The level has been published.");
		Game.Click("Editor/ExitButton");
		// This is read after leaving the editor, when App.Level still holds the published level
		// and its server ID.
		return Game.App.Level.LevelID;
	}

	static Button ListButton(GameHarness Game, string List, string Title)
	{
		// Refreshing a list queues its old buttons for deletion while they are still children, so
		// those are skipped. A title matches by substring, and null means no such button yet.
		return Game.Find<VBoxContainer>(List + "/LevelListContainer").GetChildren().Cast<Button>()
			.FirstOrDefault(Button => !Button.IsQueuedForDeletion() && Button.Text.Contains(Title));
	}

	/// <summary>
	/// Picks a level from the created levels list and waits for its info menu.
	/// </summary>
	static void OpenListedLevel(GameHarness Game, string Title)
	{
		Game.Click("PlayCreatedLevelButton");
		// The list is filled from the server, so the button is awaited and then pressed through
		// its signal.
		Game.Until(() => ListButton(Game, "PlayCreatedLevel", Title) != null);
		ListButton(Game, "PlayCreatedLevel", Title).EmitSignal("pressed");
		Game.Until(() => Game.Shown("Gameplay/InfoMenu"));
	}

	static void PlayToTheExit(GameHarness Game)
	{
		Game.Click("InfoMenu/PlayButton");
		// The default level's exit lies one step left of the entry, so holding left until the
		// completed menu appears finishes it.
		Input.ActionPress("left");
		Game.Until(() => Game.Shown("Gameplay/CompletedMenu"));
		Input.ActionRelease("left");
	}

	[Fact]
	public void CreateAccountLogsIn()
	{
		using (var Game = new GameHarness())
		{
			string Name = CreateAccount(Game);
			Assert.False(Game.Shown("CreateAccount"));
			Assert.Equal("Logged in as " + Name, Game.Find<Label>("LoggedInAsLabel").Text);
			Assert.False(Game.Shown("MainMenu/NotLoggedInHBoxContainer"));
		}
	}

	[Fact]
	public void SessionIsKeptBetweenRuns()
	{
		var Game = new GameHarness();
		string Name = CreateAccount(Game);
		// Dispose(false) is called by hand so that a second harness can open the same UserDir,
		// where the session was kept.
		Game.Dispose(false);
		using (var Again = new GameHarness(Game.UserDir))
		{
			Assert.True(Again.App.IsLoggedIn());
			Assert.Equal("Logged in as " + Name, Again.Find<Label>("LoggedInAsLabel").Text);
		}
	}

	[Fact]
	public void LogOutThenLogIn()
	{
		using (var Game = new GameHarness())
		{
			string Name = CreateAccount(Game);
			string Session = Game.App.AppData.SessionID;
			Game.Click("MainMenu/LogOutButton");
			Assert.False(Game.App.IsLoggedIn());
			Assert.True(Game.Shown("MainMenu/NotLoggedInHBoxContainer"));
			// Passes if the editor shows its not-logged-in panel, or if the editor is not on
			// screen at all.
			Assert.True(Game.Shown("Editor/NotLoggedInPanelContainer") || !Game.Shown("Editor"));
			LogIn(Game, Name, "secret");
			Game.Until(() => Game.App.IsLoggedIn());
			// Logging in again gives a new session ID.
			Assert.NotEqual(Session, Game.App.AppData.SessionID);
			Assert.False(Game.Shown("LogIn"));
		}
	}

	[Fact]
	public void ForgottenPasswordIsChangedWithTheOneTimeCode()
	{
		using (var Game = new GameHarness())
		{
			string Name = CreateAccount(Game);
			Game.Click("MainMenu/LogOutButton");
			Game.Click("MainMenu/LogInButton");
			Game.Type("LogIn/EmailLineEdit", Name + "@example.com");
			Game.Click("LogIn/ForgotPasswordButton");
			// Asking for a reset shows the change-password fields along with an alert, which is
			// closed first.
			Game.Until(() => Game.Shown("LogIn/ChangePasswordContainer"));
			Game.Click("LogIn/Alert/OKButton");
			// The one-time code is read from the server's state.
			Game.Type("LogIn/OneTimeCodeLineEdit", Fixture.State.OneTimeCodeFor(Name + "@example.com"));
			Game.Type("LogIn/NewPasswordLineEdit", "changed");
			Game.Click("LogIn/ChangePasswordButton");
			Game.Until(() => Game.App.IsLoggedIn());
			Game.Click("MainMenu/LogOutButton");
			LogIn(Game, Name, "changed");
			Game.Until(() => Game.App.IsLoggedIn());
		}
	}

	[Fact]
	public void TutorialListPlaysALevel()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("PlayTutorialButton");
			Game.Until(() => ListButton(Game, "PlayTutorial", "First Steps") != null);
			Assert.Contains("Featured", ListButton(Game, "PlayTutorial", "First Steps").Text);
			ListButton(Game, "PlayTutorial", "First Steps").EmitSignal("pressed");
			Game.Until(() => Game.Shown("Gameplay/InfoMenu"));
			Assert.Equal("First Steps", Game.Find<Label>("InfoMenu/TitleLabel").Text);
			Assert.Equal("by Tutor", Game.Find<Label>("InfoMenu/CreatorLabel").Text);
			Assert.Equal(Playfield.GRAVITY_DOWN, Game.App.Level.Gravity);
			Assert.True(Game.Shown("InfoMenu/HighScorePanelContainer"));
		}
	}

	[Fact]
	public void CreatedLevelsListFiltersAndSearches()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			string Title = "Level " + NewName();
			PublishDefaultLevel(Game, Title);
			Game.Click("PlayCreatedLevelButton");
			Game.Until(() => ListButton(Game, "PlayCreatedLevel", Title) != null);
			// With the featured filter on, the newly published level disappears while a featured
			// level remains, and the choice is stored in AppData.
			Game.Click("PlayCreatedLevel/FeaturedCheckBox");
			Game.Frames(1);
			Assert.Null(ListButton(Game, "PlayCreatedLevel", Title));
			Assert.NotNull(ListButton(Game, "PlayCreatedLevel", "Tutor's Pick"));
			Assert.True(Game.App.AppData.FilterFeatured);
			Game.Click("PlayCreatedLevel/FeaturedCheckBox");
			Game.Type("PlayCreatedLevel/SearchLineEdit", "no such title");
			Game.Frames(1);
			Assert.Null(ListButton(Game, "PlayCreatedLevel", Title));
			// The title in capitals still matches, so the search ignores case. After Refresh the
			// test waits for the overlay to clear and one more frame for the rebuilt list.
			Game.Type("PlayCreatedLevel/SearchLineEdit", Title.ToUpperInvariant());
			Game.Click("PlayCreatedLevel/RefreshButton");
			Game.Until(() => !Waiting(Game));
			Game.Frames(1);
			Assert.NotNull(ListButton(Game, "PlayCreatedLevel", Title));
		}
	}

	[Fact]
	public void CompletingACreatedLevelRegistersTheScoreAndRank()
	{
		using (var Game = new GameHarness())
		{
			string Name = CreateAccount(Game);
			string Title = "Level " + NewName();
			PublishDefaultLevel(Game, Title);
			OpenListedLevel(Game, Title);
			PlayToTheExit(Game);
			// The rank appears only once the server has registered the score.
			Game.Until(() => Game.Find<Label>("CompletedMenu/ScoreLabel").Text.Contains("rank 1"));
			Assert.Equal(Name, Game.App.Level.HighScoresNormal.Single().Username);
			// The list button now starts with the user's rank, right-aligned in four characters.
			Assert.StartsWith("   1", ListButton(Game, "PlayCreatedLevel", Title).Text);
			Game.Click("CompletedMenu/PlayAgainButton");
			// Exactly one high score row remains that is not queued for deletion, and it is the
			// user's.
			Assert.Contains(Name, Game.Find<VBoxContainer>("HighScoreVBoxContainer").GetChildren().Cast<Label>().Single(Row => !Row.IsQueuedForDeletion()).Text);
			Game.Click("InfoMenu/QuitButton");
			// Logging out clears the ranks in the lists.
			Game.Click("MainMenu/LogOutButton");
			// After logging out the rank column is blank.
			Assert.StartsWith("      ", ListButton(Game, "PlayCreatedLevel", Title).Text);
		}
	}

	[Fact]
	public void CompletionIsReportedWhenNotLoggedIn()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			string Title = "Level " + NewName();
			PublishDefaultLevel(Game, Title);
			Game.Click("MainMenu/LogOutButton");
			// Without a login the score is not registered, but the completion still reaches the
			// server, which counts one more.
			int Before = Fixture.State.LevelCompletions;
			OpenListedLevel(Game, Title);
			PlayToTheExit(Game);
			Assert.Equal("Log in to register your score.", Game.Find<Label>("CompletedMenu/ScoreLabel").Text);
			Game.Until(() => Fixture.State.LevelCompletions == Before + 1);
		}
	}

	[Fact]
	public void ScoreRegistrationShowsTheServersError()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			string Title = "Level " + NewName();
			PublishDefaultLevel(Game, Title);
			OpenListedLevel(Game, Title);
			// As if the creator had saved a new version while this one was played.
			Game.App.Level.Version++;
			PlayToTheExit(Game);
			// The server refuses the score, and its message is shown after the client's own
			// prefix.
			Game.Until(() => Game.Find<Label>("CompletedMenu/ScoreLabel").Text.Contains("changed"));
			Assert.Equal("Your score could not be registered: The level has changed since you started playing.", Game.Find<Label>("CompletedMenu/ScoreLabel").Text);
		}
	}

	[Fact]
	public void EditorSavesAsNewThenSavesChanges()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			Game.Click("MainMenu/LevelEditorButton");
			Game.Click("Editor/SaveAsNewButton");
			CloseEditorAlert(Game, "The level has been saved.");
			int LevelID = Game.App.Level.LevelID;
			Assert.True(LevelID > 0);
			// Save Changes stays disabled until the saved level has been modified.
			Assert.True(Game.Find<Button>("Editor/SaveChangesButton").Disabled);
			Game.App.Level.Draw(5, 5, Entity.BOULDER);
			Game.Click("Editor/SaveChangesButton");
			CloseEditorAlert(Game, "The level has been saved.");
			Assert.Equal(LevelID, Game.App.Level.LevelID);
			Assert.False(Game.App.Level.Modified);
			// Saving as new asks first, since the level exists online.
			Game.Click("Editor/SaveAsNewButton");
			Assert.True(Game.Shown("Editor/Confirm"));
			Game.Click("Editor/Confirm/OKButton");
			CloseEditorAlert(Game, "The level has been saved.");
			// Confirming creates a second level with a higher ID.
			Assert.True(Game.App.Level.LevelID > LevelID);
		}
	}

	[Fact]
	public void EditorPublishesAndUnpublishes()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			Game.Click("MainMenu/LevelEditorButton");
			Game.Click("Editor/SaveAsNewButton");
			CloseEditorAlert(Game, "The level has been saved.");
			Game.Click("Editor/PublishButton");
			// A level without a title is refused with a hint to open Properties.
			CloseEditorAlert(Game, "Please give the level a title before publishing. (Click the Properties button.)");
			Game.App.Level.Title = "Published";
			Game.App.Level.Modified = false;
			Game.Click("Editor/PublishButton");
			Game.Click("Editor/Confirm/OKButton");
			CloseEditorAlert(Game, "The level has been published.");
			// Once the level is public the editor shows Unpublish, and unpublishing brings Publish
			// back.
			Assert.True(Game.App.Level.Public);
			Assert.True(Game.Shown("Editor/UnpublishButton"));
			Game.Click("Editor/UnpublishButton");
			Game.Click("Editor/Confirm/OKButton");
			CloseEditorAlert(Game, "The level has been unpublished.");
			Assert.True(Game.Shown("Editor/PublishButton"));
		}
	}

	[Fact]
	public void EditorLoadsOneOfMyLevels()
	{
		using (var Game = new GameHarness())
		{
			CreateAccount(Game);
			Game.Click("MainMenu/LevelEditorButton");
			Game.App.Level.Title = "Mine " + NewName();
			string Title = Game.App.Level.Title;
			Game.App.Level.Draw(3, 3, Entity.EMERALD);
			Game.Click("Editor/SaveAsNewButton");
			CloseEditorAlert(Game, "The level has been saved.");
			Game.Click("Editor/NewButton");
			// New has cleared the emerald, so finding it again shows the loaded level came from
			// the server.
			Assert.Equal(Entity.DIRT, Game.App.Level.GetTile(3, 3));
			Game.Click("Editor/LoadButton");
			Game.Until(() => ListButton(Game, "EditorLoadLevel", Title) != null);
			ListButton(Game, "EditorLoadLevel", Title).EmitSignal("pressed");
			Game.Until(() => !Game.Shown("Editor/EditorLoadLevel"));
			Assert.Equal(Title, Game.App.Level.Title);
			Assert.Equal(Entity.EMERALD, Game.App.Level.GetTile(3, 3));
			// Another user does not see them.
			Game.Click("Editor/ExitButton");
			Game.Click("MainMenu/LogOutButton");
			CreateAccount(Game);
			Game.Click("MainMenu/LevelEditorButton");
			Game.Click("Editor/LoadButton");
			Assert.True(Game.Shown("Editor/EditorLoadLevel"));
			// The second account's load list opens without the first account's level.
			Assert.Null(ListButton(Game, "EditorLoadLevel", Title));
		}
	}

	[Fact]
	public void FormsCheckTheirFieldsAndShowTheServersErrors()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("MainMenu/LogInButton");
			Game.Click("LogIn/LogInButton");
			// Empty fields and a malformed address are caught without a request, so these alerts
			// appear at once. The unknown address needs the server's reply and is awaited.
			Assert.Equal("Please make sure to fill out both fields.", Game.Find<Label>("LogIn/Alert/Label").Text);
			Game.Click("LogIn/Alert/OKButton");
			Game.Type("LogIn/EmailLineEdit", "not an address");
			Game.Type("LogIn/PasswordLineEdit", "secret");
			Game.Click("LogIn/LogInButton");
			Assert.Equal("That email address doesn't seem to be valid.", Game.Find<Label>("LogIn/Alert/Label").Text);
			Game.Type("LogIn/EmailLineEdit", "nobody@example.com");
			Game.Click("LogIn/LogInButton");
			Game.Until(() => Game.Find<Label>("LogIn/Alert/Label").Text.StartsWith("Log in failed"));
			Assert.Equal("Log in failed: Unknown email address.", Game.Find<Label>("LogIn/Alert/Label").Text);
			Game.Click("LogIn/CancelButton");
			Game.Click("MainMenu/CreateAccountButton");
			Game.Click("CreateAccount/CreateAccountButton");
			Assert.Equal("Please make sure to fill out all fields.", Game.Find<Label>("CreateAccount/Alert/Label").Text);
		}
	}

	[Fact]
	public void EditorAsksForALogInBeforeSaving()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("MainMenu/LevelEditorButton");
			Assert.True(Game.Shown("Editor/NotLoggedInPanelContainer"));
			Game.Click("Editor/SaveAsNewButton");
			Assert.Equal("You must be logged in to save levels.", Game.Find<Label>("Editor/Alert/Label").Text);
		}
	}

	[Fact]
	public void UnreachableServerGivesAnError()
	{
		// Requests to this address are expected to fail, and login then shows the generic error.
		Environment.SetEnvironmentVariable("API_URL", "http://127.0.0.1:9/api/");
		using (var Game = new GameHarness())
		{
			LogIn(Game, "someone", "secret");
			Game.Until(() => Game.Find<Label>("LogIn/Alert/Label").Text != "");
			Assert.Equal("Log in failed: Something went wrong. Please try again later.", Game.Find<Label>("LogIn/Alert/Label").Text);
		}
	}
}
