/*
 * Supplies the texture for a bomb tile at a grid position. Init must run first: it fetches the
 * ImageTools and Playfield nodes and fills the static frame tables. GetImage then turns the cell's
 * front offsets into a move and remaps that move relative to gravity. It picks a frame number and
 * reads the table for the current gravity. All state is static and shared by every bomb tile.
 */
using System.Collections.Generic;
using Godot;

public class Bomb : Node
{
	/// <summary>
	/// Both stay null until Init runs, and the other methods all read Current.
	/// </summary>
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
	/// <summary>
	/// Holds entries only for animations with more than one frame; GetImage uses frame 0 for any
	/// animation missing here.
	/// </summary>
	public static Dictionary<int,int[]> FrameOrder;

	// Called after forming of tiles
	public static void Init()
	{
		ImageTools = ( Engine.GetMainLoop() as SceneTree ).CurrentScene.GetNode<ImageTools>( "/root/App/ImageTools" );
		Current = ( Engine.GetMainLoop() as SceneTree ).CurrentScene.GetNode<Playfield>( "/root/App/Current" );

		UpFrames = new Dictionary<int,Texture[]>();
		DownFrames = new Dictionary<int,Texture[]>();
		LeftFrames = new Dictionary<int,Texture[]>();
		RightFrames = new Dictionary<int,Texture[]>();
		FrameOrder = new Dictionary<int,int[]>();

		// Load anims
		DownFrames[ANIMATION_IDLE] = ImageTools.LoadFrames( "Bomb/Bomb", 1 );
		// Idle, up and down each load a single frame from one path, so they show the same image.
		// Left and right load 12 frames each, matching the 12-entry lists in FrameOrder.
		DownFrames[ANIMATION_MOVE_UP] = ImageTools.LoadFrames( "Bomb/Bomb", 1 );
		DownFrames[ANIMATION_MOVE_DOWN] = ImageTools.LoadFrames( "Bomb/Bomb", 1 );
		DownFrames[ANIMATION_MOVE_LEFT] = ImageTools.LoadFrames( "Bomb/Bomb Left", 12 );
		DownFrames[ANIMATION_MOVE_RIGHT] = ImageTools.LoadFrames( "Bomb/Bomb Right", 12 );
		FrameOrder[ANIMATION_MOVE_LEFT] = new int[] { 0,1,2,3,4,5,6,7,8,9,10,11 };
		FrameOrder[ANIMATION_MOVE_RIGHT] = new int[] { 0,1,2,3,4,5,6,7,8,9,10,11 };

		// Use the same frames for every gravity direction
		for( int I=0; I<ANIM_COUNT; I++ )
			LeftFrames[I]  = DownFrames[I];
		// Each loop copies array references, so all four dictionaries end up pointing at the very
		// Texture arrays loaded into DownFrames.
		for( int I=0; I<ANIM_COUNT; I++ )
			UpFrames[I]    = LeftFrames[I];
		for( int I=0; I<ANIM_COUNT; I++ )
			RightFrames[I]  = UpFrames[I];
	}

	// Determines which animation should be displayed at this position
	public static int DetermineAnimation( int X, int Y )
	{
		// Only a move along one axis counts, and a diagonal offset or none at all yields
		// ANIMATION_IDLE. Example: FrontDX -1 with FrontDY 0 gives ANIMATION_MOVE_LEFT.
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
	/// Maps a screen-space move onto the direction relative to gravity. Under Playfield.GRAVITY_UP, a
	/// screen-up move counts as "down", the direction of falling. Any gravity not listed, and the
	/// idle case, pass through unchanged.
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
			// Under GRAVITY_LEFT a screen-left move becomes MOVE_DOWN and a screen-up move becomes
			// MOVE_LEFT.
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

		// With a 12-entry order list, Length / 12 is 1 and CyclesElapsed % 1 is 0, so the index
		// reduces to Current.Frame, which must lie in 0 to 11. A 24-entry list would switch
		// between its two blocks of 12 as CyclesElapsed turns even or odd.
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
