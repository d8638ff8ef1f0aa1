using System;
using System.IO;
using Godot;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Starts the program as the engine would: a scene tree with App as the current scene, run frame
/// by frame until the graphics are generated. user:// points at a temporary folder.
/// </summary>
public class GameHarness : IDisposable
{
	public readonly SceneTree Tree;
	public readonly App App;
	public readonly string UserDir;

	public GameHarness(string ExistingUserDir = null)
	{
		UserDir = ExistingUserDir ?? Path.Combine(Path.GetTempPath(), "game-tests-" + Guid.NewGuid().ToString("N"));
		Directory.CreateDirectory(UserDir);
		OS.UserDataDir = UserDir;
		// Requests go to this machine: to the stand-in server when a test started one, else to a
		// closed port.
		if (OS.GetEnvironment("API_URL") == "") { Environment.SetEnvironmentVariable("API_URL", "http://127.0.0.1:9/api/"); }
		Tree = new SceneTree();
		App = new App();
		Tree.CurrentScene = App;
		Tree.Root.AddChild(App);
		for (int Frame = 0; Frame < 400 && !App.MainMenu.Visible; Frame++) { Tree.Iteration(); }
		// The main menu opens once the graphics are generated.
		Assert.True(App.MainMenu.Visible, "graphics were not generated");
	}

	public void Frames(int Count)
	{
		for (int Frame = 0; Frame < Count; Frame++) { Tree.Iteration(); }
	}

	/// <summary>
	/// Runs frames until the condition holds (for replies from the server).
	/// </summary>
	public void Until(Func<bool> Condition, int Seconds = 10)
	{
		var Deadline = DateTime.Now.AddSeconds(Seconds);
		while (!Condition())
		{
			Assert.True(DateTime.Now < Deadline, "timed out");
			Tree.Iteration();
			System.Threading.Thread.Sleep(1);
		}
	}

	/// <summary>
	/// Each name is found inside the one before, from /root/App.
	/// </summary>
	public T Find<T>(string Path) where T : Node
	{
		Node Node = App;
		foreach (var Name in Path.Split('/')) { Node = Node?.FindNode(Name); }
		Assert.True(Node != null, "no node at " + Path);
		return (T)Node;
	}

	/// <summary>
	/// Clicks a button as a player would: only a visible, enabled one.
	/// </summary>
	public void Click(string Path)
	{
		var Button = Find<BaseButton>(Path);
		Assert.True(Button.IsVisibleInTree() && !Button.Disabled, Path + " cannot be clicked");
		if (Button.ToggleMode) { Button.Pressed = !Button.Pressed; }
		Button.EmitSignal("pressed");
	}

	public void Type(string Path, string Text)
	{
		var Edit = Find<LineEdit>(Path);
		Edit.Text = Text;
		Edit.EmitSignal("text_changed", Text);
	}

	public void Key(KeyList Key, bool Shift = false)
	{
		Tree.PushInput(new InputEventKey { Pressed = true, Scancode = (uint)Key, Shift = Shift });
		Tree.Iteration();
	}

	public bool Shown(string Path)
	{
		return Find<CanvasItem>(Path).IsVisibleInTree();
	}

	public void Dispose()
	{
		Dispose(true);
	}

	public void Dispose(bool DeleteUserDir)
	{
		foreach (var Action in new[] { "up", "down", "left", "right", "nudge", "dynamite", "warp" }) { Input.ActionRelease(Action); }
		if (DeleteUserDir) { try { Directory.Delete(UserDir, true); } catch (IOException) { } }
	}

	/// <summary>
	/// Draws a level from rows of characters (see Legend) and plays it in the editor's context,
	/// which starts at once.
	/// </summary>
	public void Play(string[] Rows, int GemsNeeded = 0, int TimeLimit = 0, int MagicWallTimeLimit = 0, int BeaconTimeLimit = 0)
	{
		var Level = App.Level;
		Level.Clear();
		Level.SetSize(Rows[0].Length, Rows.Length);
		for (int Y = 0; Y < Rows.Length; Y++)
			for (int X = 0; X < Rows[Y].Length; X++) Level.Draw(X, Y, Legend(Rows[Y][X]));
		Level.GemsNeeded = GemsNeeded;
		Level.TimeLimit = TimeLimit;
		Level.MagicWallTimeLimit = MagicWallTimeLimit;
		Level.BeaconTimeLimit = BeaconTimeLimit;
		Level.Context = Level.CONTEXT_EDITOR;
		App.GoToGameplay();
	}

	public static int Legend(char Tile)
	{
		switch (Tile)
		{
			case '.': return Entity.DIRT;
			case '#': return Entity.WALL_TITANIUM_0000;
			case 'W': return Entity.WALL_0000;
			case 'w': return Entity.WALL_0000 + Entity.CORNER_BIT_TOP_LEFT + Entity.CORNER_BIT_TOP_RIGHT;
			case 'P': return Entity.ENTRY;
			case 'E': return Entity.EXIT;
			case 'o': return Entity.BOULDER;
			case 'O': return Entity.BOULDER_IN_MUD;
			case '*': return Entity.EMERALD;
			case 'S': return Entity.SAPPHIRE;
			case 'B': return Entity.BOMB;
			case 'N': return Entity.NUT;
			case 'D': return Entity.DYNAMITE;
			case 'L': return Entity.DYNAMITE_LIT;
			case 'e': return Entity.EMERALD_IN_WALL;
			case 'F': return Entity.FIREFLY_LEFT;
			case 'Y': return Entity.BUTTERFLY_DOWN;
			case 'M': return Entity.MONKEY_INACTIVE;
			case 'G': return Entity.GHOST;
			case 'A': return Entity.ACID_UP;
			case 'a': return Entity.WALL_ACID_0000;
			case 'm': return Entity.WALL_MAGIC;
			case 'h': return Entity.WALL_GROWING_HORIZONTAL;
			case 'b': return Entity.AMOEBA;
			case 'u': return Entity.MUD;
			case 'K': return Entity.KEY_COLOR_0;
			case 'C': return Entity.DOOR_CLOSED_COLOR_0;
			case 'R': return Entity.DOOR_REMOTE_BUTTON_COLOR_0;
			case 'r': return Entity.DOOR_REMOTE_CLOSED_COLOR_0;
			case 'c': return Entity.BEACON;
			case 'U': return Entity.GRAVITY_UP;
			default: return Entity.SPACE;
		}
	}

	/// <summary>
	/// Runs whole cycles of 12 frames.
	/// </summary>
	public void Cycles(int Count)
	{
		Frames(Count * 12);
	}

	/// <summary>
	/// Holds an action for Count cycles, then lets it go.
	/// </summary>
	public void Hold(string Action, int Count = 1)
	{
		Input.ActionPress(Action);
		Cycles(Count);
		Input.ActionRelease(Action);
	}

	/// <summary>
	/// The front layer at a level cell (the playfield adds a one-cell ring).
	/// </summary>
	public int Front(int X, int Y)
	{
		return App.Current.Front[X + 1, Y + 1];
	}

	public int Back(int X, int Y)
	{
		return App.Current.Back[X + 1, Y + 1];
	}

	/// <summary>
	/// Whether the sound was started in the cycle that just ended.
	/// </summary>
	public bool Played(int Sound)
	{
		var Sounds = App.SoundEffects;
		bool Found = false;
		foreach (var Channel in Sounds.Channels)
		{
			if (Channel.Playing && Channel.Stream == Sounds.Sounds[Sound]) { Found = true; }
			Channel.Stop();
		}
		return Found;
	}
}
