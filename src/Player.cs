using Godot;

public partial class Player : Node
{
	double startTime = -1;
	public float timeAccumulated = 10.0f;
	public bool running = false;

	public override void _Process(double delta)
	{
		base._Process(delta);
		
		// startTime is set once; pickups and hits move timeAccumulated instead. Before running,
		// nothing counts as elapsed, so the label shows all the time the player has.
		if(running && startTime < 0){
			startTime = Time.GetUnixTimeFromSystem();
		}

		var elapsedTime = startTime < 0 ? 0 : Time.GetUnixTimeFromSystem() - startTime;
		var remainingTime = timeAccumulated - elapsedTime; 
		
		var timerText = GetNode<RichTextLabel>("../../UiLayer/gamecontrols/timer");

		// Ceil shows 0.2 seconds as 1, and Max keeps negatives at 0.
		timerText.Text = Mathf.Ceil(Mathf.Max(remainingTime, 0)).ToString();
	}

	public void hit(){
		// lose time
		timeAccumulated -= 2;
		
		// flash the timer
		var timerText = GetNode<RichTextLabel>("../../UiLayer/gamecontrols/timer");
		
		// flash the time!
		var tween = GetTree().CreateTween();

		var delay = 0.1f;

		// These steps run in sequence, 0.5 seconds in all: grow, turn red, shrink, then fade back
		// to white.
		tween.TweenProperty(timerText, "scale", new Vector2(1.2f, 1.2f), delay)
			.SetTrans(Tween.TransitionType.Back)
			.SetEase(Tween.EaseType.Out);
		
		tween.TweenProperty(timerText, "modulate", Colors.Red, delay)
			.SetTrans(Tween.TransitionType.Elastic);
		
		tween.TweenProperty(timerText, "scale", Vector2.One, delay)
			.SetTrans(Tween.TransitionType.Back)
			.SetEase(Tween.EaseType.Out);
		
		tween.TweenProperty(timerText, "modulate", Colors.White, delay * 2)
			.SetTrans(Tween.TransitionType.Elastic);
	}
}
