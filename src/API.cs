/*
 * Client for a JSON web service sent over POST. Each request method packs its arguments into a
 * dictionary and passes them to Call, which picks that endpoint's HTTPRequest child, adds the
 * session ID when logged in and posts the body. When a reply arrives, RequestCompleted parses it.
 * A transport, parse or server-reported error becomes a Failed signal; otherwise the dictionary
 * goes to the matching Completed method. Those methods copy results into the shared Level node or
 * the CreatedLevels, TutorialLevels and MyLevels lists, then emit a Succeeded signal. _Ready must
 * run before any request, since it builds the request nodes and the lists.
 */
using Godot;
using System;
using System.Collections.Generic;
using System.Text;

public class API : Node
{
    /// <summary>
    /// Signals are how callers learn outcomes. Failures for account creation, high scores, login,
    /// password change and one-time codes carry a message string; the level failures carry none.
    /// </summary>
    [Signal] delegate void AccountCreateFailed(string Error);
    [Signal] delegate void AccountCreateSucceeded(string SessionID, string Username);
    [Signal] delegate void HighScoreSubmitFailed(string Error);
    [Signal] delegate void HighScoreSubmitSucceeded(string Status, int Rank, int OldRank, int NewRank, int GemsDifference, float TimeElapsedDifference);
    [Signal] delegate void LevelGetFailed();
    [Signal] delegate void LevelGetMineFailed();
    [Signal] delegate void LevelGetMineSucceeded();
    [Signal] delegate void LevelGetSucceeded();
    [Signal] delegate void LevelListFailed();
    [Signal] delegate void LevelListMineFailed();
    [Signal] delegate void LevelListMineSucceeded();
    [Signal] delegate void LevelListSucceeded();
    [Signal] delegate void LevelListTutorialFailed();
    [Signal] delegate void LevelListTutorialSucceeded();
    [Signal] delegate void LevelPublishFailed();
    [Signal] delegate void LevelPublishSucceeded();
    [Signal] delegate void LevelSaveFailed();
    [Signal] delegate void LevelSaveSucceeded(string Text);
    [Signal] delegate void LevelUnpublishFailed();
    [Signal] delegate void LevelUnpublishSucceeded();
    [Signal] delegate void LogInFailed(string Error);
    [Signal] delegate void LogInSucceeded(string SessionID, string Username);
    [Signal] delegate void MyLevelsUpdated();
    [Signal] delegate void PasswordChangeFailed(string Error);
    [Signal] delegate void PasswordChangeSucceeded(string SessionID, string Username);
    [Signal] delegate void RanksReceived(Godot.Collections.Dictionary Ranks);
    [Signal] delegate void SendOneTimeCodeFailed(string Error);
    [Signal] delegate void SendOneTimeCodeSucceeded();

    /// <summary>
    /// Default base address, used when API_URL is unset; each endpoint code is appended to it with
    /// no separator added.
    /// </summary>
    public const string URL = "https://gameservice.example/api/";
    /// <summary>
    /// Seconds each HTTPRequest waits for a reply. A timed-out request does not report a 200 code,
    /// so it ends in the generic failure message.
    /// </summary>
    public const int TIMEOUT = 10;

    /// <summary>
    /// Length of Requests and Codes; it must stay one more than the highest endpoint index below.
    /// </summary>
    public const int NUM_ENDPOINTS = 16;

    /// <summary>
    /// Endpoint indices into Requests and Codes. Each is also bound to its request's completion
    /// signal, so RequestCompleted knows which endpoint replied.
    /// </summary>
    public const int ACCOUNT_CREATE = 0;
    public const int HIGH_SCORE_SUBMIT = 1;
    public const int LEVEL_GET = 2;
    public const int LEVEL_GET_MINE = 3;
    public const int LEVEL_LIST = 4;
    public const int LEVEL_LIST_MINE = 5;
    public const int LEVEL_LIST_TUTORIAL = 6;
    public const int LEVEL_PUBLISH = 7;
    public const int LEVEL_SAVE = 8;
    public const int LEVEL_UNPUBLISH = 9;
    public const int LOG_IN = 10;
    public const int LOG_OUT = 11;
    public const int PASSWORD_CHANGE = 12;
    public const int SEND_ONE_TIME_CODE = 13;
    public const int GENERATED_LEVEL_PLAY = 14;
    public const int LEVEL_COMPLETED = 15;

    /// <summary>
    /// Looked up by absolute path in _Ready. App reports login state, AppData holds the session ID,
    /// and Level is the level that downloads fill and saves read.
    /// </summary>
    public App App;
    public AppData AppData;
    public Level Level;

    /// <summary>
    /// The server address: URL, unless the environment variable API_URL names another.
    /// </summary>
    public string ServerURL;

    /// <summary>
    /// One HTTPRequest per endpoint, so calls to different endpoints can be in flight at once,
    /// while a new call to the same endpoint replaces the pending one.
    /// </summary>
    public HTTPRequest[] Requests;
    /// <summary>
    /// Path segment for each endpoint, appended to ServerURL to form the request address.
    /// </summary>
    public string[] Codes;

    /// <summary>
    /// Filled from server replies: CreatedLevels by LevelListCompleted, TutorialLevels by
    /// LevelListTutorialCompleted, MyLevels by UpdateMyLevels. Each reply replaces the whole list.
    /// </summary>
    public List<LevelInfo> CreatedLevels;
    public List<LevelInfo> TutorialLevels;
    public List<LevelInfo> MyLevels;

    public override void _Ready()
    {
        App = GetNode<App>("/root/App");
        AppData = GetNode<AppData>("/root/App/AppData");
        Level = GetNode<Level>("/root/App/Level");
        // OS.GetEnvironment returns an empty string for an unset variable, so an empty value falls
        // back to URL.
        ServerURL = OS.GetEnvironment("API_URL") != "" ? OS.GetEnvironment("API_URL") : URL;

        Requests = new HTTPRequest[NUM_ENDPOINTS];
        Codes = new string[NUM_ENDPOINTS];
        Codes[ACCOUNT_CREATE] = "YOUR_ACCOUNT_CREATE_CODE";
        Codes[HIGH_SCORE_SUBMIT] = "YOUR_HIGH_SCORE_SUBMIT_CODE";
        Codes[LEVEL_GET] = "YOUR_LEVEL_GET_CODE";
        Codes[LEVEL_GET_MINE] = "YOUR_LEVEL_GET_MINE_CODE";
        Codes[LEVEL_LIST] = "YOUR_LEVEL_LIST_CODE";
        Codes[LEVEL_LIST_MINE] = "YOUR_LEVEL_LIST_MINE_CODE";
        Codes[LEVEL_LIST_TUTORIAL] = "YOUR_LEVEL_LIST_TUTORIAL_CODE";
        Codes[LEVEL_PUBLISH] = "YOUR_LEVEL_PUBLISH_CODE";
        Codes[LEVEL_SAVE] = "YOUR_LEVEL_SAVE_CODE";
        Codes[LEVEL_UNPUBLISH] = "YOUR_LEVEL_UNPUBLISH_CODE";
        Codes[LOG_IN] = "YOUR_LOG_IN_CODE";
        Codes[LOG_OUT] = "YOUR_LOG_OUT_CODE";
        Codes[PASSWORD_CHANGE] = "YOUR_PASSWORD_CHANGE_CODE";
        Codes[SEND_ONE_TIME_CODE] = "YOUR_SEND_ONE_TIME_CODE_CODE";
        Codes[GENERATED_LEVEL_PLAY] = "YOUR_GENERATED_LEVEL_PLAY_CODE";
        Codes[LEVEL_COMPLETED] = "YOUR_LEVEL_COMPLETED_CODE";
        // Each node is added as a child because HTTPRequest must be inside the scene tree to
        // process a request.
        for (int i = 0; i < NUM_ENDPOINTS; i++)
        {
            Requests[i] = new HTTPRequest();
            Requests[i].Timeout = TIMEOUT;
            AddChild(Requests[i]);
        }
        // The bound array appends the endpoint index as a fifth argument to request_completed,
        // which RequestCompleted receives as Endpoint. LOG_OUT, GENERATED_LEVEL_PLAY and
        // LEVEL_COMPLETED are not connected, so their replies are not processed here.
        Requests[ACCOUNT_CREATE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { ACCOUNT_CREATE });
        Requests[HIGH_SCORE_SUBMIT].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { HIGH_SCORE_SUBMIT });
        Requests[LEVEL_LIST].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_LIST });
        Requests[LEVEL_LIST_MINE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_LIST_MINE });
        Requests[LEVEL_LIST_TUTORIAL].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_LIST_TUTORIAL });
        Requests[LEVEL_GET].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_GET });
        Requests[LEVEL_GET_MINE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_GET_MINE });
        Requests[LEVEL_PUBLISH].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_PUBLISH });
        Requests[LEVEL_SAVE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_SAVE });
        Requests[LEVEL_UNPUBLISH].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LEVEL_UNPUBLISH });
        Requests[LOG_IN].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { LOG_IN });
        Requests[PASSWORD_CHANGE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { PASSWORD_CHANGE });
        Requests[SEND_ONE_TIME_CODE].Connect("request_completed", this, "RequestCompleted", new Godot.Collections.Array { SEND_ONE_TIME_CODE });

        CreatedLevels = new List<LevelInfo>();
        TutorialLevels = new List<LevelInfo>();
        MyLevels = new List<LevelInfo>();
    }

    /// <summary>
    /// Sends one POST to the given endpoint. Cancelling first frees the node, because HTTPRequest
    /// refuses a new request while one is pending; an earlier call on the same endpoint is dropped.
    /// </summary>
    public void Call(int Endpoint, Godot.Collections.Dictionary Data = null)
    {
        Requests[Endpoint].CancelRequest();
        // When logged in, the session ID is added to every body. A dictionary is created if the
        // caller passed none; a passed dictionary is changed in place.
        if (App.IsLoggedIn())
        {
            if (Data == null)
                Data = new Godot.Collections.Dictionary();
            Data["SessionID"] = AppData.SessionID;
        }
        // No extra headers are sent and SSL domain validation is on. With no data and no login,
        // the body is an empty string rather than JSON.
        Requests[Endpoint].Request(ServerURL + Codes[Endpoint], null, true, HTTPClient.Method.Post, Data == null ? "" : JSON.Print(Data));
    }

    /// <summary>
    /// Handles every connected request_completed signal: the first four arguments come from
    /// HTTPRequest and Endpoint from the bound array. An error is set in three cases: a non-200
    /// code, a body that is not valid JSON, or a JSON object with an Error key, whose text is
    /// passed on unchanged. Example: a 200 reply to LOG_IN whose object has Error set to Bad
    /// password emits LogInFailed with Bad password.
    /// </summary>
    public void RequestCompleted(int Result, int ResponseCode, string[] Headers, byte[] Body, int Endpoint)
    {
        Godot.Collections.Dictionary Data = null;
        string Error = null;
        if (ResponseCode == 200)
        {
            // The body bytes are decoded as UTF-8 before parsing.
            JSONParseResult Parsed = JSON.Parse(Encoding.UTF8.GetString(Body));
            if (Parsed.Error == Godot.Error.Ok)
            {
                Data = Parsed.Result as Godot.Collections.Dictionary;
                if (Data.Contains("Error"))
                {
                    Error = Data["Error"].ToString();
                }
            }
            else
            {
                Error = "Something went wrong. Please try again later.";
            }
        }
        else
        {
            Error = "Something went wrong. Please try again later.";
        }

        if (Error != null)
        {
            // An endpoint without a case here emits no signal.
            switch (Endpoint)
            {
                case ACCOUNT_CREATE:
                    EmitSignal("AccountCreateFailed", Error);
                    break;
                case HIGH_SCORE_SUBMIT:
                    EmitSignal("HighScoreSubmitFailed", Error);
                    break;
                case LEVEL_LIST:
                    EmitSignal("LevelListFailed");
                    break;
                case LEVEL_LIST_MINE:
                    EmitSignal("LevelListMineFailed");
                    break;
                case LEVEL_LIST_TUTORIAL:
                    EmitSignal("LevelListTutorialFailed");
                    break;
                case LEVEL_GET:
                    EmitSignal("LevelGetFailed");
                    break;
                case LEVEL_GET_MINE:
                    EmitSignal("LevelGetMineFailed");
                    break;
                case LEVEL_PUBLISH:
                    EmitSignal("LevelPublishFailed");
                    break;
                case LEVEL_SAVE:
                    EmitSignal("LevelSaveFailed");
                    break;
                case LEVEL_UNPUBLISH:
                    EmitSignal("LevelUnpublishFailed");
                    break;
                case LOG_IN:
                    EmitSignal("LogInFailed", Error);
                    break;
                case PASSWORD_CHANGE:
                    EmitSignal("PasswordChangeFailed", Error);
                    break;
                case SEND_ONE_TIME_CODE:
                    EmitSignal("SendOneTimeCodeFailed", Error);
                    break;
            }
        }
        else
        {
            // Only error-free replies reach the Completed methods, which then index the keys they
            // need directly.
            switch (Endpoint)
            {
                case ACCOUNT_CREATE:
                    AccountCreateCompleted(Data);
                    break;
                case HIGH_SCORE_SUBMIT:
                    HighScoreSubmitCompleted(Data);
                    break;
                case LEVEL_LIST:
                    LevelListCompleted(Data);
                    break;
                case LEVEL_LIST_MINE:
                    LevelListMineCompleted(Data);
                    break;
                case LEVEL_LIST_TUTORIAL:
                    LevelListTutorialCompleted(Data);
                    break;
                case LEVEL_GET:
                    LevelGetCompleted(Data);
                    break;
                case LEVEL_GET_MINE:
                    LevelGetMineCompleted(Data);
                    break;
                case LEVEL_PUBLISH:
                    LevelPublishCompleted(Data);
                    break;
                case LEVEL_SAVE:
                    LevelSaveCompleted(Data);
                    break;
                case LEVEL_UNPUBLISH:
                    LevelUnpublishCompleted(Data);
                    break;
                case LOG_IN:
                    LogInCompleted(Data);
                    break;
                case PASSWORD_CHANGE:
                    PasswordChangeCompleted(Data);
                    break;
                case SEND_ONE_TIME_CODE:
                    SendOneTimeCodeCompleted();
                    break;
            }
        }
    }

    /*
     * Signs up for a user account
     */
    public void AccountCreate(string Email, string Password, string Username)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["Email"] = Email;
        Data["Password"] = Password;
        Data["Username"] = Username;
        Call(ACCOUNT_CREATE, Data);
    }

    /// <summary>
    /// A reply missing SessionID or Username is treated as a failure with the generic message, so
    /// AccountCreateSucceeded is emitted only when both strings are present.
    /// </summary>
    public void AccountCreateCompleted(Godot.Collections.Dictionary Data)
    {
        if (!Data.Contains("SessionID") || !Data.Contains("Username"))
        {
            EmitSignal("AccountCreateFailed", "Something went wrong. Please try again later.");
            return;
        }
        EmitSignal("AccountCreateSucceeded", Data["SessionID"].ToString(), Data["Username"].ToString());
    }

    /*
     * Submits a high score
     */
    public void HighScoreSubmit(int LevelID, int Version, string Difficulty, int Gems, float TimeElapsed)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["LevelID"] = LevelID;
        Data["Version"] = Version;
        Data["Difficulty"] = Difficulty;
        Data["Gems"] = Gems;
        Data["TimeElapsed"] = TimeElapsed;
        Call(HIGH_SCORE_SUBMIT, Data);
    }

    /// <summary>
    /// Status is read without a check, so it must be present. The rank and difference fields are
    /// optional and stay 0 when absent. Numbers are read through their string form, so any parsed
    /// numeric type converts to int or float. New high scores, when sent, go to Level before the
    /// success signal fires, so listeners see updated tables.
    /// </summary>
    public void HighScoreSubmitCompleted(Godot.Collections.Dictionary Data)
    {
        string Status = Data["Status"].ToString();
        int Rank = 0;
        int OldRank = 0;
        int NewRank = 0;
        int GemsDifference = 0;
        float TimeElapsedDifference = 0.0f;
        if (Data.Contains("Rank"))
        {
            Rank = Data["Rank"].ToString().ToInt();
        }
        if (Data.Contains("OldRank"))
        {
            OldRank = Data["OldRank"].ToString().ToInt();
        }
        if (Data.Contains("NewRank"))
        {
            NewRank = Data["NewRank"].ToString().ToInt();
        }
        if (Data.Contains("GemsDifference"))
        {
            GemsDifference = Data["GemsDifference"].ToString().ToInt();
        }
        if (Data.Contains("TimeElapsedDifference"))
        {
            TimeElapsedDifference = Data["TimeElapsedDifference"].ToString().ToFloat();
        }
        if (Data.Contains("HighScores"))
        {
            Level.UpdateHighScores(Data["HighScores"] as Godot.Collections.Dictionary);
        }
        EmitSignal("HighScoreSubmitSucceeded", Status, Rank, OldRank, NewRank, GemsDifference, TimeElapsedDifference);
    }

    /*
     * Retrieves the list of created levels
     */
    public void LevelList()
    {
        Call(LEVEL_LIST);
    }

    /// <summary>
    /// Each item needs LevelID, Rank, Title, Tags, Username and UpdatedOn. Only the first 10
    /// characters of UpdatedOn are kept.
    /// </summary>
    public void LevelListCompleted(Godot.Collections.Dictionary Data)
    {
        CreatedLevels.Clear();
        foreach (Godot.Collections.Dictionary Item in Data["Levels"] as Godot.Collections.Array)
        {
            LevelInfo Info = new LevelInfo();
            Info.LevelID = Item["LevelID"].ToString().ToInt();
            Info.Rank = Item["Rank"].ToString().ToInt();
            Info.Title = Item["Title"].ToString();
            // Info.Tags is not created here, so LevelInfo must supply the list; each tag is stored
            // as text.
            foreach (var Tag in Item["Tags"] as Godot.Collections.Array)
            {
                Info.Tags.Add(Tag.ToString());
            }
            Info.Creator = Item["Username"].ToString();
            Info.Updated = Item["UpdatedOn"].ToString().Left(10);
            CreatedLevels.Add(Info);
        }
        EmitSignal("LevelListSucceeded");
    }

    /*
     * Retrieves the list of the user's levels
     */
    public void LevelListMine()
    {
        Call(LEVEL_LIST_MINE);
    }

    /// <summary>
    /// Publish, save and unpublish replies use the same Levels array format, so all four handlers
    /// share UpdateMyLevels.
    /// </summary>
    public void LevelListMineCompleted(Godot.Collections.Dictionary Data)
    {
        UpdateMyLevels(Data["Levels"] as Godot.Collections.Array);
        EmitSignal("LevelListMineSucceeded");
    }

    /// <summary>
    /// Rebuilds MyLevels from a server array and emits MyLevelsUpdated before the caller emits its
    /// own success signal. Each item needs LevelID, Title, AddedOn, UpdatedOn and Public, with both
    /// dates cut to 10 characters.
    /// </summary>
    public void UpdateMyLevels(Godot.Collections.Array Levels)
    {
        MyLevels.Clear();
        foreach (Godot.Collections.Dictionary Item in Levels)
        {
            LevelInfo Info = new LevelInfo();
            Info.LevelID = Item["LevelID"].ToString().ToInt();
            Info.Title = Item["Title"].ToString();
            Info.Added = Item["AddedOn"].ToString().Left(10);
            Info.Updated = Item["UpdatedOn"].ToString().Left(10);
            // A JSON true parses to a bool whose string form is True, so the comparison yields
            // true. Any other value, including the string true in lower case, yields false.
            Info.Public = Item["Public"].ToString() == "True";
            MyLevels.Add(Info);
        }
        EmitSignal("MyLevelsUpdated");
    }

    /*
     * Retrieves the list of tutorial levels
     */
    public void LevelListTutorial()
    {
        Call(LEVEL_LIST_TUTORIAL);
    }

    /// <summary>
    /// Same parsing as LevelListCompleted, stored in TutorialLevels.
    /// </summary>
    public void LevelListTutorialCompleted(Godot.Collections.Dictionary Data)
    {
        TutorialLevels.Clear();
        foreach (Godot.Collections.Dictionary Item in Data["Levels"] as Godot.Collections.Array)
        {
            LevelInfo Info = new LevelInfo();
            Info.LevelID = Item["LevelID"].ToString().ToInt();
            Info.Rank = Item["Rank"].ToString().ToInt();
            Info.Title = Item["Title"].ToString();
            foreach (var Tag in Item["Tags"] as Godot.Collections.Array)
            {
                Info.Tags.Add(Tag.ToString());
            }
            Info.Creator = Item["Username"].ToString();
            Info.Updated = Item["UpdatedOn"].ToString().Left(10);
            TutorialLevels.Add(Info);
        }
        EmitSignal("LevelListTutorialSucceeded");
    }

    /*
     * Retrieves a level
     */
    public void LevelGet(int LevelID)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["LevelID"] = LevelID;
        Call(LEVEL_GET, Data);
    }

    /// <summary>
    /// Order matters: Clear and SetSize run before the tile loop, which reads Level.Width and
    /// Level.Height to walk the contents.
    /// </summary>
    public void LevelGetCompleted(Godot.Collections.Dictionary Data)
    {
        Godot.Collections.Dictionary LevelData = Data["Level"] as Godot.Collections.Dictionary;
        Level.Clear();
        Level.SetSize(LevelData["Width"].ToString().ToInt(), LevelData["Height"].ToString().ToInt());
        Level.LevelID = LevelData["LevelID"].ToString().ToInt();
        Level.Title = LevelData["Title"].ToString();
        Level.UserID = LevelData["UserID"].ToString().ToInt();
        Level.Username = LevelData["Username"].ToString();
        Level.TimeLimit = LevelData["TimeLimit"].ToString().ToInt();
        Level.MagicWallTimeLimit = LevelData["MagicWallTimeLimit"].ToString().ToInt();
        Level.BeaconTimeLimit = LevelData["BeaconTimeLimit"].ToString().ToInt();
        Level.GemsNeeded = LevelData["GemsNeeded"].ToString().ToInt();
        Level.Gravity = LevelData["Gravity"].ToString().ToInt();
        Level.AddedOn = LevelData["AddedOn"].ToString();
        Level.Version = LevelData["Version"].ToString().ToInt();
        // Contents is base64 holding one byte per tile in row-major order. With Width 40, the tile
        // at x 3, y 2 is byte 2*40+3 = 83. The decoded array must hold at least Width*Height
        // bytes.
        byte[] Raw = Marshalls.Base64ToRaw(LevelData["Contents"].ToString());
        for (int y = 0; y < Level.Height; y++)
        {
            for (int x = 0; x < Level.Width; x++)
            {
                Level.Draw(x, y, Raw[y * Level.Width + x]);
            }
        }
        // Unlike LevelGetMineCompleted, this also sets owner, version, added date and high scores,
        // and leaves Public and Modified untouched.
        Level.UpdateHighScores(LevelData["HighScores"] as Godot.Collections.Dictionary);

        EmitSignal("LevelGetSucceeded");
    }

    public void LevelGetMine(int LevelID)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["LevelID"] = LevelID;
        Call(LEVEL_GET_MINE, Data);
    }

    /// <summary>
    /// Loads one of the user's own levels for editing into the same grid as LevelGetCompleted and
    /// also sets Public.
    /// </summary>
    public void LevelGetMineCompleted(Godot.Collections.Dictionary Data)
    {
        Godot.Collections.Dictionary LevelData = Data["Level"] as Godot.Collections.Dictionary;
        Level.Clear();
        Level.SetSize(LevelData["Width"].ToString().ToInt(), LevelData["Height"].ToString().ToInt());
        Level.LevelID = LevelData["LevelID"].ToString().ToInt();
        Level.Title = LevelData["Title"].ToString();
        Level.TimeLimit = LevelData["TimeLimit"].ToString().ToInt();
        Level.MagicWallTimeLimit = LevelData["MagicWallTimeLimit"].ToString().ToInt();
        Level.BeaconTimeLimit = LevelData["BeaconTimeLimit"].ToString().ToInt();
        Level.GemsNeeded = LevelData["GemsNeeded"].ToString().ToInt();
        Level.Gravity = LevelData["Gravity"].ToString().ToInt();
        Level.Public = LevelData["Public"].ToString() == "True";
        byte[] Raw = Marshalls.Base64ToRaw(LevelData["Contents"].ToString());
        for (int y = 0; y < Level.Height; y++)
        {
            for (int x = 0; x < Level.Width; x++)
            {
                Level.Draw(x, y, Raw[y * Level.Width + x]);
            }
        }
        // Set last, so the freshly loaded level counts as unchanged whatever the Draw calls did to
        // this flag.
        Level.Modified = false;

        EmitSignal("LevelGetMineSucceeded");
    }

    /*
     * Publishes a level
     */
    public void LevelPublish()
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        // Publishes the level Level currently holds, identified by its LevelID.
        Data["LevelID"] = Level.LevelID;
        Call(LEVEL_PUBLISH, Data);
    }

    public void LevelPublishCompleted(Godot.Collections.Dictionary Data)
    {
        // MyLevels is refreshed from the reply before the loaded level is marked public.
        UpdateMyLevels(Data["Levels"] as Godot.Collections.Array);
        Level.Public = true;
        EmitSignal("LevelPublishSucceeded");
    }

    public void LevelSave(bool AsNew)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        // One byte per tile, in the same row-major order LevelGetCompleted reads. The cast keeps
        // only the low eight bits, so tile values must lie in 0 to 255 to survive a round trip.
        byte[] Raw = new byte[Level.Width * Level.Height];
        for (int y = 0; y < Level.Height; y++)
        {
            for (int x = 0; x < Level.Width; x++)
            {
                Raw[y * Level.Width + x] = (byte)Level.GetTile(x, y);
            }
        }
        // The current ID is sent only when overwriting. A LevelID of 0 or less, or AsNew set to
        // true, sends no LevelID.
        if (Level.LevelID > 0 && !AsNew)
        {
            Data["LevelID"] = Level.LevelID;
        }
        Data["Title"] = Level.Title;
        Data["Width"] = Level.Width;
        Data["Height"] = Level.Height;
        Data["Contents"] = Marshalls.RawToBase64(Raw);
        Data["TimeLimit"] = Level.TimeLimit;
        Data["MagicWallTimeLimit"] = Level.MagicWallTimeLimit;
        Data["BeaconTimeLimit"] = Level.BeaconTimeLimit;
        Data["GemsNeeded"] = Level.GemsNeeded;
        Data["Gravity"] = Level.Gravity;
        Call(LEVEL_SAVE, Data);
    }

    public void LevelSaveCompleted(Godot.Collections.Dictionary Data)
    {
        // If the reply has a LevelID, the level adopts it as its ID; otherwise, a level that was
        // public is reported as unpublished. Public becomes false either way. Example: saving a
        // public level with no LevelID in the reply gives the text The level has been saved and
        // unpublished.
        UpdateMyLevels(Data["Levels"] as Godot.Collections.Array);
        bool Unpublished = false;
        if (Data.Contains("LevelID"))
        {
            Level.LevelID = Data["LevelID"].ToString().ToInt();
        }
        else if (Level.Public)
        {
            Unpublished = true;
        }
        Level.Modified = false;
        Level.Public = false;
        string Text = "The level has been saved" + (Unpublished ? " and unpublished" : "") + ".";
        EmitSignal("LevelSaveSucceeded", Text);
    }

    /*
     * Unpublishes a level
     */
    public void LevelUnpublish()
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["LevelID"] = Level.LevelID;
        Call(LEVEL_UNPUBLISH, Data);
    }

    public void LevelUnpublishCompleted(Godot.Collections.Dictionary Data)
    {
        // Refreshes MyLevels from the reply and marks the loaded level private.
        UpdateMyLevels(Data["Levels"] as Godot.Collections.Array);
        Level.Public = false;
        EmitSignal("LevelUnpublishSucceeded");
    }

    /*
     * Logs in to a user account
     */
    public void LogIn(string Email, string Password)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["Email"] = Email;
        Data["Password"] = Password;
        Call(LOG_IN, Data);
    }

    public void LogInCompleted(Godot.Collections.Dictionary Data)
    {
        // Same SessionID and Username check as AccountCreateCompleted.
        if (!Data.Contains("SessionID") || !Data.Contains("Username"))
        {
            EmitSignal("LogInFailed", "Something went wrong. Please try again later.");
            return;
        }
        EmitSignal("LogInSucceeded", Data["SessionID"].ToString(), Data["Username"].ToString());
        // Emitted after the login signal. The as cast yields null when Ranks is not a JSON object.
        EmitSignal("RanksReceived", Data["Ranks"] as Godot.Collections.Dictionary);
    }

    /*
     * Logs out from a user account
     */
    public void LogOut()
    {
        Call(LOG_OUT);
    }

    /*
     * Changes the password for a user account
     */
    public void PasswordChange(string Email, string OneTimeCode, string Password)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["Email"] = Email;
        Data["OneTimeCode"] = OneTimeCode;
        Data["Password"] = Password;
        Call(PASSWORD_CHANGE, Data);
    }

    public void PasswordChangeCompleted(Godot.Collections.Dictionary Data)
    {
        // Mirrors LogInCompleted: a successful password change returns a new session and the ranks
        // the same way.
        if (!Data.Contains("SessionID") || !Data.Contains("Username"))
        {
            EmitSignal("PasswordChangeFailed", "Something went wrong. Please try again later.");
            return;
        }
        EmitSignal("PasswordChangeSucceeded", Data["SessionID"].ToString(), Data["Username"].ToString());
        EmitSignal("RanksReceived", Data["Ranks"] as Godot.Collections.Dictionary);
    }

    /*
     * Sends a new one-time code for a user account
     */
    public void SendOneTimeCode(string Email)
    {
        Godot.Collections.Dictionary Data = new Godot.Collections.Dictionary();
        Data["Email"] = Email;
        Call(SEND_ONE_TIME_CODE, Data);
    }

    public void SendOneTimeCodeCompleted()
    {
        // The reply body is not read; reaching here means no error was reported.
        EmitSignal("SendOneTimeCodeSucceeded");
    }

    public void GeneratedLevelPlay()
    {
        // The body holds only the session ID, when logged in, or is empty otherwise.
        Call(GENERATED_LEVEL_PLAY);
    }

    public void LevelCompleted()
    {
        Call(LEVEL_COMPLETED);
    }
}
