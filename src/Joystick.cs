/*
 * Gives the knob's offset from this control's center, where half the control's size equals 1.
 */
using Godot;

public partial class Joystick : Control
{
    public Vector2 GetDirection()
    {
        var result = _knob.Position;
        result.Y -= GetRect().Size.Y / 2;
        result.X -= GetRect().Size.X / 2;
        // For example, width 200 and knob X 150 give (150 - 100) / 200 * 2 = 0.5.
        result /= GetRect().Size;
        result *= 2;
        return result;
    }

    private Node2D _knob;
    
    public override void _Ready()
    {
        _knob = GetNode<Sprite2D>("knob");
    }

    public override void _Process(double delta)
    {
	
    }
}
