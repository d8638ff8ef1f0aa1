using Godot;

/// <summary>
/// Shown when the player dies: the reason, and restart, quickload (when a quicksave exists) and
/// quit, also on the keys R (quickload, or restart without a quicksave), Shift-R (restart) and Q.
/// </summary>
public class DeathMenu : CenterContainer
{
	[Signal] private delegate void Restart();
	[Signal] private delegate void Quickload();
	[Signal] private delegate void Quit();

	public Playfield Quicksave;
	public Label ReasonLabel;
	public Button QuickloadButton;

	public override void _Ready()
	{
		Quicksave = GetNode<Playfield>("/root/App/Quicksave");
		ReasonLabel = FindNode("ReasonLabel") as Label;
		QuickloadButton = FindNode("QuickloadButton") as Button;
		// Gameplay switches key input on while the menu shows.
		SetProcessUnhandledKeyInput(false);
	}

	public void UpdateDeathMenu(string Reason)
	{
		ReasonLabel.Text = Reason;
		QuickloadButton.Disabled = Quicksave.CyclesElapsed == 0;
	}

	public override void _UnhandledKeyInput(InputEventKey Event)
	{
		if (!Visible || !Event.Pressed || Event.Echo) { return; }
		switch (Event.Scancode)
		{
			case (uint)KeyList.R:
				GetTree().SetInputAsHandled();
				if (Quicksave.CyclesElapsed > 0 && !Event.Shift) { QuickloadButtonPressed(); }
				else { RestartButtonPressed(); }
				break;
			case (uint)KeyList.Q:
				GetTree().SetInputAsHandled();
				QuitButtonPressed();
				break;
		}
	}

	public void RestartButtonPressed()
	{
		EmitSignal("Restart");
	}

	public void QuickloadButtonPressed()
	{
		EmitSignal("Quickload");
	}

	public void QuitButtonPressed()
	{
		EmitSignal("Quit");
	}
}
