/*
 * Supplies the texture for an emerald at a playfield cell. Init must finish first: it finds the
 * ImageTools and Playfield nodes and fills the frame tables. GetImage then reads the cell's
 * movement through DetermineAnimation and remaps it for the current gravity with
 * GetGravityRelativeAnimation. It picks a frame index from FrameOrder using the playfield's cycle
 * and frame counters, then indexes the table for the current gravity. All state is static and
 * shared by every emerald.
 */
using Godot;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

public class Emerald : Node
{
    public static ImageTools ImageTools;
    public static Playfield Current;
    /// <summary>
    /// Animation ids are keys into every table; Init's copy loop walks ids 0 to ANIM_COUNT - 1, so
    /// the count must match the ids.
    /// </summary>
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
    /// <summary>
    /// Per-tick frame indices in blocks of 12; an animation without an entry always shows frame 0.
    /// </summary>
    public static Dictionary<int, int[]> FrameOrder;

    /// <summary>
    /// Async because MakeTransition is awaited; callers must await it, since the tables are only
    /// partly filled while it is suspended.
    /// </summary>
    public async static Task Init()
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

        // Vertical movement shows the same single still frame as idle, so only index 0 of these
        // arrays is read.
        DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames("Emerald/Emerald", 1);
        DownFrames[ANIMATION_MOVE_UP] = ImageTools.LoadFrames("Emerald/Emerald", 1);
        DownFrames[ANIMATION_MOVE_DOWN] = ImageTools.LoadFrames("Emerald/Emerald", 1);
        // FrameOrder reads this generated rotation at indices 0 to 11, so it must hold at least 12
        // textures.
        DownFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT, 0);
        DownFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT, 0);
        FrameOrder[ANIMATION_MOVE_LEFT] = new[]
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11
        };
        FrameOrder[ANIMATION_MOVE_RIGHT] = new[]
        {
            0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11
        };
        // The emerald looks the same under every gravity, so all four tables end up holding the
        // very same arrays by reference.
        for (int i = 0; i < ANIM_COUNT; i++)
        {
            LeftFrames[i] = DownFrames[i];
            UpFrames[i] = LeftFrames[i];
            RightFrames[i] = UpFrames[i];
        }
    }
    /// <summary>
    /// Only pure horizontal or vertical motion counts; both deltas nonzero, or both zero, read as
    /// idle. Example: DX 0, DY -1 gives ANIMATION_MOVE_UP.
    /// </summary>
    public static int DetermineAnimation(int X, int Y)
    {
        if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] < 0)
        {
            return ANIMATION_MOVE_UP;
        }
        if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] > 0)
        {
            return ANIMATION_MOVE_DOWN;
        }
        if (Current.FrontDX[X, Y] < 0 && Current.FrontDY[X, Y] == 0)
        {
            return ANIMATION_MOVE_LEFT;
        }
        if (Current.FrontDX[X, Y] > 0 && Current.FrontDY[X, Y] == 0)
        {
            return ANIMATION_MOVE_RIGHT;
        }
        return ANIMATION_IDLE;
    }
    /// <summary>
    /// Upward gravity reverses the direction, left and right gravity turn it a quarter. Example:
    /// with GRAVITY_LEFT, moving right becomes ANIMATION_MOVE_UP. Idle, and any direction under
    /// other gravity values, pass through unchanged.
    /// </summary>
    public static int GetGravityRelativeAnimation(int Animation)
    {
        switch (Current.Gravity)
        {
            case Playfield.GRAVITY_UP:
                switch (Animation)
                {
                    case ANIMATION_MOVE_UP:
                        return ANIMATION_MOVE_DOWN;
                    case ANIMATION_MOVE_DOWN:
                        return ANIMATION_MOVE_UP;
                    case ANIMATION_MOVE_LEFT:
                        return ANIMATION_MOVE_RIGHT;
                    case ANIMATION_MOVE_RIGHT:
                        return ANIMATION_MOVE_LEFT;
                }
                break;
            case Playfield.GRAVITY_LEFT:
                switch (Animation)
                {
                    case ANIMATION_MOVE_UP:
                        return ANIMATION_MOVE_LEFT;
                    case ANIMATION_MOVE_DOWN:
                        return ANIMATION_MOVE_RIGHT;
                    case ANIMATION_MOVE_LEFT:
                        return ANIMATION_MOVE_DOWN;
                    case ANIMATION_MOVE_RIGHT:
                        return ANIMATION_MOVE_UP;
                }
                break;
            case Playfield.GRAVITY_RIGHT:
                switch (Animation)
                {
                    case ANIMATION_MOVE_UP:
                        return ANIMATION_MOVE_RIGHT;
                    case ANIMATION_MOVE_DOWN:
                        return ANIMATION_MOVE_LEFT;
                    case ANIMATION_MOVE_LEFT:
                        return ANIMATION_MOVE_UP;
                    case ANIMATION_MOVE_RIGHT:
                        return ANIMATION_MOVE_DOWN;
                }
                break;
        }
        return Animation;
    }
    public static Texture GetImage(int X, int Y)
    {
        var Animation = GetGravityRelativeAnimation(DetermineAnimation(X, Y));
        int FrameNumber = 0;
        if (FrameOrder.ContainsKey(Animation))
        {
            // Length / 12 is the number of 12-tick blocks and the cycle counter picks one; an
            // order shorter than 12 entries makes the modulo divide by zero, and Frame must stay
            // within 0 to 11. Example: 12 entries, Frame 7 reads entry 0 * 12 + 7 = 7.
            FrameNumber = FrameOrder[Animation][Current.CyclesElapsed % (FrameOrder[Animation].Length / 12) * 12 + Current.Frame];
        }
        // Downward gravity, and any value not listed, uses DownFrames.
        switch (Current.Gravity)
        {
            case Playfield.GRAVITY_UP:
                return UpFrames[Animation][FrameNumber];
            case Playfield.GRAVITY_LEFT:
                return LeftFrames[Animation][FrameNumber];
            case Playfield.GRAVITY_RIGHT:
                return RightFrames[Animation][FrameNumber];
            default:
                return DownFrames[Animation][FrameNumber];
        }
    }
}
