/*
 * Init fills static tables once and GetImage then reads them for each cell, so Init must run
 * first, and after App is in the tree, since it finds its nodes by absolute path. Init loads an
 * idle frame and four moves for downward gravity and mirrors left into right. It then turns each
 * set a quarter turn at a time to get the left, up and right gravity sets. GetImage takes the
 * cell's motion from the Current playfield and maps it through Monkey to a gravity-relative
 * animation. It then uses the playfield's shared frame counter to pick the frame from the set that
 * matches the gravity.
 */
using Godot;
using System.Collections.Generic;

/// <summary>
/// Picks the sprite for a ghost tile from its movement and gravity, in the same way as Monkey.
/// </summary>
public class Ghost : Node
{
    public static ImageTools ImageTools;
    public static Playfield Current;
    public const int ANIM_COUNT = 5;
    public const int ANIMATION_IDLE = 0;
    public const int ANIMATION_MOVE_UP = 1;
    public const int ANIMATION_MOVE_DOWN = 2;
    public const int ANIMATION_MOVE_LEFT = 3;
    public const int ANIMATION_MOVE_RIGHT = 4;
    public static Dictionary<int, Texture[]> UpFrames;
    public static Dictionary<int, Texture[]> DownFrames;
    public static Dictionary<int, Texture[]> LeftFrames;
    public static Dictionary<int, Texture[]> RightFrames;
    public static Dictionary<int, int[]> FrameOrder;

    public static void Init()
    {
        ImageTools = (Engine.GetMainLoop() as SceneTree)
            .CurrentScene.GetNode<ImageTools>("/root/App/ImageTools");
        Current = (Engine.GetMainLoop() as SceneTree)
            .CurrentScene.GetNode<Playfield>("/root/App/Current");

        UpFrames = new Dictionary<int, Texture[]>();
        DownFrames = new Dictionary<int, Texture[]>();
        LeftFrames = new Dictionary<int, Texture[]>();
        RightFrames = new Dictionary<int, Texture[]>();
        FrameOrder = new Dictionary<int, int[]>();

        DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames("Ghost/Ghost", 1);
        DownFrames[ANIMATION_MOVE_UP] = ImageTools.LoadFrames("Ghost/Ghost Up", 4);
        // The editor's ghost tile is the first frame of the downward move.
        DownFrames[ANIMATION_MOVE_DOWN] = ImageTools.LoadFrames("Ghost/Ghost Down", 4);
        DownFrames[ANIMATION_MOVE_LEFT] = ImageTools.LoadFrames("Ghost/Ghost Left", 4);
        DownFrames[ANIMATION_MOVE_RIGHT] = ImageTools.FlipHorizontally(DownFrames[ANIMATION_MOVE_LEFT]);
        for (int i = ANIMATION_MOVE_UP; i <= ANIMATION_MOVE_RIGHT; i++)
        {
            // A cycle is twelve ticks, with each of the four frames held for three. For example,
            // Current.Frame 7 shows frame 2. Frame must stay below 12.
            FrameOrder[i] = new[] { 0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3 };
        }
        // Each gravity set is the previous one turned a quarter clockwise, as for Monkey.
        for (int i = 0; i < ANIM_COUNT; i++)
        {
            LeftFrames[i] = ImageTools.RotateClockwise(DownFrames[i]);
            UpFrames[i] = ImageTools.RotateClockwise(LeftFrames[i]);
            RightFrames[i] = ImageTools.RotateClockwise(UpFrames[i]);
        }
    }

    public static int DetermineAnimation(int X, int Y)
    {
        if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] < 0) { return ANIMATION_MOVE_UP; }
        if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] > 0) { return ANIMATION_MOVE_DOWN; }
        if (Current.FrontDX[X, Y] < 0 && Current.FrontDY[X, Y] == 0) { return ANIMATION_MOVE_LEFT; }
        if (Current.FrontDX[X, Y] > 0 && Current.FrontDY[X, Y] == 0) { return ANIMATION_MOVE_RIGHT; }
        // Diagonal motion or no motion counts as idle. For example, DX 0, DY -1 is up, while DX 1,
        // DY 1 is idle.
        return ANIMATION_IDLE;
    }

    /// <summary>
    /// Same screen-to-gravity mapping as Monkey.GetGravityRelativeAnimation.
    /// </summary>
    public static Texture GetImage(int X, int Y)
    {
        // Ghost's move codes are one below Monkey's; idle maps to Monkey's inactive, which stays.
        int Animation = Monkey.GetGravityRelativeAnimation(DetermineAnimation(X, Y) + 1) - 1;
        int FrameNumber = 0;
        // Idle has no frame order, so it always shows frame 0.
        if (FrameOrder.ContainsKey(Animation))
        {
            FrameNumber = FrameOrder[Animation][Current.Frame];
        }
        switch (Current.Gravity)
        {
            case Playfield.GRAVITY_UP: return UpFrames[Animation][FrameNumber];
            case Playfield.GRAVITY_LEFT: return LeftFrames[Animation][FrameNumber];
            case Playfield.GRAVITY_RIGHT: return RightFrames[Animation][FrameNumber];
            // GRAVITY_DOWN and any value not listed use the downward set.
            default: return DownFrames[Animation][FrameNumber];
        }
    }
}
