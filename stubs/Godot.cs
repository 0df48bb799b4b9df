// A plain stand-in for the Godot 4 engine, which can't be had here: only the members the scripts
// in src/ call, plus a few host-side ones (Step, Resources, Axes, Radius) that example/ needs to
// do the engine's part. No renderer, no physics engine, no interpolation curves.
global using Vector2 = System.Numerics.Vector2;
global using Vector3 = System.Numerics.Vector3;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace Godot;

public class ExportAttribute : Attribute { }

public readonly record struct Color(float R, float G, float B);
public readonly record struct Rect2(Vector2 Position, Vector2 Size)
{
	public Vector2 GetCenter() => Position + Size / 2;
}
// Rotation is about Y only: the basis is a yaw angle.
public readonly record struct Basis(float Yaw)
{
	public Vector3 Z => new(MathF.Sin(Yaw), 0, MathF.Cos(Yaw));
}
public readonly record struct Transform3D(Basis Basis, Vector3 Origin);
public readonly record struct Callable(Action Call)
{
	public static Callable From(Action action) => new(action);
}

public static class Colors
{
	public static readonly Color Red = new(1, 0, 0), White = new(1, 1, 1);
}

public static class Mathf
{
	public static float Cos(float s) => MathF.Cos(s);
	public static float Sin(float s) => MathF.Sin(s);
	public static double Ceil(double s) => Math.Ceiling(s);
	public static double Max(double a, double b) => Math.Max(a, b);
}

public static class VectorExtensions
{
	public static float DistanceTo(this Vector2 from, Vector2 to) => Vector2.Distance(from, to);
	public static float AngleToPoint(this Vector2 from, Vector2 to) => MathF.Atan2(to.Y - from.Y, to.X - from.X);
	public static Vector3 Lerp(this Vector3 from, Vector3 to, float weight) => Vector3.Lerp(from, to, weight);
}

public static class GD
{
	public static readonly Dictionary<string, object> Resources = new();
	public static T Load<T>(string path) where T : class => (T)Resources[path];
	public static void Print(string what) => Console.WriteLine(what);
}

// Runs on the virtual clock that SceneTree.Step advances; Unix time starts at the real time of the start.
public static class Time
{
	internal static double Clock;
	static readonly double Start = DateTimeOffset.UtcNow.ToUnixTimeMilliseconds() / 1000.0;
	public static ulong GetTicksMsec() => (ulong)(Clock * 1000);
	public static double GetUnixTimeFromSystem() => Start + Clock;
}

public enum JoyAxis { LeftX, LeftY }

public static class Input
{
	internal static readonly HashSet<string> Pressed = new();
	internal static Vector2 Mouse;
	// Gamepad 0's axes; it counts as connected once any is set.
	public static readonly Dictionary<JoyAxis, float> Axes = new();
	public static bool IsActionPressed(string action) => Pressed.Contains(action);
	public static List<int> GetConnectedJoypads() => Axes.Count > 0 ? [0] : [];
	public static float GetJoyAxis(int device, JoyAxis axis) => Axes.GetValueOrDefault(axis);
	public static void WarpMouse(Vector2 position) => Mouse = position;
	public static void ParseInputEvent(InputEvent @event)
	{
		if (@event is InputEventAction action)
		{
			if (action.Pressed) Pressed.Add(action.Action); else Pressed.Remove(action.Action);
		}
		// Every node gets the event at once, in tree order, and none can stop it, whereas Godot
		// routes input through its event pipeline and lets a handler mark it handled.
		foreach (var node in SceneTree.Instance.Root.All().ToList()) node._UnhandledInput(@event);
	}
}

public class GodotObject
{
	readonly Dictionary<string, object> _properties = new();
	/// <summary>
	/// These only keep values in a table and never touch the object's real fields or properties,
	/// unlike Godot, where Set and Get change and read the actual property; a name never set gives
	/// null.
	/// </summary>
	public void Set(string property, object value) => _properties[property] = value;
	public object Get(string property) => _properties.GetValueOrDefault(property);
	public object Call(string method, params object[] args) => GetType()
		.GetMethod(method, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance)
		.Invoke(this, BindingFlags.DoNotWrapExceptions, null, args, null);
}

public class InputEvent : GodotObject
{
	public virtual bool IsPressed() => false;
	public virtual bool IsActionPressed(string action) => false;
	public virtual string AsText() => "";
}

public class InputEventAction : InputEvent
{
	public string Action = "";
	public bool Pressed;
	public override bool IsPressed() => Pressed;
	public override bool IsActionPressed(string action) => Pressed && action == Action;
	public override string AsText() => Action;
}

// Host-side: a scene is built by a function, since scene files are not written.
public record PackedScene(Func<Node> Instantiate);

public class Tween : GodotObject
{
	public enum TransitionType { Back, Elastic }
	public enum EaseType { Out }
	readonly Queue<(double Duration, Action Run)> _steps = new();
	double _time;

	// A property step sets its final value when its time is up.
	public Tween TweenProperty(GodotObject target, string property, object finalValue, double duration)
	{
		_steps.Enqueue((duration, () => target.Set(property, finalValue)));
		return this;
	}
	public Tween TweenCallback(Callable callback)
	{
		_steps.Enqueue((0, callback.Call));
		return this;
	}
	/// <summary>
	/// Transition and ease are ignored here, while Godot uses them to shape the interpolation.
	/// </summary>
	public Tween SetTrans(TransitionType trans) => this;
	public Tween SetEase(EaseType ease) => this;

	internal bool Step(double delta)
	{
		_time += delta;
		while (_steps.TryPeek(out var step) && step.Duration <= _time)
		{
			_time -= _steps.Dequeue().Duration;
			step.Run();
		}
		return _steps.Count > 0;
	}
}

public class SceneTree
{
	public static SceneTree Instance;
	public readonly Node Root = new() { Name = "root" };
	public Node CurrentScene;
	readonly List<Tween> _tweens = new();
	internal readonly List<Node> Freed = new();

	// A new tree starts the clock and the input afresh.
	public SceneTree()
	{
		Instance = this;
		Time.Clock = 0;
		Input.Pressed.Clear();
		Input.Axes.Clear();
		Input.Mouse = default;
	}

	public Tween CreateTween()
	{
		var tween = new Tween();
		_tweens.Add(tween);
		return tween;
	}

	public void ChangeSceneToPacked(PackedScene scene)
	{
		Root.Children.Remove(CurrentScene);
		Root.AddChild(CurrentScene = scene.Instantiate());
		// Ready runs in reverse preorder, so later siblings get it before earlier ones; Godot
		// readies children in order before their parent.
		foreach (var node in CurrentScene.All().Reverse()) node._Ready();
	}

	public void Step(double delta)
	{
		Time.Clock += delta;
		var nodes = Root.All().ToList();
		nodes.ForEach(node => node._PhysicsProcess(delta));
		nodes.ForEach(node => node._Process(delta));
		_tweens.RemoveAll(tween => !tween.Step(delta));
		Freed.ForEach(node => node.Parent?.Children.Remove(node));
		Freed.Clear();
	}
}

public class Node : GodotObject
{
	public string Name = "";
	public Node Parent;
	public readonly List<Node> Children = new();

	public virtual void _Ready() { }
	public virtual void _Process(double delta) { }
	public virtual void _PhysicsProcess(double delta) { }
	public virtual void _UnhandledInput(InputEvent @event) { }

	public IEnumerable<Node> All() => Children.SelectMany(child => child.All()).Prepend(this);
	public SceneTree GetTree() => SceneTree.Instance;
	public void QueueFree() => GetTree().Freed.Add(this);
	public T GetParent<T>() where T : class => (T)(object)Parent;

	public void AddChild(Node node)
	{
		node.Parent = this;
		Children.Add(node);
	}

	// Resolves a/b, ./x, ../x and /root/...; null where there is no such node.
	public T GetNode<T>(string path) where T : class
	{
		var absolute = path.StartsWith("/root/");
		var node = absolute ? GetTree().Root : this;
		foreach (var name in (absolute ? path[6..] : path).Split('/'))
			node = name switch { "." => node, ".." => node?.Parent, _ => node?.Children.FirstOrDefault(child => child.Name == name) };
		return (T)(object)node;
	}
}

public class CanvasLayer : Node { }

public class CanvasItem : Node
{
	protected Vector2 Origin => (Parent as Control)?.GlobalPosition ?? Vector2.Zero;
	public Vector2 GetGlobalMousePosition() => Input.Mouse;
}

public class Control : CanvasItem
{
	public Vector2 Position, Size;
	public Vector2 GlobalPosition => Origin + Position;
	public Rect2 GetRect() => new(Position, Size);
	public Rect2 GetGlobalRect() => new(GlobalPosition, Size);
}

public class RichTextLabel : Control
{
	public string Text = "";
}

public class Node2D : CanvasItem
{
	public Vector2 Position;
	public Vector2 GlobalPosition { get => Origin + Position; set => Position = value - Origin; }
}

public class Sprite2D : Node2D { }

public class Node3D : Node
{
	public Vector3 Position;
	float _yaw;
	public Transform3D Transform => new(new Basis(_yaw), Position);
	// The scene root is not transformed.
	public Transform3D GlobalTransform => Transform;
	public void RotateY(float angle) => _yaw += angle;
	// Turns -Basis.Z toward the target, in the XZ plane.
	public void LookAt(Vector3 target) => _yaw = MathF.Atan2(Position.X - target.X, Position.Z - target.Z);
}

public class Camera3D : Node3D { }

public class StaticBody3D : Node3D
{
	public float Radius = 1;
}

public class KinematicCollision3D { }

public class CharacterBody3D : Node3D
{
	// Moves unless the move would end inside a StaticBody3D's sphere.
	public KinematicCollision3D MoveAndCollide(Vector3 motion)
	{
		var to = Position + motion;
		if (GetTree().Root.All().OfType<StaticBody3D>().Any(body => Vector3.Distance(body.Position, to) < body.Radius))
			return new();
		Position = to;
		return null;
	}
}
