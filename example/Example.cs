// The engine's part: builds in code the scenes the scripts expect, then plays them from the
// commands read on standard input, printing a status line after each.
using Godot;
using System;
using System.Globalization;
using System.Linq;

/// <summary>
/// Build names a node and attaches its children, and BuildGame uses it to assemble the game scene
/// whose node names Status and the tests look up by path. Start registers two scene paths in
/// GD.Resources for GD.Load and opens the title screen on a fresh tree. Run matches one input line
/// against list patterns, runs the chosen action on that tree, and answers with Status, or with a
/// can't-read line when no pattern fits.
/// </summary>
public static class Example
{
	/// <summary>
	/// Returns the node as its own type, so fields set in an initializer stay reachable and nested
	/// calls mirror the tree they build; children are attached in argument order.
	/// </summary>
	static T Build<T>(T node, string name, params Node[] children) where T : Node
	{
		node.Name = name;
		foreach (var child in children) node.AddChild(child);
		return node;
	}

	static Node BuildGame()
	{
		// The joystick is built first because PlayerInput holds it and it also sits under
		// UiLayer/gamecontrols; the names given here are the paths Status and the tests look up.
		var joystick = Build(new Joystick { Position = new(50, 400), Size = new(300, 300) }, "joystick",
			Build(new Knob { Position = new(150, 150) }, "knob"));
		var player = Build(new PlayerInput { JoystickLeft = joystick, velocityDampen = 0.1f }, "PlayerContainer",
			Build(new Player(), "player"));
		return Build(new Node3D(), "game", player,
			Build(new FollowCamera { target = player, damping = 0.1f, offset = new(0, 10, 10) }, "camera"),
			Build(new Bubble(), "bubble"), Build(new Bubble(), "bubble2"),
			Build(new StaticBody3D { Position = new(0, 0, -50), Radius = 5 }, "wall"),
			Build(new CanvasLayer(), "UiLayer", Build(new Control(), "gamecontrols",
				Build(new RichTextLabel(), "timer"), joystick)));
	}

	public static SceneTree Start()
	{
		CultureInfo.DefaultThreadCurrentCulture = CultureInfo.InvariantCulture;
		GD.Resources["res://scenes/game.tscn"] = new PackedScene(BuildGame);
		GD.Resources["res://scenes/splitscreen.tscn"] = new PackedScene(() => new Node { Name = "splitscreen" });
		var tree = new SceneTree();
		tree.ChangeSceneToPacked(new PackedScene(() => Build(new TitleScreen(), "TitleScreen")));
		return tree;
	}

	public static string Run(SceneTree tree, string line)
	{
		var scene = tree.CurrentScene;
		// A call line hands each extra path to the method as its own argument: "call bubble
		// OnBodyEntered wall" invokes OnBodyEntered(wall) on bubble, and any path that names no
		// node leaves the line unread.
		Action command = line.Split(' ', StringSplitOptions.RemoveEmptyEntries) switch
		{
			[var verb and ("press" or "release"), var action] => () =>
				Input.ParseInputEvent(new InputEventAction { Action = action, Pressed = verb == "press" }),
			["stick", var x, var y] when float.TryParse(x, out var joyX) && float.TryParse(y, out var joyY) => () =>
			{
				Input.Axes[JoyAxis.LeftX] = joyX;
				Input.Axes[JoyAxis.LeftY] = joyY;
			},
			["mouse", var x, var y] when float.TryParse(x, out var mouseX) && float.TryParse(y, out var mouseY) => () =>
				Input.WarpMouse(new(mouseX, mouseY)),
			["call", var path, var method, .. var args] when scene.GetNode<Node>(path) is { } node
				&& args.Select(scene.GetNode<Node>).ToArray() is var nodes && !nodes.Contains(null) => () =>
				node.Call(method, nodes),
			["wait", var seconds] when double.TryParse(seconds, out var time) => () =>
			{
				// Time passes in 1/60 s steps: "wait 0.5" gives 30 steps, "wait 0.0167" rounds to
				// one.
				for (var i = 0; i < Math.Round(time * 60); i++) tree.Step(1 / 60.0);
			},
			_ => null,
		};
		if (command == null) return $"can't read: {line}";
		command();
		return Status(tree.CurrentScene);
	}

	static string Status(Node scene)
	{
		// A scene without PlayerContainer, such as the title or split-screen one, reports only its
		// name.
		if (scene.GetNode<PlayerInput>("PlayerContainer") is not { } player) return $"scene={scene.Name}";
		var facing = -player.Transform.Basis.Z;
		var knob = scene.GetNode<Knob>("UiLayer/gamecontrols/joystick/knob").GlobalPosition;
		var camera = scene.GetNode<Camera3D>("camera").Position;
		return $"scene={scene.Name} player=({player.Position.X:F2}, {player.Position.Z:F2}) facing=({facing.X:F2}, {facing.Z:F2}) "
			+ $"timer={scene.GetNode<RichTextLabel>("UiLayer/gamecontrols/timer").Text} knob=({knob.X:F2}, {knob.Y:F2}) "
			+ $"camera=({camera.X:F2}, {camera.Y:F2}, {camera.Z:F2}) bubbles={scene.All().OfType<Bubble>().Count()}";
	}

	static void Main()
	{
		var tree = Start();
		for (string line; (line = Console.ReadLine()) != null;) Console.WriteLine(Run(tree, line));
	}
}
