/*
 * Plays small levels built from rows of text through GameHarness and checks the game state, the
 * menus and the HUD. Time moves on through Hold, which keeps an action pressed, or through Cycles
 * and Frames. Keys are sent with Key, whose extra flag adds Shift.
 */
using Godot;
using Xunit;

/// <summary>
/// Playing a level through App and Gameplay: completing it, dying, the gameplay menus and their
/// keys, and the HUD.
/// </summary>
public class GameplayTests
{
	[Fact]
	public void CollectingGemsAndReachingTheExitShowsTheCompletedMenu()
	{
		using (var Game = new GameHarness())
		{
			// The gem lies between the player and the exit, so it is taken on the way.
			Game.Play(new[] { "#####", "#P*E#", "#####" }, GemsNeeded: 1);
			Game.Hold("right", 2);
			// The exit stays shut until the gem is taken, then the player walks in.
			Assert.Equal(1, Game.App.Current.Player.Gems);
			Assert.Equal("1/1", Game.Find<Label>("Gameplay/GemsLabel").Text);
			Game.Hold("right", 2);
			Assert.True(Game.Shown("Gameplay/CompletedMenu"));
			Assert.Equal("Completed in 0:00.6 with 1 gems.", Game.Find<Label>("CompletedMenu/ResultLabel").Text);
			// The generate button stays hidden for a level that was not generated.
			Assert.False(Game.Shown("CompletedMenu/GenerateNewLevelButton"));
			Game.Click("CompletedMenu/PlayAgainButton");
			Assert.False(Game.Shown("Gameplay/CompletedMenu"));
			Assert.Equal(0, Game.App.Current.Player.Gems);
		}
	}

	[Fact]
	public void TheExitIsShutWithoutEnoughGems()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#PE*#", "#####" }, GemsNeeded: 1);
			// X is 2, the same value the player has right after a restart in
			// QuickloadGoesOnFromTheQuicksavedCycle, so the player has not moved. The blocked
			// animation shows the step into the shut exit was refused.
			Game.Hold("right", 2);
			Assert.Equal(2, Game.App.Current.Player.X);
			Assert.Equal(Player.ANIMATION_BLOCKED_RIGHT, Game.App.Current.Player.Animation);
		}
	}

	[Fact]
	public void BeingCrushedShowsTheDeathMenuWithItsReason()
	{
		using (var Game = new GameHarness())
		{
			// The boulder at (2, 1) has an empty tile below it and the player below that, so it
			// falls onto the player within three cycles.
			Game.Play(new[] { "#####", "#.o.#", "#. .#", "#.P.#", "#####" });
			Game.Cycles(3);
			Assert.False(Game.App.Current.Player.Alive);
			Assert.True(Game.Shown("Gameplay/DeathMenu"));
			Assert.Equal("You were crushed.", Game.Find<Label>("DeathMenu/ReasonLabel").Text);
			Assert.True(Game.Find<Button>("DeathMenu/QuickloadButton").Disabled);
			Assert.Contains("Died: 0:00.4", Game.Find<Label>("Gameplay/TimesLabel").Text);
			// R restarts when there is no quicksave.
			Game.Key(KeyList.R);
			Assert.False(Game.Shown("Gameplay/DeathMenu"));
			Assert.True(Game.App.Current.Player.Alive);
			// The restart puts the boulder back on its starting tile.
			Assert.Equal(Entity.BOULDER, Game.Front(2, 1));
		}
	}

	[Fact]
	public void QuickloadGoesOnFromTheQuicksavedCycle()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "########", "#P.....#", "########" });
			Game.Hold("right", 2);
			Game.Key(KeyList.Home);
			int SavedCycle = Game.App.Current.CyclesElapsed;
			Assert.Equal(SavedCycle, Game.App.Quicksave.CyclesElapsed);
			Game.Hold("right", 3);
			Assert.Equal(Entity.SPACE, Game.Front(4, 1));
			// With a quicksave in place, R loads it instead of restarting: the cycle count, the
			// dirt at (4, 1) and the player's column all return to the saved values.
			Game.Key(KeyList.R);
			Assert.Equal(SavedCycle, Game.App.Current.CyclesElapsed);
			Assert.Equal(Entity.DIRT, Game.Front(4, 1));
			Assert.Equal(Game.App.Quicksave.Player.X, Game.App.Current.Player.X);
			// Shift-R restarts even with a quicksave.
			Game.Key(KeyList.R, true);
			Assert.Equal(0, Game.App.Current.CyclesElapsed);
			Assert.Equal(2, Game.App.Current.Player.X);
		}
	}

	[Fact]
	public void RunningOutOfTimeKillsThePlayer()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#P..#", "#####" }, TimeLimit: 1);
			Game.Frames(1);
			Assert.StartsWith("Time left: 0:01.0", Game.Find<Label>("Gameplay/TimesLabel").Text);
			Game.Cycles(5);
			Assert.Equal("You ran out of time.", Game.Find<Label>("DeathMenu/ReasonLabel").Text);
			Assert.StartsWith("Time left: 0:00.0", Game.Find<Label>("Gameplay/TimesLabel").Text);
		}
	}

	[Fact]
	public void DeathMenuQuickloadsAndQuits()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#.o.#", "#. .#", "#.P.#", "#####" });
			Game.Cycles(1);
			// The quicksave is taken after one cycle, before the boulder lands, so quickloading
			// brings the player back alive.
			Game.Key(KeyList.Home);
			Game.Cycles(2);
			Assert.False(Game.Find<Button>("DeathMenu/QuickloadButton").Disabled);
			Game.Click("DeathMenu/QuickloadButton");
			Assert.True(Game.App.Current.Player.Alive);
			Assert.False(Game.Shown("Gameplay/DeathMenu"));
			Game.Cycles(3);
			// From the death menu a single Q returns to the editor, whereas during play Q first
			// asks for confirmation.
			Game.Key(KeyList.Q);
			Assert.True(Game.Shown("Editor"));
		}
	}

	[Fact]
	public void PauseMenuAndItsKeys()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#P..#", "#####" });
			Game.Cycles(1);
			Game.Key(KeyList.Escape);
			Assert.True(Game.Shown("Gameplay/PauseMenu"));
			Assert.False(Game.App.Gameplay.Playing);
			// Both are disabled because nothing has been quicksaved and the level was not
			// generated.
			Assert.True(Game.Find<Button>("PauseMenu/QuickloadButton").Disabled);
			Assert.True(Game.Find<Button>("PauseMenu/GenerateNewLevelButton").Disabled);
			int Cycle = Game.App.Current.CyclesElapsed;
			// Cycles run while paused leave CyclesElapsed unchanged.
			Game.Cycles(2);
			Assert.Equal(Cycle, Game.App.Current.CyclesElapsed);
			Game.Click("PauseMenu/QuicksaveButton");
			Assert.Equal("Quickload (from 0:00.2) [R]", Game.Find<Button>("PauseMenu/QuickloadButton").Text);
			// Music starts on, so M turns it off and the button then offers to enable it.
			Game.Key(KeyList.M);
			Assert.Equal("Enable Music [M]", Game.Find<Button>("PauseMenu/MusicButton").Text);
			Game.Click("PauseMenu/ContinueButton");
			Assert.True(Game.App.Gameplay.Playing);
			// Quit asks first; cancel resumes, OK leaves.
			Game.Key(KeyList.Q);
			Assert.True(Game.Shown("Gameplay/Confirm"));
			Assert.False(Game.App.Gameplay.Playing);
			// Escape closes the quit confirmation and resumes play.
			Game.Key(KeyList.Escape);
			Assert.False(Game.Shown("Gameplay/Confirm"));
			Assert.True(Game.App.Gameplay.Playing);
			Game.Key(KeyList.Escape);
			Game.Click("PauseMenu/QuitButton");
			Game.Click("Gameplay/Confirm/OKButton");
			Assert.True(Game.Shown("Editor"));
		}
	}

	[Fact]
	public void GeneratedLevelsCanBeReplacedFromThePauseMenu()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("PlayGeneratedLevelButton");
			Game.Click("InfoMenu/PlayButton");
			Game.Frames(1);
			Assert.Contains("G: Generate New Level", Game.Find<Label>("Gameplay/ControlsLabel").Text);
			Game.Key(KeyList.Escape);
			// Generating replaces the level, shows the info menu again and resets the cycle count
			// to 0.
			Game.Click("PauseMenu/GenerateNewLevelButton");
			Assert.True(Game.Shown("Gameplay/InfoMenu"));
			Assert.False(Game.Shown("Gameplay/PauseMenu"));
			Assert.Equal(0, Game.App.Current.CyclesElapsed);
		}
	}

	[Fact]
	public void HUDShowsKeysAndDynamite()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "######", "#PKD.#", "######" });
			Game.Frames(1);
			var Images = Game.App.EntityImage;
			Assert.Same(Images.KeySmallNone, Game.Find<TextureRect>("KeyContainer/Key0").Texture);
			Assert.False(Game.Shown("Gameplay/DynamiteLabel"));
			// Walking right over the key and the dynamite fills key slot 0 and shows a dynamite
			// count of 1.
			Game.Hold("right", 3);
			Assert.Same(Images.KeySmall[0], Game.Find<TextureRect>("KeyContainer/Key0").Texture);
			Assert.Equal("1", Game.Find<Label>("Gameplay/DynamiteLabel").Text);
			Assert.Same(Images.DynamiteSmall, Game.Find<TextureRect>("Gameplay/Dynamite").Texture);
			Assert.Equal("Untitled", Game.Find<Label>("Gameplay/TitleLabel").Text);
		}
	}

	[Fact]
	public void WarpRunsSixTicksAFrame()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "########", "#P.....#", "########" });
			Godot.Input.ActionPress("warp");
			Godot.Input.ActionPress("right");
			// With warp held, 12 frames advance exactly 6 cycles.
			Game.Frames(12);
			Godot.Input.ActionRelease("right");
			Godot.Input.ActionRelease("warp");
			Assert.Equal(6, Game.App.Current.CyclesElapsed);
			Assert.True(Game.App.Current.Player.X >= 5);
		}
	}
}
