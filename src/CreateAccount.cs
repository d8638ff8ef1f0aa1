/*
 * Trims the three fields, rejects an empty field or a badly formed email in the form's own alert,
 * and otherwise shows the wait overlay and asks API to create the account. One of two API signals
 * ends the wait. Success stores and saves the session and user name and refreshes the logged-in
 * menus, while failure shows the error. OK on the alert puts focus back on the email field.
 */
using Godot;

/// <summary>
/// The sign-up form: checked and finished as LogIn does it.
/// </summary>
public class CreateAccount : Control
{
	public API API;
	public App App;
	public AppData AppData;

	public LineEdit EmailLineEdit;
	public LineEdit UsernameLineEdit;
	public LineEdit PasswordLineEdit;
	public CheckBox ShowPasswordCheckBox;

	public Alert Alert;

	public override void _Ready()
	{
		API = GetNode<API>("/root/App/API");
		App = GetNode<App>("/root/App");
		AppData = GetNode<AppData>("/root/App/AppData");

		EmailLineEdit = FindNode("EmailLineEdit") as LineEdit;
		UsernameLineEdit = FindNode("UsernameLineEdit") as LineEdit;
		PasswordLineEdit = FindNode("PasswordLineEdit") as LineEdit;
		ShowPasswordCheckBox = FindNode("ShowPasswordCheckBox") as CheckBox;

		Alert = FindNode("Alert") as Alert;
		// FindNode searches only below this form, so this is the alert built inside it, not App's.
		Alert.Connect("OK", this, "AlertOK");

		API.Connect("AccountCreateSucceeded", this, "AccountCreateSucceeded");
		API.Connect("AccountCreateFailed", this, "AccountCreateFailed");
	}

	public void Reset()
	{
		EmailLineEdit.Clear();
		UsernameLineEdit.Clear();
		PasswordLineEdit.Clear();
		ShowPasswordCheckBox.Pressed = false;
	}

	public void ShowPasswordCheckBoxToggled(bool ButtonPressed)
	{
		// Checked means readable, so Secret is the inverse of the box.
		PasswordLineEdit.Secret = !ButtonPressed;
	}

	public void CreateAccountButtonPressed()
	{
		EmailLineEdit.Text = EmailLineEdit.Text.Trim();
		UsernameLineEdit.Text = UsernameLineEdit.Text.Trim();
		PasswordLineEdit.Text = PasswordLineEdit.Text.Trim();
		// Trimmed values are written back, so the fields show exactly what is sent. A field of
		// only spaces counts as empty.
		if (EmailLineEdit.Text == "" || UsernameLineEdit.Text == "" || PasswordLineEdit.Text == "")
		{
			Alert.Show("Please make sure to fill out all fields.");
			return;
		}
		if (!App.IsEmailValid(EmailLineEdit.Text))
		{
			Alert.Show("That email address doesn't seem to be valid.");
			return;
		}

		// Whichever result signal arrives hides the wait overlay again.
		App.ShowWait();
		API.AccountCreate(EmailLineEdit.Text, PasswordLineEdit.Text, UsernameLineEdit.Text);
	}

	public void AccountCreateSucceeded(string SessionID, string Username)
	{
		AppData.SessionID = SessionID;
		AppData.Username = Username;
		AppData.SaveData();
		App.LoggedInStateChanged();

		App.HideWait();
		Hide();
	}

	public void AccountCreateFailed(string Error)
	{
		App.HideWait();
		Alert.Show("Account creation failed: " + Error);
	}

	public void CancelButtonPressed()
	{
		Hide();
	}

	public void AlertOK()
	{
		Alert.Hide();
		EmailLineEdit.GrabFocus();
	}
}
