using Godot;
using System;

/// <summary>
/// Dialog to change the level size; OK is enabled only while both fields hold whole numbers from 1
/// to 400.
/// </summary>
public class ResizeLevel : Control
{
	//Public node references
	public Level Level;
	public LineEdit WidthLineEdit;
	public LineEdit HeightLineEdit;
	public Button OKButton;
	
	//Public variables
	public bool WidthValid;
	public bool HeightValid;

	//Called when the node enters the scene tree for the first time
	public override void _Ready()
	{
		//Get node references
		Level = this.GetNode<Level>("/root/App/Level");
		WidthLineEdit = FindNode("WidthLineEdit", true, true) as LineEdit;
		HeightLineEdit = FindNode("HeightLineEdit", true, true) as LineEdit;
		OKButton = FindNode("OKButton", true, true) as Button;
	}

	//Called when this window is shown
	public void Show()
	{
		//Update text fields
		WidthLineEdit.Text = Level.Width.ToString();
		HeightLineEdit.Text = Level.Height.ToString();
		
		//Set initial status
		WidthValid = true;
		HeightValid = true;
		OKButton.Disabled = false;
		
		//Show window
		base.Show();
		
		//Focus on the text field
		WidthLineEdit.GrabFocus();
	}

	//Called when the OK button is pressed
	public void OKButtonPressed()
	{
		//If nothing changed, hide the window
		if (WidthLineEdit.Text.Trim().ToInt() == Level.Width && HeightLineEdit.Text.Trim().ToInt() == Level.Height)
		{
			Hide();
			return;
		}
		
		//Resize the level
		Level.SetSize(WidthLineEdit.Text.Trim().ToInt(), HeightLineEdit.Text.Trim().ToInt());
		
		//Hide the window
		Hide();
	}

	//Called when the Cancel button is pressed
	public void CancelButtonPressed()
	{
		//Hide the window
		Hide();
	}

	//Called when the contents of the width line edit change
	public void WidthLineEditTextChanged(string NewText)
	{
		//Check if the contents are valid
		var Text = WidthLineEdit.Text.Trim();
		RegEx RegularExpression = new RegEx();
		// The regex accepts only digits, so signs, decimals and empty text are rejected before the
		// range check.
		RegularExpression.Compile(@"^\d+$");
		RegExMatch RegularExpressionMatch = RegularExpression.Search(Text);
		// The flags for both fields are combined so that fixing one field cannot enable OK while
		// the other is still invalid.
		WidthValid = (RegularExpressionMatch != null && Text.ToInt() >= 1 && Text.ToInt() <= Level.MAX_WIDTH);
		
		//Enable or disable the OK button
		OKButton.Disabled = !WidthValid || !HeightValid;
	}

	//Called when the contents of the height line edit change
	public void HeightLineEditTextChanged(string NewText)
	{
		//Check if the contents are valid
		var Text = HeightLineEdit.Text.Trim();
		RegEx RegularExpression = new RegEx();
		RegularExpression.Compile(@"^\d+$");
		RegExMatch RegularExpressionMatch = RegularExpression.Search(Text);
		HeightValid = (RegularExpressionMatch != null && Text.ToInt() >= 1 && Text.ToInt() <= Level.MAX_HEIGHT);
		
		//Enable or disable the OK button
		OKButton.Disabled = !WidthValid || !HeightValid;
	}
}
