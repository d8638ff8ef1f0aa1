/*
 * Keeps a few user settings across runs in a JSON file in the Godot user data directory. The file
 * is read once the node is ready, and SaveData writes every field back. LoadData and SaveData use
 * the same key names, so renaming a key in one means renaming it in the other.
 */
using Godot;
using System.IO;

/// <summary>
/// Settings kept between runs in user://AppData.json: the session, the editor settings and the
/// level list filter. Loaded when the node is ready.
/// </summary>
public class AppData : Node
{
	public const string FILE_NAME = "AppData.json";

	public string SessionID = "";
	public string Username = "";
	public bool EditorGrid = true;
	public int EditorScale = 1;
	public bool EditorMultiFill = false;
	public bool EditorAutoDefloat = true;
	public bool FilterFeatured = false;

	public override void _Ready()
	{
		LoadData();
	}

	public string GetFilePath()
	{
		return Path.Combine(OS.GetUserDataDir(), FILE_NAME);
	}

	public void LoadData()
	{
		// A missing file, unparsable text or JSON that is not an object leaves every field at its
		// default.
		if (!File.Exists(GetFilePath())) { return; }
		JSONParseResult Parsed = JSON.Parse(File.ReadAllText(GetFilePath()));
		Godot.Collections.Dictionary Data = Parsed.Result as Godot.Collections.Dictionary;
		if (Parsed.Error != Error.Ok || Data == null) { return; }
		// Missing keys keep their defaults, so a file from an older version still loads.
		if (Data.Contains("SessionID")) { SessionID = Data["SessionID"].ToString(); }
		if (Data.Contains("Username")) { Username = Data["Username"].ToString(); }
		// The bool casts throw if a key holds something other than true or false.
		if (Data.Contains("EditorGrid")) { EditorGrid = (bool)Data["EditorGrid"]; }
		// Godot's JSON parser returns numbers as floats, so the value goes through its text to
		// become an int.
		if (Data.Contains("EditorScale")) { EditorScale = Data["EditorScale"].ToString().ToInt(); }
		if (Data.Contains("EditorMultiFill")) { EditorMultiFill = (bool)Data["EditorMultiFill"]; }
		if (Data.Contains("EditorAutoDefloat")) { EditorAutoDefloat = (bool)Data["EditorAutoDefloat"]; }
		if (Data.Contains("FilterFeatured")) { FilterFeatured = (bool)Data["FilterFeatured"]; }
	}

	public void SaveData()
	{
		var Data = new Godot.Collections.Dictionary();
		Data["SessionID"] = SessionID;
		Data["Username"] = Username;
		Data["EditorGrid"] = EditorGrid;
		Data["EditorScale"] = EditorScale;
		Data["EditorMultiFill"] = EditorMultiFill;
		Data["EditorAutoDefloat"] = EditorAutoDefloat;
		Data["FilterFeatured"] = FilterFeatured;
		// The directory is created first so the write does not fail on a first run; it does
		// nothing if the directory exists.
		Directory.CreateDirectory(OS.GetUserDataDir());
		File.WriteAllText(GetFilePath(), JSON.Print(Data));
	}
}
