/*
 * Supplies the texture for a boulder tile by the same lookup path as the bomb: the cell's front
 * offsets give a screen move, which is remapped against gravity and used to pick a frame from that
 * gravity's table. Unlike the bomb, each gravity gets its own frames. Init awaits
 * ImageTools.MakeTransition for the left and right move frames of every gravity and fills the
 * tables step by step. Its task must therefore complete before GetImage runs.
 */
using System;
using System.Collections.Generic;
using Godot;
using System.Threading.Tasks;

public class Boulder : Node
{
	public static ImageTools ImageTools;
	public static Playfield Current;

	// Animations
	public const int ANIM_COUNT        =    5; // Available animations

	public const int ANIMATION_IDLE = 0;
	public const int ANIMATION_MOVE_UP = 1;
	public const int ANIMATION_MOVE_DOWN = 2;
	public const int ANIMATION_MOVE_LEFT = 3;
	public const int ANIMATION_MOVE_RIGHT = 4;

	public static Dictionary<int,Texture[]> UpFrames;
	public static Dictionary<int,Texture[]> DownFrames;
	public static Dictionary<int,Texture[]> LeftFrames;
	public static Dictionary<int,Texture[]> RightFrames;
	public static Dictionary<int,int[]> FrameOrder;

	// Called after forming of tiles
	public static async Task Init()
	{
		ImageTools = ( Engine.GetMainLoop() as SceneTree ).CurrentScene.GetNode<ImageTools>( "/root/App/ImageTools" );
		Current = ( Engine.GetMainLoop() as SceneTree ).CurrentScene.GetNode<Playfield>( "/root/App/Current" );

		// These are created empty before the first await, so a GetImage call made while Init is
		// still suspended would look up keys that are not there yet.
		UpFrames = new Dictionary<int,Texture[]>();
		DownFrames = new Dictionary<int,Texture[]>();
		LeftFrames = new Dictionary<int,Texture[]>();
		RightFrames = new Dictionary<int,Texture[]>();
		FrameOrder = new Dictionary<int,int[]>();

		// Load anims
		UpFrames[ANIMATION_IDLE] = ImageTools.LoadFrames( "Boulder/Boulder Upside Down", 1 );

		// Within each gravity, idle, up and down share one array reference; only left and right
		// get arrays of their own.
		UpFrames[ANIMATION_MOVE_UP] = UpFrames[ANIMATION_IDLE];
		UpFrames[ANIMATION_MOVE_DOWN] = UpFrames[ANIMATION_IDLE];
		// The rotate effects give 12 frames each; GetImage then indexes each result
		// with frame numbers 0 to 11.
		UpFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition( UpFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT );
		UpFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition( UpFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT );

		DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames( "Boulder/Boulder", 1 );
		DownFrames[ANIMATION_MOVE_UP] = DownFrames[ANIMATION_IDLE];
		DownFrames[ANIMATION_MOVE_DOWN] = DownFrames[ANIMATION_IDLE];
		DownFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition( DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT );
		DownFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition( DownFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT );

		// The left- and right-gravity idle frames are built rather than loaded.
		// RotateCounterClockwise is applied to the upside-down set for left and to the plain set
		// for right, and FlipVertically is applied to that result. Both sources must already be in
		// UpFrames and DownFrames, which fixes the order of these blocks.
		LeftFrames[ANIMATION_IDLE] = ImageTools.FlipVertically( ImageTools.RotateCounterClockwise( UpFrames[ANIMATION_IDLE] ) );
		LeftFrames[ANIMATION_MOVE_UP] = LeftFrames[ANIMATION_IDLE];
		LeftFrames[ANIMATION_MOVE_DOWN] = LeftFrames[ANIMATION_IDLE];
		// Each transition starts from frame 0 of this gravity's idle set, so it inherits the
		// rotation and flip applied above.
		LeftFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition( LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT );
		LeftFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition( LeftFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT );

		RightFrames[ANIMATION_IDLE] = ImageTools.FlipVertically( ImageTools.RotateCounterClockwise( DownFrames[ANIMATION_IDLE] ) );
		RightFrames[ANIMATION_MOVE_UP] = RightFrames[ANIMATION_IDLE];
		RightFrames[ANIMATION_MOVE_DOWN] = RightFrames[ANIMATION_IDLE];
		RightFrames[ANIMATION_MOVE_LEFT] = await ImageTools.MakeTransition( RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_LEFT );
		RightFrames[ANIMATION_MOVE_RIGHT] = await ImageTools.MakeTransition( RightFrames[ANIMATION_IDLE][0], null, ImageTools.TRANSITION_ROTATE_RIGHT );

		// Only left and right get an order list; idle, up and down have none, so GetImage always
		// shows their frame 0.
		FrameOrder[ANIMATION_MOVE_LEFT] = new int[] { 0,1,2,3,4,5,6,7,8,9,10,11 };
		FrameOrder[ANIMATION_MOVE_RIGHT] = new int[] { 0,1,2,3,4,5,6,7,8,9,10,11 };
	}

	// Determines which animation should be displayed at this position
	public static int DetermineAnimation( int X, int Y )
	{
		// A cell moving diagonally or not at all gets ANIMATION_IDLE; FrontDY 1 with FrontDX 0
		// gives ANIMATION_MOVE_DOWN.
		if( Current.FrontDX[X,Y] == 0 && Current.FrontDY[X,Y] < 0 )
			return ANIMATION_MOVE_UP;
		if( Current.FrontDX[X,Y] == 0 && Current.FrontDY[X,Y] > 0 )
			return ANIMATION_MOVE_DOWN;
		if( Current.FrontDX[X,Y] < 0 && Current.FrontDY[X,Y] == 0 )
			return ANIMATION_MOVE_LEFT;
		if( Current.FrontDX[X,Y] > 0 && Current.FrontDY[X,Y] == 0 )
			return ANIMATION_MOVE_RIGHT;

		return ANIMATION_IDLE;
	}

	/// <summary>
	/// Rewrites a screen move as a move relative to gravity. Example: under GRAVITY_RIGHT a
	/// screen-down move returns MOVE_LEFT. Under any gravity other than up, left or right, and for
	/// the idle animation, the input comes back as is.
	/// </summary>
	public static int GetGravityRelativeAnimation( int Animation )
	{
		switch( Current.Gravity )
		{
			case Playfield.GRAVITY_UP :
				switch( Animation )
				{
					case ANIMATION_MOVE_UP:		return ANIMATION_MOVE_DOWN;
					case ANIMATION_MOVE_DOWN:	return ANIMATION_MOVE_UP;
					case ANIMATION_MOVE_LEFT:	return ANIMATION_MOVE_RIGHT;
					case ANIMATION_MOVE_RIGHT:	return ANIMATION_MOVE_LEFT;
				}
			break;
			case Playfield.GRAVITY_LEFT :
				switch( Animation )
				{
					case ANIMATION_MOVE_UP:		return ANIMATION_MOVE_LEFT;
					case ANIMATION_MOVE_DOWN:	return ANIMATION_MOVE_RIGHT;
					case ANIMATION_MOVE_LEFT:	return ANIMATION_MOVE_DOWN;
					case ANIMATION_MOVE_RIGHT:	return ANIMATION_MOVE_UP;
				}
			break;
			case Playfield.GRAVITY_RIGHT :
				switch( Animation )
				{
					case ANIMATION_MOVE_UP:		return ANIMATION_MOVE_RIGHT;
					case ANIMATION_MOVE_DOWN:	return ANIMATION_MOVE_LEFT;
					case ANIMATION_MOVE_LEFT:	return ANIMATION_MOVE_UP;
					case ANIMATION_MOVE_RIGHT:	return ANIMATION_MOVE_DOWN;
				}
			break;
		}
		return Animation;
	}

	public static Texture GetImage( int X, int Y )
	{
		int Anim       = GetGravityRelativeAnimation( DetermineAnimation( X, Y ) );
		int Frame      = 0;

		// Current.Frame must stay within 0 to 11, because with 12 entries the cycle term
		// CyclesElapsed % 1 * 12 is always 0. For example, Current.Frame 5 selects order entry 5.
		if( FrameOrder.ContainsKey( Anim ) )
			Frame = FrameOrder[Anim][Current.CyclesElapsed % ( FrameOrder[Anim].Length / 12 ) * 12 + Current.Frame];

		switch( Current.Gravity )
		{
			case Playfield.GRAVITY_UP:    return UpFrames   [Anim][Frame];
			case Playfield.GRAVITY_LEFT:  return LeftFrames [Anim][Frame];
			case Playfield.GRAVITY_RIGHT: return RightFrames[Anim][Frame];
			default:		    return DownFrames [Anim][Frame];
		}
	}
}
