/*
 * Runs the log-in form and a password-reset flow, swapping between two panels. Each button trims
 * and checks its input, shows the app's wait overlay and starts an API request. The result arrives
 * later through the API signals connected in _Ready. Each result handler hides the overlay and
 * then either reports the error in the alert or moves on. A successful log-in or password change
 * stores the session id and username, saves them and tells the app that the logged-in state
 * changed.
 */
using Godot;

// LogIn : Control
// - API
// - App
// - AppData
// - LogInContainer
// - EmailLineEdit
// - PasswordLineEdit
// - ShowPasswordCheckBox
// - ChangePasswordContainer
// - OneTimeCodeLineEdit
// - NewPasswordLineEdit
// - ShowNewPasswordCheckBox
// - Alert
public class LogIn : Godot.Control
{
  public API API;
  public App App;
  public AppData AppData;

  public PanelContainer LogInContainer;
  public LineEdit EmailLineEdit;
  public LineEdit PasswordLineEdit;
  public CheckBox ShowPasswordCheckBox;
  public PanelContainer ChangePasswordContainer;
  public LineEdit OneTimeCodeLineEdit;
  public LineEdit NewPasswordLineEdit;
  public CheckBox ShowNewPasswordCheckBox;

  public Alert Alert;

  public override void _Ready()
  {
    API = GetNode<API>("/root/App/API");
    App = GetNode<App>("/root/App");
    AppData = GetNode<AppData>("/root/App/AppData");

    LogInContainer = FindNode("LogInContainer", true, true) as PanelContainer;
    EmailLineEdit = FindNode("EmailLineEdit", true, true) as LineEdit;
    PasswordLineEdit = FindNode("PasswordLineEdit", true, true) as LineEdit;
    ShowPasswordCheckBox = FindNode("ShowPasswordCheckBox", true, true) as CheckBox;
    ChangePasswordContainer = FindNode("ChangePasswordContainer", true, true) as PanelContainer;
    OneTimeCodeLineEdit = FindNode("OneTimeCodeLineEdit", true, true) as LineEdit;
    NewPasswordLineEdit = FindNode("NewPasswordLineEdit", true, true) as LineEdit;
    ShowNewPasswordCheckBox = FindNode("ShowNewPasswordCheckBox", true, true) as CheckBox;

    Alert = FindNode("Alert", true, true) as Alert;
    // Closing the alert returns focus to whichever panel is showing.
    Alert.Connect("OK", this, "AlertOK");

    API.Connect("LogInSucceeded", this, "LogInSucceeded");
    API.Connect("LogInFailed", this, "LogInFailed");
    API.Connect("SendOneTimeCodeSucceeded", this, "SendOneTimeCodeSucceeded");
    API.Connect("SendOneTimeCodeFailed", this, "SendOneTimeCodeFailed");
    API.Connect("PasswordChangeSucceeded", this, "PasswordChangeSucceeded");
    API.Connect("PasswordChangeFailed", this, "PasswordChangeFailed");
  }

  /// <summary>
  /// Returns the form to its log-in panel with every field empty and both show-password boxes
  /// unchecked.
  /// </summary>
  public void Reset()
  {
    LogInContainer.Show();
    EmailLineEdit.Clear();
    PasswordLineEdit.Clear();
    ShowPasswordCheckBox.Pressed = false;
    ChangePasswordContainer.Hide();
    OneTimeCodeLineEdit.Clear();
    NewPasswordLineEdit.Clear();
    ShowNewPasswordCheckBox.Pressed = false;
  }

  public void ShowPasswordCheckBoxToggled(bool ButtonPressed)
  {
    // Checked shows the password as plain text; unchecked masks it.
    PasswordLineEdit.Secret = !ButtonPressed;
  }

  public void LogInButtonPressed()
  {
    // The trimmed text is written back into the fields, so the user sees exactly what is sent.
    EmailLineEdit.Text = EmailLineEdit.Text.Trim();
    PasswordLineEdit.Text = PasswordLineEdit.Text.Trim();
    if ((EmailLineEdit.Text == "") || (PasswordLineEdit.Text == ""))
    {
      Alert.Show("Please make sure to fill out both fields.");
      return;
    }
    if (!App.IsEmailValid(EmailLineEdit.Text))
    {
      Alert.Show("That email address doesn't seem to be valid.");
      return;
    }

    // The overlay stays up until LogInSucceeded or LogInFailed runs.
    App.ShowWait();
    API.LogIn(EmailLineEdit.Text, PasswordLineEdit.Text);
  }

  public void LogInSucceeded(string SessionID, string Username)
  {
    // Stored and saved before App.LoggedInStateChanged runs, so anything reading AppData then sees
    // the new user.
    AppData.SessionID = SessionID;
    AppData.Username = Username;
    AppData.SaveData();
    App.LoggedInStateChanged();

    App.HideWait();
    Hide();
  }

  public void LogInFailed(string Error)
  {
    App.HideWait();
    Alert.Show("Log in failed: " + Error);
  }

  public void CancelButtonPressed()
  {
    Hide();
  }

  public void ForgotPasswordButtonPressed()
  {
    // Requesting a one-time code needs only the email; the password field is not checked.
    EmailLineEdit.Text = EmailLineEdit.Text.Trim();
    if (EmailLineEdit.Text == "")
    {
      Alert.Show("Please fill out Email.");
      return;
    }
    if (!App.IsEmailValid(EmailLineEdit.Text))
    {
      Alert.Show("That email address doesn't seem to be valid.");
      return;
    }

    App.ShowWait();
    API.SendOneTimeCode(EmailLineEdit.Text);
  }

  public void SendOneTimeCodeSucceeded()
  {
    App.HideWait();

    LogInContainer.Hide();
    ChangePasswordContainer.Show();
    // EmailLineEdit keeps the address after the panel swap, and ChangePasswordButtonPressed sends
    // it along with the code.
    Alert.Show("A one-time code has been sent to " + EmailLineEdit.Text + ".\nPlease check your email, then enter the code on the next form.");
  }

  public void SendOneTimeCodeFailed(string Error)
  {
    App.HideWait();
    Alert.Show("Failed to send one-time code: " + Error);
  }

  public void ShowNewPasswordCheckBoxToggled(bool ButtonPressed)
  {
    NewPasswordLineEdit.Secret = !ButtonPressed;
  }

  public void ChangePasswordButtonPressed()
  {
    OneTimeCodeLineEdit.Text = OneTimeCodeLineEdit.Text.Trim();
    NewPasswordLineEdit.Text = NewPasswordLineEdit.Text.Trim();
    // The email is not checked again here, because ForgotPasswordButtonPressed checked it before
    // this panel could appear.
    if ((OneTimeCodeLineEdit.Text == "") || (NewPasswordLineEdit.Text == ""))
    {
      Alert.Show("Please make sure to fill out both fields.");
      return;
    }

    App.ShowWait();
    API.PasswordChange(EmailLineEdit.Text, OneTimeCodeLineEdit.Text, NewPasswordLineEdit.Text);
  }

  public void PasswordChangeSucceeded(string SessionID, string Username)
  {
    // A password change also logs the user in, so the same storing, notifying and closing steps
    // run.
    LogInSucceeded(SessionID, Username);
  }

  public void PasswordChangeFailed(string Error)
  {
    App.HideWait();
    Alert.Show("Failed to change password: " + Error);
  }

  /// <summary>
  /// Returns to the log-in panel without clearing the code or new-password fields.
  /// </summary>
  public void ChangePasswordCancelButtonPressed()
  {
    ChangePasswordContainer.Hide();
    LogInContainer.Show();
    EmailLineEdit.GrabFocus();
  }

  /// <summary>
  /// Focus goes to the first field of the visible panel so the user can correct the input at once.
  /// </summary>
  public void AlertOK()
  {
    Alert.Hide();
    if (LogInContainer.Visible)
    {
      EmailLineEdit.GrabFocus();
    }
    else if (ChangePasswordContainer.Visible)
    {
      OneTimeCodeLineEdit.GrabFocus();
    }
  }
}
