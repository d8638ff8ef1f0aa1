// Stand-in for the Godot 3 engine (C# API), written from the game's calls: objects, signals by
// name with bound arguments, and awaiting a signal. Not the engine itself.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Godot
{
    [AttributeUsage(AttributeTargets.Delegate)]
    public class SignalAttribute : Attribute { }

    public enum Error { Ok = 0, Failed = 1, ParseError = 43 }

    public class Object
    {
        class Connection
        {
            public Object Target;
            public string Method;
            public Collections.Array Binds;
        }

        readonly Dictionary<string, List<Connection>> Connections = new Dictionary<string, List<Connection>>();
        readonly Dictionary<string, object> Meta = new Dictionary<string, object>();
        internal readonly Dictionary<string, List<Action<object[]>>> OneShots = new Dictionary<string, List<Action<object[]>>>();

        public Error Connect(string Signal, Object Target, string Method, Collections.Array Binds = null, uint Flags = 0)
        {
            if (!Connections.TryGetValue(Signal, out var List)) Connections[Signal] = List = new List<Connection>();
            if (List.Any(C => C.Target == Target && C.Method == Method))
            {
                GD.PrintErr($"Signal '{Signal}' is already connected to '{Method}'.");
                return Error.Failed;
            }
            // Flags are ignored, so deferred and one-shot connections are called at once and on
            // every emit; Godot honours them.
            List.Add(new Connection { Target = Target, Method = Method, Binds = Binds ?? new Collections.Array() });
            return Error.Ok;
        }

        public void Disconnect(string Signal, Object Target, string Method)
        {
            // Disconnecting a pair that is not connected does nothing here; Godot prints an error.
            if (Connections.TryGetValue(Signal, out var List)) List.RemoveAll(C => C.Target == Target && C.Method == Method);
        }

        /// <summary>
        /// Calls each connected method by name with the emitted arguments followed by the bound
        /// ones, converted to the parameter types; then resumes whatever awaits the signal.
        /// </summary>
        public void EmitSignal(string Signal, params object[] Args)
        {
            Args = Args ?? new object[] { null };
            if (Connections.TryGetValue(Signal, out var List))
            {
                foreach (var C in List.ToList())
                {
                    if (C.Target is Node N && N.IsFreed) continue;
                    C.Target.CallWithArguments(C.Method, Args.Concat(C.Binds).ToArray());
                }
            }
            if (OneShots.TryGetValue(Signal, out var Waiting) && Waiting.Count > 0)
            {
                OneShots[Signal] = new List<Action<object[]>>();
                foreach (var Resume in Waiting) Resume(Args);
            }
        }

        internal object CallWithArguments(string Method, object[] Args)
        {
            var Candidates = GetType().GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)
                .Where(M => M.Name == Method && M.GetParameters().Length == Args.Length).ToList();
            if (Candidates.Count == 0)
            {
                GD.PrintErr($"Method '{Method}' with {Args.Length} arguments not found in {GetType().Name}.");
                return null;
            }
            var Info = Candidates[0];
            var Parameters = Info.GetParameters();
            var Converted = new object[Args.Length];
            for (int i = 0; i < Args.Length; i++) Converted[i] = ConvertTo(Args[i], Parameters[i].ParameterType);
            try
            {
                return Info.Invoke(this, Converted);
            }
            catch (TargetInvocationException Exception)
            {
                ExceptionDispatch(Exception.InnerException);
                return null;
            }
        }

        static void ExceptionDispatch(Exception Inner)
        {
            System.Runtime.ExceptionServices.ExceptionDispatchInfo.Capture(Inner).Throw();
        }

        internal static object ConvertTo(object Value, Type Type)
        {
            if (Value == null || Type.IsInstanceOfType(Value)) return Value;
            if (Type.IsEnum) return Enum.ToObject(Type, Convert.ToInt64(Value));
            if (Value is IConvertible && typeof(IConvertible).IsAssignableFrom(Type)) return Convert.ChangeType(Value, Type, System.Globalization.CultureInfo.InvariantCulture);
            return Value;
        }

        /// <summary>
        /// Sets a property by its engine name (snake_case, or "property:component" for a colour's
        /// alpha); names with no C# property are kept as metadata.
        /// </summary>
        public void Set(string Property, object Value)
        {
            string[] Parts = Property.Split(':');
            var Info = GetType().GetProperty(PascalCase(Parts[0]));
            if (Info == null)
            {
                // An unknown property is kept as metadata in this stub, whereas Godot ignores a
                // set to a property the object lacks.
                Meta[Property] = Value;
                return;
            }
            if (Parts.Length > 1 && Info.GetValue(this) is Color Color)
            {
                float Component = Convert.ToSingle(Value);
                switch (Parts[1])
                {
                    case "r": Color.r = Component; break;
                    case "g": Color.g = Component; break;
                    case "b": Color.b = Component; break;
                    default: Color.a = Component; break;
                }
                Value = Color;
            }
            Info.SetValue(this, ConvertTo(Value, Info.PropertyType));
        }

        static string PascalCase(string Name)
        {
            return string.Concat(Name.Split('_').Where(P => P.Length > 0).Select(P => char.ToUpperInvariant(P[0]) + P.Substring(1)));
        }

        public SignalAwaiter ToSignal(Object Source, string Signal)
        {
            return new SignalAwaiter(Source, Signal);
        }
    }

    /// <summary>
    /// Awaitable that resumes on the main loop once the source emits the signal.
    /// </summary>
    public class SignalAwaiter : INotifyCompletion
    {
        readonly Object Source;
        readonly string Signal;
        object[] Result;
        bool Done;

        public SignalAwaiter(Object Source, string Signal)
        {
            this.Source = Source;
            this.Signal = Signal;
        }

        public SignalAwaiter GetAwaiter() { return this; }
        public bool IsCompleted => Done;
        public object[] GetResult() { return Result; }

        public void OnCompleted(Action Continuation)
        {
            if (!Source.OneShots.TryGetValue(Signal, out var List)) Source.OneShots[Signal] = List = new List<Action<object[]>>();
            List.Add(Args =>
            {
                Result = Args;
                Done = true;
                SceneTree.Post(Continuation);
            });
        }
    }

    public class Resource : Object { }
}
