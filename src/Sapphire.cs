using Godot;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

/// <summary>
/// Sapphire keeps only static frame data and is drawn per cell from Playfield state, so Init must
/// finish before GetImage or DetermineAnimation is called.
/// </summary>
public class Sapphire : Node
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

	public static async Task Init()
	{
		ImageTools = (Engine.GetMainLoop() as SceneTree).CurrentScene.GetNode<ImageTools>("/root/App/ImageTools");
		Current = (Engine.GetMainLoop() as SceneTree).CurrentScene.GetNode<Playfield>("/root/App/Current");
		UpFrames = new Dictionary<int, Texture[]>();
		DownFrames = new Dictionary<int, Texture[]>();
		LeftFrames = new Dictionary<int, Texture[]>();
		RightFrames = new Dictionary<int, Texture[]>();
		FrameOrder = new Dictionary<int, int[]>();

		UpFrames[ANIMATION_IDLE] = ImageTools.LoadFrames("Sapphire/Sapphire Upside Down", 1);
		// Vertical moves reuse the idle frame, so a falling or rising sapphire is drawn
		// unanimated.
		UpFrames[ANIMATION_MOVE_UP] = UpFrames[ANIMATION_IDLE];
		UpFrames[ANIMATION_MOVE_DOWN] = UpFrames[ANIMATION_IDLE];
		// The rotate-left and rotate-right effects make a sideways move roll the
		// sapphire through the transition's 12 frames.
		UpFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(UpFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT);
		UpFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(UpFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT);

		DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames("Sapphire/Sapphire", 1);
		DownFrames[ANIMATION_MOVE_UP] = DownFrames[ANIMATION_IDLE];
		DownFrames[ANIMATION_MOVE_DOWN] = DownFrames[ANIMATION_IDLE];
		DownFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT);
		DownFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT);

		// The Left and Right sets are built from the Up and Down sets rather than by rotating the
		// Down set through every quarter turn.
		LeftFrames[ANIMATION_IDLE] = ImageTools.FlipVertically(ImageTools.RotateCounterClockwise(UpFrames[ANIMATION_IDLE]));
		LeftFrames[ANIMATION_MOVE_UP] = LeftFrames[ANIMATION_IDLE];
		LeftFrames[ANIMATION_MOVE_DOWN] = LeftFrames[ANIMATION_IDLE];
		LeftFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT);
		LeftFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT);

		RightFrames[ANIMATION_IDLE] = ImageTools.FlipVertically(ImageTools.RotateCounterClockwise(DownFrames[ANIMATION_IDLE]));
		RightFrames[ANIMATION_MOVE_UP] = RightFrames[ANIMATION_IDLE];
		RightFrames[ANIMATION_MOVE_DOWN] = RightFrames[ANIMATION_IDLE];
		RightFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition(RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT);
		RightFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition(RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT);

		FrameOrder[ANIMATION_MOVE_LEFT] = new int[]
		{
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11,
		};

		FrameOrder[ANIMATION_MOVE_RIGHT] = new int[]
		{
			0, 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11,
		};
	}

	public static int DetermineAnimation(int X, int Y)
	{
		// Only pure single-axis moves are recognised; diagonal or zero offsets count as idle.
		if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] < 0)
		{
			return ANIMATION_MOVE_UP;
		}
		else if (Current.FrontDX[X, Y] == 0 && Current.FrontDY[X, Y] > 0)
		{
			return ANIMATION_MOVE_DOWN;
		}
		else if (Current.FrontDX[X, Y] < 0 && Current.FrontDY[X, Y] == 0)
		{
			return ANIMATION_MOVE_LEFT;
		}
		else if (Current.FrontDX[X, Y] > 0 && Current.FrontDY[X, Y] == 0)
		{
			return ANIMATION_MOVE_RIGHT;
		}
		else
		{
			return ANIMATION_IDLE;
		}
	}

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

	/// <summary>
	/// X and Y must lie within the bounds of the FrontDX and FrontDY arrays.
	/// </summary>
	public static Texture GetImage(int X, int Y)
	{
		int Animation = GetGravityRelativeAnimation(DetermineAnimation(X, Y));
		int Frame = 0;

		if (FrameOrder.ContainsKey(Animation))
		{
			// This uses the same 12-entry block indexing as the player's frame choice. A 12-entry
			// table has one block, so the cycle count has no effect here.
			Frame = FrameOrder[Animation][((Current.CyclesElapsed % (FrameOrder[Animation].Length / 12)) * 12) + Current.Frame];
		}

		switch (Current.Gravity)
		{
			case Playfield.GRAVITY_UP:
			return UpFrames[Animation][Frame];

			case Playfield.GRAVITY_LEFT:
			return LeftFrames[Animation][Frame];

			case Playfield.GRAVITY_RIGHT:
			return RightFrames[Animation][Frame];

			default:
			return DownFrames[Animation][Frame];
		}
	}
}
