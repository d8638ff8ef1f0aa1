/*
 * Plays the background track and toggles it with a signal so menus can relabel their buttons.
 */
using Godot;

// Music : AudioStreamPlayer
// - Tween
public class Music : AudioStreamPlayer
{
  [Signal]
  delegate void MusicStarted();
  [Signal]
  delegate void MusicStopped();

  public const float DEFAULT_VOLUME = 0.0f;
  public const float INGAME_VOLUME = -6.0f;
  public const float VOLUME_TIME = 1.5f;

  public Tween Tween;

  public override void _Ready()
  {
    Tween = GetNode<Tween>("Tween");
  }

  public void Toggle()
  {
    if (Playing)
    {
      Stop();
      EmitSignal("MusicStopped");
    }
    else
    {
      Play();

      EmitSignal("MusicStarted");
    }
  }

  public void AdjustVolume(float NewVolume)
  {
    // Cancels any running fade; the null start value makes the tween begin from the current
    // volume_db.
    Tween.RemoveAll();
    Tween.InterpolateProperty(this, "volume_db", null, NewVolume, VOLUME_TIME, Tween.TransitionType.Linear, Tween.EaseType.InOut);
    Tween.Start();
  }
}
