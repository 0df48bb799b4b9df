/*
 * Each frame, while pressed, moves the knob to the mouse, clamped to a circle of MaxLength around
 * the parent's center; otherwise it recenters. OnButtonDown and OnButtonUp toggle the pressing
 * flag.
 */
using Godot;

public partial class Knob : Sprite2D
{
	private Control _parent;
	private int _deadzone = 15;
	private bool _pressing;
	[Export]
	public float MaxLength = 150.0f;
	
	public override void _Ready()
	{
		_parent = GetParent<Control>();
	}

	public override void _Process(double delta)
	{
		var center = _parent.GetGlobalRect().GetCenter();
		if (_pressing)
		{
			var mousePos = GetGlobalMousePosition();
			Vector2 newPos;
			if (mousePos.DistanceTo(center) <= MaxLength)
			{
				newPos = mousePos;
			}
			else
			{
				var angle = center.AngleToPoint(mousePos);
				// Puts the knob on the circle's rim in the mouse's direction.
				newPos = new Vector2(center.X + Mathf.Cos(angle) * MaxLength, center.Y + Mathf.Sin(angle) * MaxLength);
			}
			GlobalPosition = newPos;
		}
		else
		{
			GlobalPosition = center;
		}
	}

	private void OnButtonDown()
	{
		_pressing = true;
	}

	private void OnButtonUp()
	{
		_pressing = false;
	}
}
