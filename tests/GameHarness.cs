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
		Tree = new SceneTree();
		App = new App();
		Tree.CurrentScene = App;
		Tree.Root.AddChild(App);
		for (int Frame = 0; Frame < 400 && !App.GraphicsReady; Frame++) { Tree.Iteration(); }
		Assert.True(App.GraphicsReady, "graphics were not generated");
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
}
