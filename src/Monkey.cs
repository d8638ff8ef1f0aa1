/*
 * Supplies the texture for a monkey at a playfield cell, following the same steps as the emerald
 * but with its own frames. Init loads still, inactive and walking frames, mirrors the left walk to
 * get the right walk, and derives the other gravity tables by successive clockwise rotation.
 * GetImage picks the animation from the cell's entity and movement and remaps it for gravity. It
 * then takes a frame index from FrameWarpOrder while the warp action is held, or from FrameOrder
 * otherwise.
 */
using Godot;
using System.Collections.Generic;

public class Monkey : Node
{
    public static ImageTools ImageTools;
    public static Playfield Current;
    public const int ANIM_COUNT = 6;
    public const int ANIMATION_IDLE = 0;
    public const int ANIMATION_INACTIVE = 1;
    public const int ANIMATION_MOVE_UP = 2;
    public const int ANIMATION_MOVE_DOWN = 3;
    public const int ANIMATION_MOVE_LEFT = 4;
    public const int ANIMATION_MOVE_RIGHT = 5;
    public static Dictionary<int, Texture[]> UpFrames;
    public static Dictionary<int, Texture[]> DownFrames;
    public static Dictionary<int, Texture[]> LeftFrames;
    public static Dictionary<int, Texture[]> RightFrames;
    public static Dictionary<int, int[]> FrameOrder;
    /// <summary>
    /// Orders used only while the warp action is held; each walk alternates between two of its
    /// frames in 6-tick halves.
    /// </summary>
    public static Dictionary<int, int[]> FrameWarpOrder;

    /// <summary>
    /// Synchronous because every frame comes from files or plain image operations; it must still
    /// run before GetImage.
    /// </summary>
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
        FrameWarpOrder = new Dictionary<int, int[]>();

        DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames("Monkey/Monkey", 1);
        DownFrames[ANIMATION_INACTIVE] = ImageTools.LoadFrames("Monkey/Monkey Inactive", 1);
        // Each walk has 4 frames, so every value in FrameOrder and FrameWarpOrder must stay within
        // 0 to 3.
        DownFrames[ANIMATION_MOVE_UP] = ImageTools.LoadFrames("Monkey/Monkey Up", 4);
        DownFrames[ANIMATION_MOVE_DOWN] = ImageTools.LoadFrames("Monkey/Monkey Down", 4);
        DownFrames[ANIMATION_MOVE_LEFT] = ImageTools.LoadFrames("Monkey/Monkey Left", 4);
        DownFrames[ANIMATION_MOVE_RIGHT] = ImageTools.FlipHorizontally(DownFrames[ANIMATION_MOVE_LEFT]);
        // Vertical walks hold each frame for 3 ticks, so one 12-tick block plays the whole cycle.
        FrameOrder[ANIMATION_MOVE_UP] = new[]
        {
            0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3
        };
        FrameOrder[ANIMATION_MOVE_DOWN] = new[]
        {
            0, 0, 0, 1, 1, 1, 2, 2, 2, 3, 3, 3
        };
        // Sideways walks hold each frame for 6 ticks over two 12-tick blocks, chosen by cycle
        // parity. Example: CyclesElapsed 3, Frame 5 reads entry (3 % 2) * 12 + 5 = 17, which is
        // frame 2.
        FrameOrder[ANIMATION_MOVE_LEFT] = new[]
        {
            0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3
        };
        FrameOrder[ANIMATION_MOVE_RIGHT] = new[]
        {
            0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1, 2, 2, 2, 2, 2, 2, 3, 3, 3, 3, 3, 3
        };
        FrameWarpOrder[ANIMATION_MOVE_UP] = new[]
        {
            0, 0, 0, 0, 0, 0, 2, 2, 2, 2, 2, 2
        };
        FrameWarpOrder[ANIMATION_MOVE_DOWN] = new[]
        {
            0, 0, 0, 0, 0, 0, 2, 2, 2, 2, 2, 2
        };
        FrameWarpOrder[ANIMATION_MOVE_LEFT] = new[]
        {
            0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1
        };
        FrameWarpOrder[ANIMATION_MOVE_RIGHT] = new[]
        {
            0, 0, 0, 0, 0, 0, 1, 1, 1, 1, 1, 1
        };
        // Each rotation starts from the previous table, so the order matters: Left is Down turned
        // once clockwise, Up twice and Right three times.
        for (int i = 0; i < ANIM_COUNT; i++)
        {
            LeftFrames[i] = ImageTools.RotateClockwise(DownFrames[i]);
            UpFrames[i] = ImageTools.RotateClockwise(LeftFrames[i]);
            RightFrames[i] = ImageTools.RotateClockwise(UpFrames[i]);
        }
    }
    public static int DetermineAnimation(int X, int Y)
    {
        // Checked before movement, so an inactive monkey keeps this image even while it has
        // deltas; the gravity remap leaves this id unchanged.
        if (Current.Front[X, Y] == Entity.MONKEY_INACTIVE)
        {
            return ANIMATION_INACTIVE;
        }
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
    /// Same remapping as the emerald: upward gravity reverses the direction, left and right gravity
    /// turn it a quarter; idle and inactive pass through.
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

        // The action is read from global input, so holding it changes every moving monkey at once;
        // idle and inactive have no entry in either order and show frame 0.
        if (Input.IsActionPressed("warp") && FrameWarpOrder.ContainsKey(Animation))
        {
            // Every warp order has 12 entries, so the block term is always 0 and Frame alone picks
            // the entry.
            FrameNumber = FrameWarpOrder[Animation][Current.CyclesElapsed % (FrameWarpOrder[Animation].Length / 12) * 12 + Current.Frame];
        }
        else if (FrameOrder.ContainsKey(Animation))
        {
            FrameNumber = FrameOrder[Animation][Current.CyclesElapsed % (FrameOrder[Animation].Length / 12) * 12 + Current.Frame];
        }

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
