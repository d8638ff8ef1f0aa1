// Stand-in for the Godot 3 engine (C# API), written from the game's calls: math types, input,
// JSON, collections, base64, regular expressions, OS, HTTP requests and the string helpers.
// Not the engine itself.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace Godot
{
    public struct Vector2
    {
        public float x, y;
        public Vector2(float x, float y) { this.x = x; this.y = y; }
        public Vector2 Floor() { return new Vector2(Mathf.Floor(x), Mathf.Floor(y)); }
        public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.x + b.x, a.y + b.y); }
        public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
        public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.x * b.x, a.y * b.y); }
        public static Vector2 operator *(Vector2 a, float b) { return new Vector2(a.x * b, a.y * b); }
        public static Vector2 operator *(float a, Vector2 b) { return new Vector2(a * b.x, a * b.y); }
        public static Vector2 operator /(Vector2 a, float b) { return new Vector2(a.x / b, a.y / b); }
        public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.x / b.x, a.y / b.y); }
        public static Vector2 operator %(Vector2 a, Vector2 b) { return new Vector2(a.x % b.x, a.y % b.y); }
        public static bool operator ==(Vector2 a, Vector2 b) { return a.x == b.x && a.y == b.y; }
        public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }
        public override bool Equals(object o) { return o is Vector2 v && v == this; }
        public override int GetHashCode() { return x.GetHashCode() ^ y.GetHashCode(); }
        public override string ToString() { return $"({x}, {y})"; }
    }

    public struct Rect2
    {
        public Vector2 Position, Size;
        public Rect2(float x, float y, float width, float height) { Position = new Vector2(x, y); Size = new Vector2(width, height); }
        public Rect2(Vector2 position, Vector2 size) { Position = position; Size = size; }
    }

    public struct Color
    {
        public float r, g, b, a;
        public Color(float r, float g, float b, float a = 1) { this.r = r; this.g = g; this.b = b; this.a = a; }

        /// <summary>
        /// Over-blends Over on top of this colour.
        /// </summary>
        public Color Blend(Color Over)
        {
            float Alpha = Over.a + a * (1 - Over.a);
            if (Alpha <= 0) return new Color(0, 0, 0, 0);
            return new Color((Over.r * Over.a + r * a * (1 - Over.a)) / Alpha, (Over.g * Over.a + g * a * (1 - Over.a)) / Alpha, (Over.b * Over.a + b * a * (1 - Over.a)) / Alpha, Alpha);
        }
    }

    public static class Mathf
    {
        public static float Abs(float s) { return Math.Abs(s); }
        public static int Abs(int s) { return Math.Abs(s); }
        public static float Sqrt(float s) { return (float)Math.Sqrt(s); }
        public static float Floor(float s) { return (float)Math.Floor(s); }
        public static float Min(float a, float b) { return Math.Min(a, b); }
        public static int Min(int a, int b) { return Math.Min(a, b); }
        public static float Max(float a, float b) { return Math.Max(a, b); }
        public static int Max(int a, int b) { return Math.Max(a, b); }
        public static float Clamp(float v, float min, float max) { return v < min ? min : v > max ? max : v; }
        public static int Clamp(int v, int min, int max) { return v < min ? min : v > max ? max : v; }
        public static int CeilToInt(float s) { return (int)Math.Ceiling(s); }
        public static int FloorToInt(float s) { return (int)Math.Floor(s); }
        public static int RoundToInt(float s) { return (int)Math.Round(s, MidpointRounding.AwayFromZero); }
    }

    public static partial class GD
    {
        public static void Print(params object[] What) { Console.WriteLine(string.Concat(What.Select(W => W?.ToString()))); }
        public static void PrintErr(params object[] What) { Console.Error.WriteLine(string.Concat(What.Select(W => W?.ToString()))); }
    }

    public static class StringExtensions
    {
        /// <summary>
        /// Reads an optional sign and the digits that follow; anything else ends the number.
        /// </summary>
        public static int ToInt(this string Text)
        {
            Text = Text.Trim();
            int i = 0, Sign = 1;
            long Value = 0;
            if (i < Text.Length && (Text[i] == '-' || Text[i] == '+')) { if (Text[i] == '-') Sign = -1; i++; }
            for (; i < Text.Length && char.IsDigit(Text[i]) && Value < int.MaxValue; i++) Value = Value * 10 + (Text[i] - '0');
            return (int)Math.Min(Value, int.MaxValue) * Sign;
        }

        public static float ToFloat(this string Text)
        {
            return float.TryParse(Text.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var Value) ? Value : 0;
        }

        public static string Left(this string Text, int Position) { return Position >= Text.Length ? Text : Text.Substring(0, Math.Max(0, Position)); }
        public static int FindN(this string Text, string What, int From = 0) { return Text.IndexOf(What, From, StringComparison.OrdinalIgnoreCase); }
    }

    public enum KeyList
    {
        Escape = 16777217, Tab = 16777218, Enter = 16777221, Home = 16777229, End = 16777230,
        Left = 16777231, Up = 16777232, Right = 16777233, Down = 16777234, Shift = 16777237, Space = 32,
        A = 65, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z
    }

    public class InputEvent : Resource { }

    public class InputEventAction : InputEvent
    {
        public string Action = "";
        public bool Pressed;
    }

    public class InputEventWithModifiers : InputEvent
    {
        public bool Shift { get; set; }
    }

    public class InputEventKey : InputEventWithModifiers
    {
        public bool Pressed { get; set; }
        public bool Echo { get; set; }
        public uint Scancode { get; set; }
    }

    public class InputEventMouse : InputEventWithModifiers
    {
        public int ButtonMask { get; set; }
        public Vector2 Position { get; set; }
    }

    public class InputEventMouseButton : InputEventMouse
    {
        public int ButtonIndex { get; set; }
        public bool Pressed { get; set; }
    }

    public class InputEventMouseMotion : InputEventMouse { }

    public static class Input
    {
        static readonly HashSet<string> Pressed = new HashSet<string>();
        public static bool IsActionPressed(string Action) { lock (Pressed) return Pressed.Contains(Action); }
        /// <summary>
        /// Strength is ignored; only whether the action is held is kept, unlike Godot, which
        /// records the strength.
        /// </summary>
        public static void ActionPress(string Action, float Strength = 1) { lock (Pressed) Pressed.Add(Action); }
        public static void ActionRelease(string Action) { lock (Pressed) Pressed.Remove(Action); }
    }

    public static class OS
    {
        static readonly System.Diagnostics.Stopwatch Clock = System.Diagnostics.Stopwatch.StartNew();

        /// <summary>
        /// Where user:// points; tests set it to a temporary folder.
        /// </summary>
        public static string UserDataDir = System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "godot", "app_userdata", "Game");

        /// <summary>
        /// Counts from the first use of OS rather than from engine start as in Godot.
        /// </summary>
        public static ulong GetTicksMsec() { return (ulong)Clock.ElapsedMilliseconds; }
        public static string GetEnvironment(string Name) { return Environment.GetEnvironmentVariable(Name) ?? ""; }
        public static string GetUserDataDir() { return UserDataDir; }

        /// <summary>
        /// Opens nothing: prints the address.
        /// </summary>
        public static Error ShellOpen(string Uri)
        {
            Console.WriteLine("Open: " + Uri);
            return Error.Ok;
        }
    }

    public static class Marshalls
    {
        public static byte[] Base64ToRaw(string Base64) { return Convert.FromBase64String(Base64); }
        public static string RawToBase64(byte[] Array) { return Convert.ToBase64String(Array); }
    }

    public class RegExMatch : Object
    {
        internal System.Text.RegularExpressions.Match Match;
    }

    public class RegEx : Object
    {
        System.Text.RegularExpressions.Regex Regex;

        public Error Compile(string Pattern)
        {
            // Patterns use .NET regex syntax and a bad pattern throws, where Godot's PCRE2-based
            // RegEx returns an error code.
            Regex = new System.Text.RegularExpressions.Regex(Pattern);
            return Error.Ok;
        }

        public RegExMatch Search(string Subject, int Offset = 0, int End = -1)
        {
            // End is ignored in this stub; Godot stops the search there.
            var Match = Regex.Match(Subject, Offset);
            return Match.Success ? new RegExMatch { Match = Match } : null;
        }
    }

    public class JSONParseResult : Object
    {
        public Error Error { get; set; }
        public string ErrorString { get; set; } = "";
        public object Result { get; set; }
    }

    /// <summary>
    /// Objects parse to Godot dictionaries, arrays to Godot arrays and every number to double,
    /// as the engine does.
    /// </summary>
    public static class JSON
    {
        public static string Print(object Value)
        {
            var Builder = new StringBuilder();
            Write(Builder, Value);
            return Builder.ToString();
        }

        static void Write(StringBuilder Builder, object Value)
        {
            switch (Value)
            {
                case null: Builder.Append("null"); break;
                case string Text: Builder.Append(JsonSerializer.Serialize(Text)); break;
                case bool Flag: Builder.Append(Flag ? "true" : "false"); break;
                case Collections.Dictionary Dictionary:
                    Builder.Append('{');
                    bool First = true;
                    foreach (var Key in Dictionary.Keys)
                    {
                        if (!First) Builder.Append(',');
                        First = false;
                        Builder.Append(JsonSerializer.Serialize(Key.ToString())).Append(':');
                        Write(Builder, Dictionary[Key]);
                    }
                    Builder.Append('}');
                    break;
                case IEnumerable List:
                    Builder.Append('[');
                    bool FirstItem = true;
                    foreach (var Item in List)
                    {
                        if (!FirstItem) Builder.Append(',');
                        FirstItem = false;
                        Write(Builder, Item);
                    }
                    Builder.Append(']');
                    break;
                case IFormattable Number: Builder.Append(Number.ToString(null, CultureInfo.InvariantCulture)); break;
                default: Builder.Append(JsonSerializer.Serialize(Value.ToString())); break;
            }
        }

        public static JSONParseResult Parse(string Json)
        {
            try
            {
                using (var Document = JsonDocument.Parse(Json))
                    return new JSONParseResult { Error = Error.Ok, Result = Convert(Document.RootElement) };
            }
            catch (JsonException Exception)
            {
                return new JSONParseResult { Error = Error.ParseError, ErrorString = Exception.Message };
            }
        }

        static object Convert(JsonElement Element)
        {
            switch (Element.ValueKind)
            {
                case JsonValueKind.Object:
                    var Dictionary = new Collections.Dictionary();
                    foreach (var Property in Element.EnumerateObject()) Dictionary[Property.Name] = Convert(Property.Value);
                    return Dictionary;
                case JsonValueKind.Array:
                    var Array = new Collections.Array();
                    foreach (var Item in Element.EnumerateArray()) Array.Add(Convert(Item));
                    return Array;
                case JsonValueKind.String: return Element.GetString();
                case JsonValueKind.Number: return Element.GetDouble();
                case JsonValueKind.True: return true;
                case JsonValueKind.False: return false;
                default: return null;
            }
        }
    }

    public static class HTTPClient
    {
        public enum Method { Get, Head, Post, Put, Delete, Options, Trace, Connect, Patch }
    }

    /// <summary>
    /// Sends the request for real off the main thread and delivers request_completed on the main
    /// loop; a refused or timed-out request completes with response code 0.
    /// </summary>
    public class HTTPRequest : Node
    {
        static readonly HttpClient Client = new HttpClient();

        public int Timeout { get; set; }
        CancellationTokenSource Pending;

        public Error Request(string Url, string[] CustomHeaders = null, bool SslValidateDomain = true, HTTPClient.Method Method = HTTPClient.Method.Get, string RequestData = "")
        {
            // A new request replaces a pending one here, while Godot 3 refuses it with a busy
            // error until the first completes or is cancelled.
            CancelRequest();
            var Cancel = Pending = new CancellationTokenSource();
            if (Timeout > 0) Cancel.CancelAfter(TimeSpan.FromSeconds(Timeout));
            // CustomHeaders and SslValidateDomain are ignored; Godot sends the headers and applies
            // the domain check.
            var Message = new HttpRequestMessage(new HttpMethod(Method.ToString().ToUpperInvariant()), Url);
            if (Method == HTTPClient.Method.Post) Message.Content = new StringContent(RequestData ?? "", Encoding.UTF8, "application/json");
            System.Threading.Tasks.Task.Run(async () =>
            {
                int Code = 0;
                byte[] Body = new byte[0];
                try
                {
                    using (var Response = await Client.SendAsync(Message, Cancel.Token))
                    {
                        Code = (int)Response.StatusCode;
                        Body = await Response.Content.ReadAsByteArrayAsync(Cancel.Token);
                    }
                }
                catch (Exception) { Code = 0; }
                SceneTree.Post(() =>
                {
                    if (Pending != Cancel) return;
                    Pending = null;
                    // The reply headers are always an empty array here, where Godot passes the
                    // received headers.
                    EmitSignal("request_completed", Code == 0 ? 4 : 0, Code, new string[0], Body);
                });
            });
            return Error.Ok;
        }

        /// <summary>
        /// Drops the pending reply.
        /// </summary>
        public void CancelRequest()
        {
            Pending = null;
        }

    }
}

namespace Godot.Collections
{
    public class Dictionary : IEnumerable
    {
        readonly Dictionary<object, object> Items = new Dictionary<object, object>();

        public object this[object Key]
        {
            get { return Items.TryGetValue(Key, out var Value) ? Value : null; }
            set { Items[Key] = value; }
        }

        public ICollection<object> Keys => Items.Keys;
        public ICollection<object> Values => Items.Values;
        public int Count => Items.Count;
        public bool Contains(object Key) { return Items.ContainsKey(Key); }
        public void Add(object Key, object Value) { Items.Add(Key, Value); }
        public bool Remove(object Key) { return Items.Remove(Key); }
        public IEnumerator GetEnumerator() { return Items.GetEnumerator(); }
    }

    public class Array : IEnumerable<object>
    {
        readonly List<object> Items = new List<object>();

        public object this[int Index]
        {
            get { return Items[Index]; }
            set { Items[Index] = value; }
        }

        public int Count => Items.Count;
        public void Add(object Item) { Items.Add(Item); }
        public IEnumerator<object> GetEnumerator() { return Items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return Items.GetEnumerator(); }
    }
}
