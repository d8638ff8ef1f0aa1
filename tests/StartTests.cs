/*
 * Starts the game through GameHarness with no level played and checks the main menu, credits,
 * music, an outside link and generated levels. Buttons are found by path and pressed with Click,
 * and visibility is read with Shown.
 */
using System;
using System.IO;
using Godot;
using Xunit;

/// <summary>
/// The jobs that need only the start: the main menu, credits, music, the audio link and a
/// generated level.
/// </summary>
public class StartTests
{
	[Fact]
	public void StartsToTheMainMenuWithGraphicsGenerated()
	{
		using (var Game = new GameHarness())
		{
			Assert.True(Game.Shown("MainMenu/TopMenu"));
			Assert.False(Game.Shown("Gameplay"));
			Assert.False(Game.Shown("Editor"));
			// The tile set holds every editor tile, the letters included.
			Assert.NotNull(Game.App.EntityImage.GetTile(Entity.FIRST_CHAR));
			Assert.True(Game.Shown("MainMenu/NotLoggedInHBoxContainer"));
		}
	}

	[Fact]
	public void CreditsOpenAndClose()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("CreditsButton");
			Assert.True(Game.Shown("MainMenu/Credits"));
			Assert.False(Game.Shown("MainMenu/TopMenu"));
			Game.Click("Credits/OKButton");
			Assert.False(Game.Shown("MainMenu/Credits"));
			Assert.True(Game.Shown("MainMenu/TopMenu"));
		}
	}

	[Fact]
	public void MusicToggleUpdatesBothMusicButtons()
	{
		using (var Game = new GameHarness())
		{
			// Music plays from the start, and each click flips it. Both the main-menu and
			// pause-menu buttons change their text, the pause one with its [M] key hint.
			Assert.True(Game.App.Music.Playing);
			Game.Click("MainMenu/MusicButton");
			Assert.False(Game.App.Music.Playing);
			Assert.Equal("Enable Music", Game.Find<Button>("MainMenu/MusicButton").Text);
			Assert.Equal("Enable Music [M]", Game.Find<Button>("PauseMenu/MusicButton").Text);
			Game.Click("MainMenu/MusicButton");
			Assert.Equal("Disable Music", Game.Find<Button>("MainMenu/MusicButton").Text);
		}
	}

	[Fact]
	public void AudioLinkOpensTheAddress()
	{
		using (var Game = new GameHarness())
		{
			var Output = new StringWriter();
			var Old = Console.Out;
			// Console.Out is swapped for a StringWriter so the test can read what the click
			// writes. The finally block restores the old writer even if Click throws.
			Console.SetOut(Output);
			try { Game.Click("C64AudioButton"); }
			finally { Console.SetOut(Old); }
			Assert.Contains("https://c64audio.com/", Output.ToString());
		}
	}

	[Fact]
	public void GeneratedLevelShowsTheInfoMenuThenPlays()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("PlayGeneratedLevelButton");
			Assert.True(Game.Shown("Gameplay/InfoMenu"));
			Assert.Equal("Randomly Generated Level", Game.Find<Label>("InfoMenu/TitleLabel").Text);
			Assert.Equal(64, Game.App.Level.Width);
			Game.Click("InfoMenu/PlayButton");
			Assert.False(Game.Shown("Gameplay/InfoMenu"));
			Assert.True(Game.App.Gameplay.Playing);
			// The test expects 24 frames of play to make exactly two game cycles.
			Game.Frames(24);
			Assert.Equal(2, Game.App.Current.CyclesElapsed);
		}
	}

	[Fact]
	public void InfoMenuGeneratesANewLevelOrQuitsToTheMainMenu()
	{
		using (var Game = new GameHarness())
		{
			Game.Click("PlayGeneratedLevelButton");
			// A fresh generation must change at least one tile for the two strings to differ.
			string Before = Tiles(Game.App.Level);
			Game.Click("InfoMenu/GenerateNewLevelButton");
			Assert.True(Game.Shown("Gameplay/InfoMenu"));
			Assert.NotEqual(Before, Tiles(Game.App.Level));
			Game.Click("InfoMenu/QuitButton");
			Assert.True(Game.Shown("MainMenu/TopMenu"));
			Assert.False(Game.Shown("Gameplay"));
		}
	}

	static string Tiles(Level Level)
	{
		// Appends every tile row by row, with a comma after each, so the string differs whenever
		// any tile does.
		var Text = new System.Text.StringBuilder();
		for (int Y = 0; Y < Level.Height; Y++)
			for (int X = 0; X < Level.Width; X++) Text.Append(Level.GetTile(X, Y)).Append(',');
		return Text.ToString();
	}
}
