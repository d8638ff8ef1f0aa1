/*
 * Supplies the texture for a nut at a playfield cell. Unlike the emerald, the nut has distinct
 * images per gravity. Init loads an upright and an upside-down image for downward and upward
 * gravity, derives the left and right sets from them, and generates a sideways rotation animation
 * in each set. GetImage follows the same steps as the other image classes: movement deltas,
 * gravity remap, frame index from FrameOrder, then a lookup in the current gravity's table.
 */
using Godot;
using System;
using System.Threading.Tasks;
using System.Collections.Generic;

public class Nut : Node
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
    /// <summary>
    /// Only the sideways animations have an order, so idle and vertical movement always show frame
    /// 0.
    /// </summary>
    public static Dictionary<int, int[]> FrameOrder;

    /// <summary>
    /// Async because MakeTransition is awaited eight times; GetImage must not run until this
    /// completes.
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

        {
            // The block only scopes frames, which is reused for each gravity set; within a set,
            // the idle and vertical entries share one array by reference.
            var frames = ImageTools.AddAlphaChannel(ImageTools.LoadFrames("Nut/Nut Upside Down", 1));
            UpFrames[ANIMATION_IDLE] = frames;
            UpFrames[ANIMATION_MOVE_UP] = frames;
            UpFrames[ANIMATION_MOVE_DOWN] = frames;
            // FrameOrder reads indices 0 to 11, so each generated rotation must hold at least 12
            // textures.
            UpFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(frames[0], null, ImageTools.TRANSITION_ROTATE_LEFT, 0);
            UpFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(frames[0], null, ImageTools.TRANSITION_ROTATE_RIGHT, 0);

            frames = ImageTools.AddAlphaChannel(ImageTools.LoadFrames("Nut/Nut", 1));
            DownFrames[ANIMATION_IDLE] = frames;
            DownFrames[ANIMATION_MOVE_UP] = frames;
            DownFrames[ANIMATION_MOVE_DOWN] = frames;
            DownFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(frames[0], null, ImageTools.TRANSITION_ROTATE_LEFT, 0);
            DownFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(frames[0], null, ImageTools.TRANSITION_ROTATE_RIGHT, 0);

            // The left set comes from the upside-down image and the right set from the upright
            // one, each turned counterclockwise and flipped vertically; this needs UpFrames and
            // DownFrames filled first.
            frames = ImageTools.FlipVertically(ImageTools.RotateCounterClockwise(UpFrames[ANIMATION_IDLE]));
            LeftFrames[ANIMATION_IDLE] = frames;
            LeftFrames[ANIMATION_MOVE_UP] = frames;
            LeftFrames[ANIMATION_MOVE_DOWN] = frames;
            // Rotations for left and right gravity start from frame 0 of the derived image, not
            // from the loaded files.
            LeftFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT, 0);
            LeftFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT, 0);

            frames = ImageTools.FlipVertically(ImageTools.RotateCounterClockwise(DownFrames[ANIMATION_IDLE]));
            RightFrames[ANIMATION_IDLE] = frames;
            RightFrames[ANIMATION_MOVE_UP] = frames;
            RightFrames[ANIMATION_MOVE_DOWN] = frames;
            RightFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT, 0);
            RightFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT, 0);
            // Identity orders: the rotation advances one generated texture per tick.
            FrameOrder[ANIMATION_MOVE_LEFT] = new[]
            {
                0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11
            };
            FrameOrder[ANIMATION_MOVE_RIGHT] = new[]
            {
                0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11
            };
        }        
    }
    /// <summary>
    /// Diagonal or zero motion reads as idle. Example: DX 1, DY 0 gives ANIMATION_MOVE_RIGHT.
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
    /// Example under GRAVITY_RIGHT: moving down on screen maps to ANIMATION_MOVE_LEFT, which then
    /// plays that table's left rotation.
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
            // Each order is one 12-entry block, so CyclesElapsed % 1 is 0 and the index is
            // Current.Frame, which must stay within 0 to 11.
            FrameNumber = FrameOrder[Animation][Current.CyclesElapsed % (FrameOrder[Animation].Length / 12) * 12 + Current.Frame];
        }
        // For the nut, the gravity choice changes the base image as well as the sideways
        // animation.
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
