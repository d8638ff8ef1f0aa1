using Godot;

/// <summary>
/// Question box that shows a text and emits OK or Cancel for its two buttons.
/// </summary>
public class Confirm : Control
{
	[Signal] private delegate void OK();
	[Signal] private delegate void Cancel();

	public Label Label;

	public override void _Ready()
	{
		Label = FindNode("Label") as Label;
	}

	public void Show(string Text)
	{
		Label.Text = Text;
		base.Show();
	}

	public void OKButtonPressed()
	{
		EmitSignal("OK");
	}

	public void CancelButtonPressed()
	{
		EmitSignal("Cancel");
	}
}
