/*
 * Title menu that preloads two game scenes when ready and replaces the running scene with one of
 * them when its input action is pressed.
 */
using Godot;

public partial class TitleScreen : CanvasLayer
{
	private PackedScene _timeAttack;
	
	private PackedScene _splitScreen;
	
	public override void _Ready()
	{
		// Both scenes load here, before input is handled, so the handlers below can switch without
		// loading.
		_timeAttack = GD.Load<PackedScene>("res://scenes/game.tscn");
		_splitScreen = GD.Load<PackedScene>("res://scenes/splitscreen.tscn");
	}

	public override void _Process(double delta)
	{
	}

	private void OnTimeAttackSelected()
	{
		GD.Print("Time attack");
		GetTree().ChangeSceneToPacked(_timeAttack);
	}

	private void OnSplitScreenSelected()
	{
		GD.Print("Split screen");
		GetTree().ChangeSceneToPacked(_splitScreen);
	}
	
	public override void _UnhandledInput(InputEvent @event)
	{
		GD.Print(@event.AsText());
		if (@event.IsActionPressed("ui_timeattack"))
		{
			OnTimeAttackSelected();
		}
		if (@event.IsActionPressed("ui_multiplayer"))
		{
			OnSplitScreenSelected();
		}
	}
}
