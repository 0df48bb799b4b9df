/*
 * Each physics tick moves the camera part of the way toward the target's position plus a fixed
 * offset.
 */
using Godot;
using System;

public partial class FollowCamera : Camera3D
{
  [Export]
  public Node3D target;

  [Export]
  public float damping;

  [Export]
  public Vector3 offset;


  public override void _PhysicsProcess(double delta)
  {
    base._PhysicsProcess(delta);
    // Fraction is delta/damping capped at 1, so delta 0.016 with damping 0.1 closes 16% of the
    // gap.
    Position = (Position - offset).Lerp(target.Position, (float)Math.Clamp(delta / damping, 0.0, 1.0)) + offset;
  }
}
