// Stand-in for the Godot 3 engine (C# API), written from the game's calls: canvas items and
// controls as plain objects. Draw calls and viewports render nothing. Not the engine itself.
using System;
using System.Collections.Generic;

namespace Godot
{
    public class CanvasItem : Node
    {
        bool _Visible = true;
        bool DrawRequested;

        public bool Visible
        {
            get { return _Visible; }
            set
            {
                if (_Visible == value) return;
                _Visible = value;
                EmitSignal("visibility_changed");
            }
        }

        public Color Modulate { get; set; } = new Color(1, 1, 1, 1);

        public void Show() { Visible = true; }
        public void Hide() { Visible = false; }

        /// <summary>
        /// True when this item and every canvas item above it are visible.
        /// </summary>
        public bool IsVisibleInTree()
        {
            // The walk here goes on past parents that are not canvas items, up to the root, and a
            // node outside the tree still gives true. Godot stops at the first parent that is not
            // a canvas item and gives false for a node outside the tree.
            for (Node Node = this; Node != null; Node = Node.GetParent())
                if (Node is CanvasItem Item && !Item.Visible) return false;
            return true;
        }

        public void Update() { DrawRequested = true; }

        internal void DrawIfRequested()
        {
            if (!DrawRequested) return;
            DrawRequested = false;
            _Draw();
        }

        public virtual void _Draw() { }
        /// <summary>
        /// Always 1920 by 1080 here, whereas Godot gives the rect of the actual viewport.
        /// </summary>
        public Rect2 GetViewportRect() { return new Rect2(0, 0, 1920, 1080); }
        public void DrawTexture(Texture Texture, Vector2 Position, Color? Modulate = null, Texture NormalMap = null) { }
        public void DrawTextureRectRegion(Texture Texture, Rect2 Rect, Rect2 SourceRect, Color? Modulate = null, bool Transpose = false, Texture NormalMap = null, bool ClipUv = true) { }
    }

    public class Node2D : CanvasItem
    {
        public Vector2 Position { get; set; }
        public Vector2 Scale { get; set; } = new Vector2(1, 1);
        public float RotationDegrees { get; set; }
    }

    public class Sprite : Node2D
    {
        public Texture Texture { get; set; }
        public bool Centered { get; set; } = true;
    }

    public class Theme : Resource { }

    public class Control : CanvasItem
    {
        public Vector2 RectPosition { get; set; }
        public Vector2 RectSize { get; set; }
        public Vector2 RectMinSize { get; set; }
        public Vector2 RectScale { get; set; } = new Vector2(1, 1);
        public Theme Theme { get; set; }
        public int SizeFlagsHorizontal { get; set; } = 1;

        /// <summary>
        /// Focus is not taken here, whereas in Godot the control gets keyboard focus.
        /// </summary>
        public void GrabFocus() { }
    }

    public class Container : Control { }
    public class BoxContainer : Container { }
    public class VBoxContainer : BoxContainer { }
    public class HBoxContainer : BoxContainer { }
    public class GridContainer : Container { }
    public class PanelContainer : Container { }
    public class CenterContainer : Container { }

    public class ScrollContainer : Container
    {
        public int ScrollHorizontal { get; set; }
        public int ScrollVertical { get; set; }
    }

    public class Label : Control
    {
        public string Text { get; set; } = "";
    }

    public class TextureRect : Control
    {
        public Texture Texture { get; set; }
    }

    public class ColorRect : Control
    {
        public Color Color { get; set; } = new Color(1, 1, 1, 1);
    }

    public class BaseButton : Control
    {
        bool _Pressed;

        public bool Disabled { get; set; }
        public bool ToggleMode { get; set; }

        /// <summary>
        /// Setting a new state emits toggled, as the engine does.
        /// </summary>
        public bool Pressed
        {
            get { return _Pressed; }
            set
            {
                // Godot 3 ignores this setter on a button without toggle mode, but here the state
                // is stored and toggled is emitted for any button.
                if (_Pressed == value) return;
                _Pressed = value;
                EmitSignal("toggled", value);
            }
        }
    }

    public class Button : BaseButton
    {
        public string Text { get; set; } = "";
        public Texture Icon { get; set; }
    }

    public class CheckBox : Button
    {
        public CheckBox() { ToggleMode = true; }
    }

    public class OptionButton : Button
    {
        readonly List<(string Text, int Id)> Items = new List<(string, int)>();

        /// <summary>
        /// Setting Selected here leaves Text unchanged, whereas Godot also shows the selected
        /// item's text.
        /// </summary>
        public int Selected { get; set; } = -1;

        public void AddItem(string Label, int Id = -1)
        {
            Items.Add((Label, Id == -1 ? Items.Count : Id));
            if (Selected == -1) Selected = 0;
        }

        public int GetItemIndex(int Id) { return Items.FindIndex(I => I.Id == Id); }
        public int GetSelectedId() { return Selected >= 0 && Selected < Items.Count ? Items[Selected].Id : -1; }
    }

    public class LineEdit : Control
    {
        public string Text { get; set; } = "";
        public bool Secret { get; set; }
        public void Clear() { Text = ""; }
    }

    public class Viewport : Node
    {
        public enum UsageEnum { Usage2d, Usage2dNoSampling, Usage3d, Usage3dNoEffects }
        public enum UpdateMode { Disabled, Once, WhenVisible, Always }

        public Vector2 Size { get; set; }
        public UsageEnum Usage { get; set; }
        public UpdateMode RenderTargetUpdateMode { get; set; }
        public bool TransparentBg { get; set; }
        public bool RenderTargetVFlip { get; set; }

        /// <summary>
        /// Nothing is rendered: the capture is a blank image of the viewport's size.
        /// </summary>
        public ViewportTexture GetTexture() { return new ViewportTexture(this); }
    }

    public class ViewportTexture : Texture
    {
        readonly Viewport Viewport;
        internal ViewportTexture(Viewport Viewport) { this.Viewport = Viewport; }

        public override Image GetData()
        {
            var Result = new Image();
            Result.Create(Math.Max(1, (int)Viewport.Size.x), Math.Max(1, (int)Viewport.Size.y), false, Image.Format.Rgba8);
            return Result;
        }
    }

    public class TileSet : Resource
    {
        readonly Dictionary<int, Texture> Textures = new Dictionary<int, Texture>();
        public void CreateTile(int Id) { Textures[Id] = null; }
        public void TileSetTexture(int Id, Texture Texture) { Textures[Id] = Texture; }
        public Texture TileGetTexture(int Id) { return Textures.TryGetValue(Id, out var Texture) ? Texture : null; }
    }

    public class TileMap : Node2D
    {
        public const int InvalidCell = -1;
        readonly Dictionary<(int, int), int> Cells = new Dictionary<(int, int), int>();

        public TileSet TileSet { get; set; }

        public void SetCell(int X, int Y, int Tile, bool FlipX = false, bool FlipY = false, bool Transpose = false)
        {
            // The flip and transpose arguments are not stored here, unlike in Godot.
            if (Tile == InvalidCell) Cells.Remove((X, Y)); else Cells[(X, Y)] = Tile;
        }

        public int GetCell(int X, int Y) { return Cells.TryGetValue((X, Y), out var Tile) ? Tile : InvalidCell; }
        public void Clear() { Cells.Clear(); }
    }

    /// <summary>
    /// A tween sets each property's final value when its time is up and then emits
    /// tween_completed.
    /// </summary>
    public class Tween : Node
    {
        public enum TransitionType { Linear, Sine, Quint, Quart, Quad, Expo, Elastic, Cubic, Circ, Bounce, Back }
        public enum EaseType { In, Out, InOut, OutIn }

        class Step
        {
            public Object Target;
            public string Property;
            public object Final;
            public float Time;
        }

        readonly List<Step> Steps = new List<Step>();
        bool Active;

        public bool InterpolateProperty(Object Object, NodePath Property, object InitialVal, object FinalVal, float Duration, TransitionType TransType = TransitionType.Linear, EaseType EaseType = EaseType.InOut, float Delay = 0)
        {
            // Only the final value is kept: the start value, transition and easing are dropped,
            // whereas Godot animates through them.
            Steps.Add(new Step { Target = Object, Property = Property.Path, Final = FinalVal, Time = Duration + Delay });
            return true;
        }

        public bool Start() { Active = true; return true; }
        public bool RemoveAll() { Steps.Clear(); return true; }

        internal void Advance(float Delta)
        {
            if (!Active) return;
            foreach (var Step in Steps.ToArray())
            {
                Step.Time -= Delta;
                if (Step.Time > 0) continue;
                Steps.Remove(Step);
                Step.Target.Set(Step.Property, Step.Final);
                EmitSignal("tween_completed", Step.Target, new NodePath(Step.Property));
            }
        }
    }

    public class AudioStream : Resource { }

    /// <summary>
    /// Keeps its state and plays nothing.
    /// </summary>
    public class AudioStreamPlayer : Node
    {
        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;
        public bool Playing { get; private set; }
        public void Play(float FromPosition = 0) { Playing = true; }
        public void Stop() { Playing = false; }
    }

    public class AudioStreamPlayer2D : Node2D
    {
        public AudioStream Stream { get; set; }
        public float VolumeDb { get; set; }
        public float PitchScale { get; set; } = 1;
        public bool Playing { get; private set; }
        public void Play(float FromPosition = 0) { Playing = true; }
        public void Stop() { Playing = false; }
    }
}
