/*
 * Shows a spinning wait overlay that fades in and out over FADE_SPEED seconds with two tweens.
 * Each fade first cancels both tweens, and hiding happens only in FadeOutTweenCompleted, whose
 * parameters fit a tween-completed signal handler.
 */
using Godot;
using System;

public class Wait : Control
{
    public const float FADE_SPEED = .25f;
    public const float SPIN_SPEED = 90;
    
    public Sprite Spinner;
    public Tween FadeInTween;
    public Tween FadeOutTween;

    public override void _Ready()
    {
        Spinner = GetNode<Sprite>("Spinner");
        FadeInTween = GetNode<Tween>("FadeInTween");
        FadeOutTween = GetNode<Tween>("FadeOutTween");
    }

    public override void _Process(float delta)
    {
        if (!Visible) { return; }
        // Rotation scales with frame time, e.g. a 0.5 s frame turns the spinner 45 degrees.
        Spinner.RotationDegrees += SPIN_SPEED * delta;
    }

    public void FadeIn()
    {
        // Clearing both tweens stops an unfinished fade-out from fighting this fade-in.
        FadeInTween.RemoveAll();
        FadeOutTween.RemoveAll();

        Modulate = new Color(1, 1, 1, 0);
        Show();

        FadeInTween.InterpolateProperty(this, "modulate:a", null, 1f, FADE_SPEED, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        FadeInTween.Start();
    }

    public void FadeOut()
    {
        FadeInTween.RemoveAll();
        FadeOutTween.RemoveAll();

        // A null start value makes the tween begin from the current alpha, so interrupting a
        // fade-in starts from partial opacity.
        FadeOutTween.InterpolateProperty(this, "modulate:a", null, 0f, FADE_SPEED, Tween.TransitionType.Linear, Tween.EaseType.InOut);
        FadeOutTween.Start();
    }

    public void FadeOutTweenCompleted(System.Object Object, NodePath Key)
    {
        Hide();
    }
}
