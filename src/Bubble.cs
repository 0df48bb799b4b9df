/*
 * Once a body named PlayerContainer enters, adds ten seconds to the player's time, shrinks this
 * node over one second, then frees it.
 */
using Godot;

public partial class Bubble : Node
{
	private bool alive = true;
	
	public void OnBodyEntered(Node3D body){
		if(!alive) return;
		
		var playerName = body.Name;

		if(playerName == "PlayerContainer"){
			// Blocks repeat pickups during the shrink.
			alive = false;

			// get the player container
			var player = GetNode<Player>("../PlayerContainer/player");

			// modify time element
			player.timeAccumulated += 10f;
			
			var tween = GetTree().CreateTween();
		
			// scale down
			tween.TweenProperty(this, "scale", Vector3.Zero, 1.0f)
				.SetTrans(Tween.TransitionType.Back)
				.SetEase(Tween.EaseType.Out);
			
			tween.TweenCallback(Callable.From(this.QueueFree));
		}
	}
}
