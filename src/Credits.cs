using Godot;

/// <summary>
/// Credits panel of the main menu; emits OK when it is closed.
/// </summary>
public class Credits : Control
{
	[Signal] private delegate void OK();

	public void OKButtonPressed()
	{
		EmitSignal("OK");
	}
}
