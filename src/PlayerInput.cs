/*
 * Moves a CharacterBody3D each physics tick, either from player input or from a dash. When not
 * dashing, _PhysicsProcess takes the first non-null direction from the first connected joypad,
 * then the on-screen Joystick, then the keyboard, and eases the stored velocity toward it.
 * Pressing ui_select sets the dash flag and start time, which _PhysicsProcess reads until
 * DashDuration has passed. Collisions bounce the velocity back and report a hit to the child
 * Player node.
 */
using Godot;
using System;

public partial class PlayerInput : CharacterBody3D
{
    [Export] public Joystick JoystickLeft;
    [Export] public float DashLength = 5.0f;
    [Export] public float DashDuration = 0.1f;
    [Export] public float velocityDampen = 0.0f;
    [Export] public float Speed = 5.0f;

    /// <summary>
    /// Tick time in milliseconds when the dash began; compared with Time.GetTicksMsec() to get
    /// elapsed seconds.
    /// </summary>
    private ulong _dashingStartAt = 0;
    private bool _dashing = false;
    private Vector3 _dashStart;
    private Vector3 _dashTarget;

    private Vector3 _velocity;
    /// <summary>
    /// Tick time of the last reported hit, used to allow at most one hit per 500 ms.
    /// </summary>
    private ulong _lastCollision = 0;

    public override void _Ready()
    {
        _velocity = Vector3.Zero;
    }

    public override void _PhysicsProcess(double delta)
    {
        base._PhysicsProcess(delta);

        if (!this._dashing)
        {
            // Get the input vector(represents direction from player to input)
            var direction = HandleJoystick()
                ?? HandleVirtualJoystick()
                ?? HandleKeyboard((float)delta);
            // With velocityDampen at 0, delta / 0 is infinity and clamps to 1, so velocity jumps
            // straight to the target; a null direction eases toward zero.
            this._velocity = this._velocity.Lerp(
                (direction * this.Speed) ?? Vector3.Zero,
                (float)Math.Clamp(delta / velocityDampen, 0.0f, 1.0f)
            );

            if (direction is not null)
            {
                GetNode<Player>("./player").running = true;
            }
        }
        else
        {
            var dashDurationElapsed = (float)(Time.GetTicksMsec() - this._dashingStartAt) / 1000;

            if (dashDurationElapsed < DashDuration)
            {
                // Target speed rises linearly over the dash: with DashDuration 0.1 and 0.05 s
                // elapsed it is half of DashLength along the facing direction.
                this._velocity = this._velocity.Lerp(
                    -GlobalTransform.Basis.Z * DashLength * (dashDurationElapsed / DashDuration),
                    (float)Math.Clamp(delta / velocityDampen, 0.0, 1.0)
                );
            }
            else
            {
                // end dash
                this._dashing = false;
            }
        }

        // Movement is scaled by 5 on top of velocity; on contact the velocity reverses at 90
        // percent, giving a bounce.
        var collisionInfo = MoveAndCollide(_velocity * 5 * (float)delta);
        if (collisionInfo != null)
        {
            this._velocity *= -0.9f;

            if (Time.GetTicksMsec() - this._lastCollision > 500)
            {
                GetNode<Player>("./player").hit();
                this._lastCollision = Time.GetTicksMsec();
            }
        }
    }

    private Vector3? HandleJoystick()
    {
        var devices = Input.GetConnectedJoypads();
        if (devices.Count == 0)
        {
            return null;
        }

        var device = devices[0];
        var joy_x = Input.GetJoyAxis(device, JoyAxis.LeftX);
        var joy_y = Input.GetJoyAxis(device, JoyAxis.LeftY);

        var joypad_vector = new Vector2(joy_x, joy_y);
        var joypad_strength = joypad_vector.Length();
        // Dead zone: stick lengths up to 0.2 count as no input.
        if (joypad_strength <= 0.2)
        {
            return null;
        }

        // Turns to face a point offset from the body by the stick axes, then returns the new
        // forward vector scaled by stick strength.
        var lookTarget = this.Position;
        lookTarget.Z -= joy_x;
        lookTarget.X += joy_y;
        LookAt(lookTarget);
        return joypad_strength * -Transform.Basis.Z;
    }

    private Vector3? HandleKeyboard(float delta)
    {
        // Only reached when both joysticks return null; left and right turn at 4 radians per
        // second, and up wins over down.
        if (Input.IsActionPressed("ui_left"))
        {
            RotateY(4 * delta);
        }
        if (Input.IsActionPressed("ui_right"))
        {
            RotateY(-4 * delta);
        }
        if (Input.IsActionPressed("ui_up"))
        {
            return -Transform.Basis.Z;
        }
        else if (Input.IsActionPressed("ui_down"))
        {
            return Transform.Basis.Z;
        }
        else
        {
            return null;
        }
    }

    private Vector3? HandleVirtualJoystick()
    {
        var joy = JoystickLeft.GetDirection();
        var joyStrength = joy.Length();
        if (joyStrength <= 0.05)
        {
            return null;
        }
        var lookTarget = this.Position;
        lookTarget.Z -= joy.X;
        lookTarget.X += joy.Y;
        LookAt(lookTarget);
        return joyStrength * -Transform.Basis.Z;
    }

    public override void _Process(double delta)
    {
        return;
    }

    public override void _UnhandledInput(InputEvent @event)
    {
        if (@event.IsActionPressed("ui_select"))
        {
            VirtualDashButtonGuiEvent(@event);
        }
    }

    private void VirtualDashButtonGuiEvent(InputEvent @event)
    {
        if (!@event.IsPressed()) return;

        // Running is set on every press, even one that arrives mid-dash and is otherwise ignored.
        GetNode<Player>("/root/game/PlayerContainer/player").running = true;

        if (_dashing)
        {
            return;
        }

        _dashing = true;

        this._dashingStartAt = Time.GetTicksMsec();
    }
}
