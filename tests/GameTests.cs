/*
 * Each test drives a freshly started example tree with the same command lines the console loop
 * reads, then checks the returned status line or the player's fields. Run keeps only the last
 * status, and Read pulls one parenthesised number pair out of it.
 */
using Godot;
using System;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Text.RegularExpressions;
using Xunit;

// The stand-in's input and clock are static, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class GameTests
{
	/// <summary>
	/// xUnit makes a new instance per test, and the SceneTree constructor resets the static clock
	/// and input, so each test starts from the title screen at time zero.
	/// </summary>
	readonly SceneTree _tree = Example.Start();

	string Run(params string[] lines) => lines.Aggregate("", (_, line) => Example.Run(_tree, line));

	/// <summary>
	/// "player=(0.00, -12.34)" with key player gives [0, -12.34]; when the key is absent the group
	/// is empty and float.Parse throws.
	/// </summary>
	static float[] Read(string status, string key) =>
		Regex.Match(status, key + @"=\(([^)]*)\)").Groups[1].Value.Split(", ").Select(float.Parse).ToArray();

	Player Player => _tree.CurrentScene.GetNode<Player>("PlayerContainer/player");

	const string Knob = "call UiLayer/gamecontrols/joystick/knob ";

	[Theory]
	[InlineData("ui_timeattack", "Time attack", "game ")]
	[InlineData("ui_multiplayer", "Split screen", "splitscreen")]
	public void TitleScreenActionPrintsAndChangesScene(string action, string said, string scene)
	{
		// Console output is captured so GD.Print's lines can be compared; the space after game
		// requires the longer game status, which only appears when PlayerContainer is found.
		var output = new StringWriter();
		Console.SetOut(output);
		Assert.StartsWith("scene=" + scene, Run("press " + action));
		Assert.Equal($"{action}\n{said}\n", output.ToString());
	}

	[Fact]
	public void KeysDriveAlongTheFacingAndTurnIt()
	{
		var moved = Read(Run("press ui_timeattack", "press ui_up", "wait 0.5", "release ui_up"), "player");
		Assert.Equal(0, moved[0], 2);
		Assert.True(moved[1] < -10);
		Assert.True(Player.running);
		Assert.True(Read(Run("wait 0.5"), "player")[1] < moved[1] - 1); // velocity eases out
		// -Basis.Z is (-sin yaw, -cos yaw), so this facing means a quarter second of ui_left
		// turned the body by one radian.
		var facing = Read(Run("press ui_left", "wait 0.25"), "facing");
		Assert.Equal(-MathF.Sin(1), facing[0], 2);
		Assert.Equal(-MathF.Cos(1), facing[1], 2);
		Assert.True(Read(Run("release ui_left", "press ui_down", "wait 0.5"), "player")[0] > 5);
	}

	[Fact]
	public void GamepadFacesAlongTheStickAndWinsOverKeys()
	{
		var status = Run("press ui_timeattack", "press ui_up", "stick 0 1", "wait 0.5");
		Assert.Equal([1, 0], Read(status, "facing"));
		var full = Read(status, "player");
		Assert.Equal(0, full[1]);
		var half = Read(Run("stick 0 0", "wait 1", "stick -0.5 0", "wait 0.5"), "player");
		Assert.Equal(full[0] / 2, half[1], 1);
		// Inside the 0.2 dead zone the keys drive again.
		Assert.True(Read(Run("stick 0.1 0.15", "wait 0.5"), "player")[1] > half[1] + 5);
	}

	[Fact]
	public void OnScreenJoystickKnobIsPinnedAndDrives()
	{
		// The knob starts at the joystick's centre, (50, 400) plus half of (300, 300), which is
		// also where it returns after OnButtonUp.
		Run("press ui_timeattack", Knob + "OnButtonDown", "mouse 250 550");
		Assert.Equal([250, 550], Read(Run("wait 0.1"), "knob"));
		var status = Run("mouse 200 850", "wait 0.5");
		// The mouse is 300 below the centre, but the knob stops 150 below it.
		Assert.Equal([200, 700], Read(status, "knob"));
		Assert.Equal([1, 0], Read(status, "facing"));
		Assert.True(Read(status, "player")[0] > 5);
		Assert.Equal([200, 550], Read(Run(Knob + "OnButtonUp", "wait 0.1"), "knob"));
		// Inside the 0.05 dead zone the body stays put.
		var before = Read(Run("wait 1"), "player");
		Assert.Equal(before, Read(Run(Knob + "OnButtonDown", "mouse 200 556", "wait 0.5"), "player"));
	}

	[Fact]
	public void DashMovesAlongTheFacingOncePerDash()
	{
		var dashed = Read(Run("press ui_timeattack", "press ui_select", "wait 0.5"), "player");
		Assert.True(Player.running);
		Assert.Equal(0, dashed[0], 2);
		Assert.True(dashed[1] < -1);
		// A second fixture builds another tree, which takes over SceneTree.Instance and resets the
		// static input and clock, so the first tree is only read from here on.
		var pressedTwice = new GameTests().Run("press ui_timeattack", "press ui_select", "wait 0.05", "press ui_select", "wait 0.45");
		Assert.Equal(dashed, Read(pressedTwice, "player"));
	}

	[Fact]
	public void CollisionBouncesAndHitsAtMostEvery500Ms()
	{
		var status = Run("press ui_timeattack", "press ui_up");
		// "wait 0.0167" is one 1/60 s step, so this advances frame by frame until the first hit on
		// the wall at z = -50 changes the time.
		for (var i = 0; i < 300 && Player.timeAccumulated == 10; i++) status = Run("wait 0.0167");
		Assert.Equal(8, Player.timeAccumulated);
		Assert.True(Read(Run("wait 0.0167"), "player")[1] > Read(status, "player")[1]); // bounced back
		var timer = _tree.CurrentScene.GetNode<RichTextLabel>("UiLayer/gamecontrols/timer");
		Run("wait 0.25");
		// Tweened values land in GodotObject's property table, so they are read back with Get.
		Assert.Equal(Colors.Red, timer.Get("modulate"));
		Assert.Equal(8, Player.timeAccumulated);
		Run("wait 0.3");
		Assert.Equal(Colors.White, timer.Get("modulate"));
		Assert.Equal(Vector2.One, timer.Get("scale"));
		Assert.Equal(6, Player.timeAccumulated);
	}

	[Fact]
	public void TimerShowsWholeSecondsLeftNeverBelowZero()
	{
		Assert.Contains("timer=10 ", Run("press ui_timeattack", "wait 0.5"));
		Run("press ui_up", "wait 0.1", "release ui_up");
		Assert.Contains("timer=10 ", Run("wait 0.2"));
		Assert.Contains("timer=9 ", Run("wait 0.8"));
		Assert.Contains("timer=0 ", Run("wait 10"));
	}

	[Fact]
	public void BubbleAddsTimeThenShrinksAndIsFreed()
	{
		Run("press ui_timeattack", "call bubble OnBodyEntered wall");
		Assert.Equal(10, Player.timeAccumulated);
		var bubble = _tree.CurrentScene.GetNode<Bubble>("bubble");
		Run("call bubble OnBodyEntered PlayerContainer", "wait 0.5");
		Assert.Contains("bubbles=2", Run("call bubble OnBodyEntered PlayerContainer", "wait 0.4"));
		Assert.Equal(20, Player.timeAccumulated);
		// Get gives null until the shrink tween's property step has set scale.
		Assert.Null(bubble.Get("scale"));
		Assert.Contains("bubbles=1", Run("wait 0.2"));
		Assert.Equal(Vector3.Zero, bubble.Get("scale"));
	}

	[Fact]
	public void CameraEasesTowardItsTargetPlusOffset()
	{
		Assert.Contains("camera=(0.00, 1.67, 1.67)", Run("press ui_timeattack", "wait 0.0167"));
	}

	[Fact]
	public void UnreadableCommandIsReportedAndTheRunGoesOn()
	{
		// A verb without its argument matches no pattern, and the tree is left as it was.
		Assert.Equal("can't read: press", Run("press"));
		Assert.Equal("can't read: wait soon", Run("wait soon"));
		Assert.StartsWith("scene=game ", Run("press ui_timeattack"));
	}
}
