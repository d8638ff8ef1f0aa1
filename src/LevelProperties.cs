/*
 * Edits a level's title, time limits, gems needed and gravity, and shows counts of gem-bearing
 * tiles in the level. Show copies the shared Level's values into the form. Each text change
 * rechecks one of the four numeric fields and enables or disables OK. OKButtonPressed writes the
 * values back only when something differs, and then marks the level modified. UpdateGemStats scans
 * every tile on each Show and fills six statistics cells, running Init once first so each cell is
 * bound to its entity.
 */
using Godot;

// LevelProperties : Control
// - Level
// - TitleLineEdit
// - TimeLimitLineEdit
// - MagicWallTimeLimitLineEdit
// - BeaconTimeLimitLineEdit
// - GemsNeededLineEdit
// - GravityOptionButton
// - OKButton
// - EmeraldGemStatisticsCell
// - SapphireGemStatisticsCell
// - NutGemStatisticsCell
// - EmeraldInWallGemStatisticsCell
// - SapphireInWallGemStatisticsCell
// - ButterflyGemStatisticsCell
// - TotalLabel

public class LevelProperties : Godot.Control
{
    /// <summary>
    /// Shared level node: Show and UpdateGemStats read it and OKButtonPressed writes it.
    /// </summary>
    public Level Level;


    public LineEdit TitleLineEdit;

    public LineEdit TimeLimitLineEdit;

    public LineEdit MagicWallTimeLimitLineEdit;

    public LineEdit BeaconTimeLimitLineEdit;

    public LineEdit GemsNeededLineEdit;

    public OptionButton GravityOptionButton;

    public Button OKButton;

    public GemStatisticsCell EmeraldGemStatisticsCell;

    public GemStatisticsCell SapphireGemStatisticsCell;

    public GemStatisticsCell NutGemStatisticsCell;

    public GemStatisticsCell EmeraldInWallGemStatisticsCell;

    public GemStatisticsCell SapphireInWallGemStatisticsCell;

    public GemStatisticsCell ButterflyGemStatisticsCell;

    public Label TotalLabel;

    /// <summary>
    /// Set by Init so UpdateGemStats binds the statistics cells to their entities only once.
    /// </summary>
    public bool InitDone;

    /// <summary>
    /// One flag per numeric field; OK is enabled only while all four are true, and Show resets all
    /// of them to true.
    /// </summary>
    public bool TimeLimitValid;

    public bool MagicWallTimeLimitValid;

    public bool BeaconTimeLimitValid;

    public bool GemsNeededValid;


public override void _Ready()
{
Level = GetNode<Level>("/root/App/Level");
TitleLineEdit = FindNode("TitleLineEdit") as LineEdit;
TimeLimitLineEdit = FindNode("TimeLimitLineEdit") as LineEdit;
MagicWallTimeLimitLineEdit = FindNode("MagicWallTimeLimitLineEdit") as LineEdit;
BeaconTimeLimitLineEdit = FindNode("BeaconTimeLimitLineEdit") as LineEdit;
GemsNeededLineEdit = FindNode("GemsNeededLineEdit") as LineEdit;
GravityOptionButton = FindNode("GravityOptionButton") as OptionButton;
OKButton = FindNode("OKButton") as Button;
EmeraldGemStatisticsCell = FindNode("EmeraldGemStatisticsCell") as GemStatisticsCell;
SapphireGemStatisticsCell = FindNode("SapphireGemStatisticsCell") as GemStatisticsCell;
NutGemStatisticsCell = FindNode("NutGemStatisticsCell") as GemStatisticsCell;
EmeraldInWallGemStatisticsCell = FindNode("EmeraldInWallGemStatisticsCell") as GemStatisticsCell;
SapphireInWallGemStatisticsCell = FindNode("SapphireInWallGemStatisticsCell") as GemStatisticsCell;
ButterflyGemStatisticsCell = FindNode("ButterflyGemStatisticsCell") as GemStatisticsCell;
TotalLabel = FindNode("TotalLabel") as Label;
// Items are added with the gravity ids, so ids, not indexes, must match the values stored in
// Level.Gravity.
GravityOptionButton.AddItem("Up", Playfield.GRAVITY_UP);
GravityOptionButton.AddItem("Down", Playfield.GRAVITY_DOWN);
GravityOptionButton.AddItem("Left", Playfield.GRAVITY_LEFT);
GravityOptionButton.AddItem("Right", Playfield.GRAVITY_RIGHT);
}


/// <summary>
/// Called lazily from the first UpdateGemStats rather than from _Ready.
/// </summary>
public void Init()
{
EmeraldGemStatisticsCell.SetEntity(Entity.EMERALD);
SapphireGemStatisticsCell.SetEntity(Entity.SAPPHIRE);
NutGemStatisticsCell.SetEntity(Entity.NUT);
EmeraldInWallGemStatisticsCell.SetEntity(Entity.EMERALD_IN_WALL);
SapphireInWallGemStatisticsCell.SetEntity(Entity.SAPPHIRE_IN_WALL);
ButterflyGemStatisticsCell.SetEntity(Entity.BUTTERFLY_UP);
InitDone = true;
}


public new void Show()
{
TitleLineEdit.Text = Level.Title;
// A limit of zero or less is shown as an empty field, and OKButtonPressed turns an empty field
// back into 0, so a stored 0 round-trips without marking the level modified.
TimeLimitLineEdit.Text = (Level.TimeLimit > 0) ? Level.TimeLimit.ToString() : "";
MagicWallTimeLimitLineEdit.Text = (Level.MagicWallTimeLimit > 0) ? Level.MagicWallTimeLimit.ToString() : "";
BeaconTimeLimitLineEdit.Text = (Level.BeaconTimeLimit > 0) ? Level.BeaconTimeLimit.ToString() : "";
GemsNeededLineEdit.Text = (Level.GemsNeeded > 0) ? Level.GemsNeeded.ToString() : "";
// GetItemIndex converts the stored gravity id into the row index that Selected expects.
GravityOptionButton.Selected = GravityOptionButton.GetItemIndex(Level.Gravity);
// The fields have just been refilled from stored numbers, so any invalid state left from an
// earlier edit is cleared and OK is re-enabled.
TimeLimitValid = true;
MagicWallTimeLimitValid = true;
BeaconTimeLimitValid = true;
GemsNeededValid = true;
OKButton.Disabled = false;
// Recounts on every open, since the level's tiles may have changed since the last Show.
UpdateGemStats();
base.Show();
TitleLineEdit.GrabFocus();
}


public void UpdateGemStats()
{
if (!InitDone)
{
  Init();
}
// Counts restart at zero on every call, and the whole Width by Height grid is scanned each time.
int numEmeralds = 0;
int numSapphires = 0;
int numNuts = 0;
int numEmeraldsInWalls = 0;
int numSapphiresInWalls = 0;
int numButterflies = 0;
for (int y = 0; y < Level.Height; y++)
{
  for (int x = 0; x < Level.Width; x++)
  {
    int Tile = Level.GetTile(x, y);

    switch (Tile)
    {
      case Entity.EMERALD:
      {
        numEmeralds += 1;
        break;
      }

      case Entity.SAPPHIRE:
      {
        numSapphires += 1;
        break;
      }

      case Entity.NUT:
      {
        numNuts += 1;
        break;
      }

      case Entity.EMERALD_IN_WALL:
      {
        numEmeraldsInWalls += 1;
        break;
      }

      case Entity.SAPPHIRE_IN_WALL:
      {
        numSapphiresInWalls += 1;
        break;
      }

      // Four tile values all count as butterflies; only BUTTERFLY_UP is given to the statistics
      // cell in Init.
      case Entity.BUTTERFLY_UP:
      case Entity.BUTTERFLY_DOWN:
      case Entity.BUTTERFLY_LEFT:
      case Entity.BUTTERFLY_RIGHT:
      {
        numButterflies += 1;
        break;
      }
    }
  }
}

EmeraldGemStatisticsCell.SetCount(numEmeralds);
SapphireGemStatisticsCell.SetCount(numSapphires);
NutGemStatisticsCell.SetCount(numNuts);
EmeraldInWallGemStatisticsCell.SetCount(numEmeraldsInWalls);
SapphireInWallGemStatisticsCell.SetCount(numSapphiresInWalls);
ButterflyGemStatisticsCell.SetCount(numButterflies);
// The total adds the cells' Sum properties, not the local counts above, so it follows whatever
// value each cell reports after SetCount.
TotalLabel.Text = "Total: " + (EmeraldGemStatisticsCell.Sum + SapphireGemStatisticsCell.Sum + NutGemStatisticsCell.Sum + EmeraldInWallGemStatisticsCell.Sum + SapphireInWallGemStatisticsCell.Sum + ButterflyGemStatisticsCell.Sum).ToString();
}


/// <summary>
/// NewText is ignored and the field's own text is re-read and trimmed. The pattern accepts digits
/// only, and also the empty string: "  30 " and "" are valid, while "12a" and "-5" are not. The
/// button state is recomputed from all four flags, so fixing one field cannot enable OK while
/// another field is still invalid.
/// </summary>
public void TimeLimitLineEditTextChanged(string NewText)
{
string text = TimeLimitLineEdit.Text.Trim();
RegEx regEx = new RegEx();
regEx.Compile(@"^\d*$");
RegExMatch match = regEx.Search(text);
TimeLimitValid = (match != null);
OKButton.Disabled = !(TimeLimitValid && MagicWallTimeLimitValid && BeaconTimeLimitValid && GemsNeededValid);
}


/// <summary>
/// Same check as TimeLimitLineEditTextChanged, applied to the magic wall limit.
/// </summary>
public void MagicWallTimeLimitLineEditTextChanged(string NewText)
{
string text = MagicWallTimeLimitLineEdit.Text.Trim();
RegEx regEx = new RegEx();
regEx.Compile(@"^\d*$");
RegExMatch match = regEx.Search(text);
MagicWallTimeLimitValid = (match != null);
OKButton.Disabled = !(TimeLimitValid && MagicWallTimeLimitValid && BeaconTimeLimitValid && GemsNeededValid);
}


/// <summary>
/// Same check as TimeLimitLineEditTextChanged, applied to the beacon limit.
/// </summary>
public void BeaconTimeLimitLineEditTextChanged(string NewText)
{
string text = BeaconTimeLimitLineEdit.Text.Trim();
RegEx regEx = new RegEx();
regEx.Compile(@"^\d*$");
RegExMatch match = regEx.Search(text);
BeaconTimeLimitValid = (match != null);
OKButton.Disabled = !(TimeLimitValid && MagicWallTimeLimitValid && BeaconTimeLimitValid && GemsNeededValid);
}


/// <summary>
/// Same check as TimeLimitLineEditTextChanged, applied to the gems needed.
/// </summary>
public void GemsNeededLineEditTextChanged(string NewText)
{
string text = GemsNeededLineEdit.Text.Trim();
RegEx regEx = new RegEx();
regEx.Compile(@"^\d*$");
RegExMatch match = regEx.Search(text);
GemsNeededValid = (match != null);
OKButton.Disabled = !(TimeLimitValid && MagicWallTimeLimitValid && BeaconTimeLimitValid && GemsNeededValid);
}


public void OKButtonPressed()
{
string newTitle = TitleLineEdit.Text.Trim();
// Validation has already limited each field to digits or nothing, so an empty field becomes 0 and
// any other field is parsed; for example, "045" gives 45.
int newTimeLimit = (TimeLimitLineEdit.Text.Trim() == "") ? 0 : TimeLimitLineEdit.Text.Trim().ToInt();
int newMagicWallTimeLimit = (MagicWallTimeLimitLineEdit.Text.Trim() == "") ? 0 : MagicWallTimeLimitLineEdit.Text.Trim().ToInt();
int newBeaconTimeLimit = (BeaconTimeLimitLineEdit.Text.Trim() == "") ? 0 : BeaconTimeLimitLineEdit.Text.Trim().ToInt();
int newGemsNeeded = (GemsNeededLineEdit.Text.Trim() == "") ? 0 : GemsNeededLineEdit.Text.Trim().ToInt();
// Reads the item id, not the index, to match the ids given to the items in _Ready.
int newGravity = GravityOptionButton.GetSelectedId();
// When nothing differs, the form just closes and Level.Modified is left untouched.
if ((newTitle == Level.Title) && (newTimeLimit == Level.TimeLimit) && (newMagicWallTimeLimit == Level.MagicWallTimeLimit) && (newBeaconTimeLimit == Level.BeaconTimeLimit) && (newGemsNeeded == Level.GemsNeeded) && (newGravity == Level.Gravity))
{
  Hide();
  return;
}
Level.Title = newTitle;
Level.TimeLimit = newTimeLimit;
Level.MagicWallTimeLimit = newMagicWallTimeLimit;
Level.BeaconTimeLimit = newBeaconTimeLimit;
Level.GemsNeeded = newGemsNeeded;
Level.Gravity = newGravity;
// This is the only path that flags the level as changed.
Level.Modified = true;
Hide();
}


/// <summary>
/// Closes without touching Level; the next Show refills every field, which discards these edits.
/// </summary>
public void CancelButtonPressed()
{
Hide();
}
}
