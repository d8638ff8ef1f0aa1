// The engine's part, played by a console program: it builds the stand-in scene tree, adds App as
// the current scene, runs the main loop at 60 frames a second and reads commands from standard
// input, one a line. No game logic lives here.
using System;
using System.Collections.Concurrent;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Godot;

public static class Program
{
    static SceneTree Tree;
    static App App;

    public static void Main()
    {
        Tree = new SceneTree();
        App = new App();
        Tree.CurrentScene = App;
        // App is put under Tree.Root, where other nodes look it up by the path /root/App.
        Tree.Root.AddChild(App);

        // Console.ReadLine blocks, so a background thread feeds lines into this queue while the
        // main loop keeps running frames; CompleteAdding at end of input lets the loop stop once
        // the queue is empty.
        var Commands = new BlockingCollection<string>();
        new Thread(() =>
        {
            string Line;
            while ((Line = Console.ReadLine()) != null) Commands.Add(Line);
            Commands.CompleteAdding();
        }) { IsBackground = true }.Start();

        Console.WriteLine("Commands: frames N, press/release ACTION, key NAME [shift], click PATH, toggle PATH on|off, type PATH TEXT, choose PATH ID, mouse PATH X Y MASK, show, board, quit");
        while (true)
        {
            // A timeout of 0 never waits: a queued command runs at once, otherwise one frame
            // passes, so the game keeps going between commands.
            if (Commands.TryTake(out var Line, 0))
            {
                // Run returns false only for quit.
                if (!Run(Line.Trim())) return;
            }
            else if (Commands.IsCompleted) return;
            else Frames(1);
        }
    }

    static void Frames(int Count)
    {
        var Clock = Stopwatch.StartNew();
        for (int i = 0; i < Count; i++)
        {
            Tree.Iteration();
            // Each frame is timed from the start of the call, not from the frame before, so sleeps
            // do not add up to drift. With integer division, frames end at 16, 33 and 50 ms; a
            // frame that runs late gets no sleep, and the next frames catch up.
            int Wait = (int)((i + 1) * 1000 / 60 - Clock.ElapsedMilliseconds);
            if (Wait > 0) Thread.Sleep(Wait);
        }
    }

    /// <summary>
    /// Each name is found with FindNode inside the node before, starting at /root/App.
    /// </summary>
    static Node Find(string Path)
    {
        // Names are read relative to App, so a path that is empty or only slashes returns App
        // itself.
        Node Node = App;
        foreach (var Name in Path.Split('/', StringSplitOptions.RemoveEmptyEntries))
        {
            // A direct child of that name first, then the first one deeper.
            Node = Node.FindNode(Name, false) ?? Node.FindNode(Name);
            // The loop stops at the first name that is not found. Callers test the result with
            // "is", so a null result skips the command.
            if (Node == null) break;
        }
        if (Node == null) Console.WriteLine("No node at " + Path);
        return Node;
    }

    static bool Run(string Line)
    {
        var Words = Line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Blank lines and lines that start with # do nothing and keep the loop running.
        if (Words.Length == 0 || Words[0].StartsWith("#")) return true;
        // Words are joined with single spaces, so runs of spaces in typed text become one space.
        string Rest(int From) => string.Join(" ", Words.Skip(From));
        switch (Words[0])
        {
            case "quit": return false;
            case "frames": Frames(int.Parse(Words[1])); break;
            case "press": Input.ActionPress(Words[1]); break;
            case "release": Input.ActionRelease(Words[1]); break;
            case "key":
                // Enum.Parse ignores case here, so "r" and "R" give the same key. The key is
                // pushed as a press, and then one frame runs right away.
                Tree.PushInput(new InputEventKey { Pressed = true, Scancode = (uint)Enum.Parse<KeyList>(Words[1], true), Shift = Words.Length > 2 && Words[2] == "shift" });
                Frames(1);
                break;
            case "click":
                if (Find(Words[1]) is BaseButton Button)
                {
                    // A hidden or disabled button is refused, as a user could not click it.
                    if (!Button.IsVisibleInTree() || Button.Disabled) { Console.WriteLine(Words[1] + " cannot be clicked now."); break; }
                    // A toggle button flips its state before "pressed" is emitted, so handlers see
                    // the new state.
                    if (Button.ToggleMode) Button.Pressed = !Button.Pressed;
                    Button.EmitSignal("pressed");
                }
                break;
            case "toggle":
                // Sets the state without emitting any signal; any word but "on" turns it off.
                if (Find(Words[1]) is BaseButton Toggle) Toggle.Pressed = Words[2] == "on";
                break;
            case "type":
                if (Find(Words[1]) is LineEdit Edit)
                {
                    Edit.Text = Rest(2);
                    Edit.EmitSignal("text_changed", Edit.Text);
                }
                break;
            case "choose":
                if (Find(Words[1]) is OptionButton Option)
                {
                    // Words[2] is an item ID; GetItemIndex turns it into the item's position,
                    // which Selected and item_selected use.
                    Option.Selected = Option.GetItemIndex(int.Parse(Words[2]));
                    Option.EmitSignal("item_selected", Option.Selected);
                }
                break;
            case "mouse":
                if (Find(Words[1]) is Control Target)
                {
                    int Mask = int.Parse(Words[4]);
                    var Position = new Vector2(float.Parse(Words[2]), float.Parse(Words[3]));
                    // Mask 0 makes a motion event. Any other mask makes a press of button 1 when
                    // bit 1 is set, else button 2: mask 3 gives button 1, mask 2 gives button 2.
                    InputEventMouse Event = Mask == 0
                        ? new InputEventMouseMotion()
                        : new InputEventMouseButton { Pressed = true, ButtonIndex = (Mask & 1) != 0 ? 1 : 2 };
                    Event.Position = Position;
                    Event.ButtonMask = Mask;
                    Target.EmitSignal("gui_input", Event);
                }
                break;
            case "show": Show(); break;
            case "board": Board(); break;
            default: Console.WriteLine("Unknown command: " + Words[0]); break;
        }
        return true;
    }

    static System.Collections.Generic.IEnumerable<Node> Descendants(Node Parent)
    {
        // Depth first, each parent before its children.
        foreach (Node Child in Parent.GetChildren())
        {
            yield return Child;
            foreach (var Node in Descendants(Child)) yield return Node;
        }
    }

    static void Show()
    {
        foreach (var Node in Descendants(App))
        {
            if (!(Node is Control Control) || !Control.IsVisibleInTree()) continue;
            switch (Node)
            {
                // CheckBox is tested before Button because a CheckBox is also a Button and would
                // otherwise match the Button case.
                case CheckBox Box: Console.WriteLine($"[{(Box.Pressed ? "x" : " ")}] {Box.Name} {Box.Text}"); break;
                case Button Button: Console.WriteLine($"<{Button.Name}> {Button.Text}{(Button.Disabled ? " (disabled)" : "")}"); break;
                // A secret field shows one star per character.
                case LineEdit Edit: Console.WriteLine($"{Edit.Name}: [{(Edit.Secret ? new string('*', Edit.Text.Length) : Edit.Text)}]"); break;
                case Label Label when Label.Text != "": Console.WriteLine($"{Label.Name}: {Label.Text}"); break;
            }
        }
    }

    /// <summary>
    /// The cells the view shows around the player (40 by 23), front over back, the player as @.
    /// </summary>
    static void Board()
    {
        var Field = App.Current;
        // Without layers there is nothing to draw.
        if (Field.Front == null) { Console.WriteLine("No level is being played."); return; }
        // The 40-column window is centred on the player, then clamped to the field. With Width
        // 100: X 5 gives Left 0, and X 90 gives Left 60. A field narrower than 40 gives Left 0.
        int Left = Math.Clamp(Field.Player.X - 20, 0, Math.Max(0, Field.Width - 40));
        int Top = Math.Clamp(Field.Player.Y - 11, 0, Math.Max(0, Field.Height - 23));
        for (int Y = Top; Y < Math.Min(Field.Height, Top + 23); Y++)
        {
            var Row = new System.Text.StringBuilder();
            for (int X = Left; X < Math.Min(Field.Width, Left + 40); X++)
            {
                // Every cell takes 4 characters, so the player's "@" is padded to match.
                if (Field.Player.Alive && X == Field.Player.X && Y == Field.Player.Y) Row.Append("   @");
                else Row.Append($"{(Field.Front[X, Y] != 0 ? Field.Front[X, Y] : Field.Back[X, Y]),4}");
            }
            Console.WriteLine(Row.ToString());
        }
    }
}
