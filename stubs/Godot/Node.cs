// Stand-in for the Godot 3 engine (C# API), written from the game's calls: the node tree, its
// ready order, paths and deferred frees, and the main loop that drives frames. Not the engine.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Godot
{
    public class NodePath
    {
        public readonly string Path;
        public NodePath(string Path = "") { this.Path = Path; }
        public static implicit operator NodePath(string Path) { return new NodePath(Path); }
        public override string ToString() { return Path; }
    }

    public class Node : Object
    {
        static int AutoNameCounter;

        string _Name = "";
        internal Node Parent;
        internal readonly List<Node> Children = new List<Node>();
        internal SceneTree Tree;
        internal bool IsFreed;
        bool ReadyDone;
        bool QueuedForDeletion;
        internal bool ProcessUnhandledKeyInput = true;

        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        public virtual void _Ready() { }
        public virtual void _Process(float delta) { }
        public virtual void _PhysicsProcess(float delta) { }
        public virtual void _UnhandledKeyInput(InputEventKey @event) { }

        public void AddChild(Node Child, bool LegibleUniqueName = false)
        {
            // A child that already has a parent is moved silently here, whereas Godot 3 prints an
            // error and does not add it.
            if (Child.Parent != null) Child.Parent.RemoveChild(Child);
            if (string.IsNullOrEmpty(Child.Name) || Children.Any(C => C.Name == Child.Name))
                Child.Name = "@" + Child.GetType().Name + "@" + (++AutoNameCounter);
            Child.Parent = this;
            Children.Add(Child);
            if (Tree != null)
            {
                // No enter-tree callback or tree_entered signal is raised in this stub, unlike
                // Godot.
                Child.Enter(Tree);
                Child.ReadyAll();
            }
        }

        public void RemoveChild(Node Child)
        {
            Children.Remove(Child);
            Child.Parent = null;
            Child.Leave();
        }

        void Enter(SceneTree NewTree)
        {
            Tree = NewTree;
            foreach (var Child in Children.ToList()) Child.Enter(NewTree);
        }

        void Leave()
        {
            Tree = null;
            foreach (var Child in Children) Child.Leave();
        }

        /// <summary>
        /// Children become ready before their parent, once per node.
        /// </summary>
        void ReadyAll()
        {
            foreach (var Child in Children.ToList()) Child.ReadyAll();
            if (!ReadyDone && Tree != null)
            {
                ReadyDone = true;
                _Ready();
            }
        }

        internal void EnterAsRoot(SceneTree NewTree)
        {
            Enter(NewTree);
            ReadyAll();
        }

        public Node GetParent() { return Parent; }
        public SceneTree GetTree() { return Tree; }
        public bool IsInsideTree() { return Tree != null; }
        public T GetChild<T>(int Index) where T : class { return Children[Index] as T; }
        public bool IsQueuedForDeletion() { return QueuedForDeletion; }

        public Collections.Array GetChildren()
        {
            var Result = new Collections.Array();
            foreach (var Child in Children) Result.Add(Child);
            return Result;
        }

        Node GetNodeOrNull(NodePath Path)
        {
            string Text = Path.Path;
            Node Current = this;
            if (Text.StartsWith("/"))
            {
                if (Tree == null) return null;
                Current = Tree.Root;
                var Parts = Text.Split('/', StringSplitOptions.RemoveEmptyEntries);
                if (Parts.Length == 0 || Parts[0] != Current.Name) return null;
                Text = string.Join("/", Parts.Skip(1));
            }
            foreach (var Part in Text.Split('/', StringSplitOptions.RemoveEmptyEntries))
            {
                if (Part == ".") continue;
                Current = Part == ".." ? Current.Parent : Current.Children.FirstOrDefault(C => C.Name == Part);
                if (Current == null) return null;
            }
            return Current;
        }

        public Node GetNode(NodePath Path)
        {
            var Result = GetNodeOrNull(Path);
            if (Result == null) GD.PrintErr($"Node not found: {Path} (from {Name}).");
            return Result;
        }

        public T GetNode<T>(NodePath Path) where T : class
        {
            return (T)(object)GetNode(Path);
        }

        /// <summary>
        /// Finds a descendant by name, depth first (the engine's "owned" filter does not apply to
        /// nodes made in code, so it is not used here).
        /// </summary>
        public Node FindNode(string Mask, bool Recursive = true, bool Owned = true)
        {
            // The mask is matched exactly here; Godot also accepts * and ? wildcards.
            foreach (var Child in Children)
            {
                if (Child.Name == Mask) return Child;
                var Found = Recursive ? Child.FindNode(Mask, true, Owned) : null;
                if (Found != null) return Found;
            }
            return null;
        }

        /// <summary>
        /// The node leaves the tree at the end of the frame.
        /// </summary>
        public void QueueFree()
        {
            if (QueuedForDeletion) return;
            QueuedForDeletion = true;
            if (Tree != null) Tree.FreeQueue.Add(this);
            else Free();
        }

        internal void Free()
        {
            if (Parent != null) Parent.RemoveChild(this);
            // Free only unlinks the node and flags it and its subtree, where Godot deletes the
            // objects.
            MarkFreed();
        }

        void MarkFreed()
        {
            IsFreed = true;
            foreach (var Child in Children) Child.MarkFreed();
        }

        public void SetProcessUnhandledKeyInput(bool Enable) { ProcessUnhandledKeyInput = Enable; }

        internal IEnumerable<Node> Descendants()
        {
            yield return this;
            foreach (var Child in Children.ToList())
                foreach (var Node in Child.Descendants()) yield return Node;
        }
    }

    public class MainLoop : Object { }

    /// <summary>
    /// The main loop. Each Iteration is one frame: queued input, physics and process callbacks,
    /// tweens, finished HTTP replies and posted continuations, frees, draws, then frame_post_draw.
    /// </summary>
    public class SceneTree : MainLoop
    {
        class LoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback Callback, object State) { SceneTree.Post(() => Callback(State)); }
            public override void Send(SendOrPostCallback Callback, object State) { Callback(State); }
        }

        public const float FRAME_TIME = 1f / 60f;

        public Viewport Root { get; }
        public Node CurrentScene { get; set; }
        internal readonly List<Node> FreeQueue = new List<Node>();
        readonly Queue<InputEvent> InputQueue = new Queue<InputEvent>();
        static readonly Queue<Action> Posted = new Queue<Action>();
        bool InputHandled;

        public SceneTree()
        {
            Root = new Viewport { Name = "root" };
            Engine.MainLoop = this;
            lock (Posted) Posted.Clear();
            VisualServer.Singleton.OneShots.Clear();
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            Root.EnterAsRoot(this);
        }

        /// <summary>
        /// Queues work for the main loop; safe from any thread.
        /// </summary>
        public static void Post(Action Work)
        {
            lock (Posted) Posted.Enqueue(Work);
        }

        public void SetInputAsHandled() { InputHandled = true; }
        public void PushInput(InputEvent Event) { InputQueue.Enqueue(Event); }

        public void Iteration(float Delta = FRAME_TIME)
        {
            SynchronizationContext.SetSynchronizationContext(new LoopContext());
            while (InputQueue.Count > 0) DeliverInput(InputQueue.Dequeue());
            // Physics callbacks run once per Iteration with the given Delta, rather than at
            // Godot's fixed physics rate.
            foreach (var Node in Root.Descendants().ToList()) if (!Node.IsFreed) Node._PhysicsProcess(Delta);
            foreach (var Node in Root.Descendants().ToList()) if (!Node.IsFreed) Node._Process(Delta);
            foreach (var Tween in Root.Descendants().OfType<Tween>().ToList()) Tween.Advance(Delta);
            RunPosted();
            foreach (var Node in FreeQueue.ToList()) Node.Free();
            FreeQueue.Clear();
            foreach (var Item in Root.Descendants().OfType<CanvasItem>().ToList()) Item.DrawIfRequested();
            VisualServer.Singleton.EmitSignal("frame_post_draw");
            RunPosted();
        }

        void RunPosted()
        {
            while (true)
            {
                Action Work;
                lock (Posted)
                {
                    if (Posted.Count == 0) return;
                    Work = Posted.Dequeue();
                }
                Work();
            }
        }

        void DeliverInput(InputEvent Event)
        {
            if (Event is InputEventAction Action)
            {
                if (Action.Pressed) Input.ActionPress(Action.Action); else Input.ActionRelease(Action.Action);
                return;
            }
            // Only action and key events are delivered here; mouse and other events are dropped,
            // whereas Godot also passes events to _Input and _UnhandledInput.
            if (!(Event is InputEventKey Key)) return;
            InputHandled = false;
            var Nodes = Root.Descendants().ToList();
            Nodes.Reverse();
            foreach (var Node in Nodes)
            {
                if (Node.IsFreed || !Node.ProcessUnhandledKeyInput) continue;
                Node._UnhandledKeyInput(Key);
                if (InputHandled) break;
            }
        }
    }

    public static class Engine
    {
        internal static MainLoop MainLoop;
        public static MainLoop GetMainLoop() { return MainLoop; }
        /// <summary>
        /// Always 60 in this stub; Godot returns the measured frame rate.
        /// </summary>
        public static float GetFramesPerSecond() { return 60; }
    }

    public static class VisualServer
    {
        public static readonly Object Singleton = new Object();
    }
}
