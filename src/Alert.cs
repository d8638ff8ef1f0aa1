/*
 * Shows a message in its Label and emits OK when the button handler runs.
 */
using Godot;

public class Alert : Control
{
    [Signal] private delegate void OK();

    public Label Label;

    public override void _Ready()
    {
        Label = FindNode("Label") as Label;
    }

    public void Show(string Text)
    {
        // Label is set in _Ready, so _Ready must run first.
        Label.Text = Text;
        base.Show();
    }

    public void OKButtonPressed()
    {
        EmitSignal("OK");
    }
}
