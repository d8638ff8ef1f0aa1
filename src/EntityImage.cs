/*
 * Builds the entity graphics at startup and keeps them in public fields for the rest of the game.
 * _Ready loads base PNGs, runs the entity classes' Init methods, and then GenerateGraphics derives
 * rotated, tinted, cropped and animated variants from them. Simple variants are made directly with
 * Image.BlendRect or the ImageTools rotate and flip helpers. Richer ones are composed as sprites
 * in an ImageTools viewport, rendered for one frame and cut back into per-slot textures.
 * Direction-keyed results use dictionary keys 1 to 4, and the GraphicsGenerated signal fires only
 * after the final step has filled the two TileSets.
 */
using Godot;
using System.Collections.Generic;
using System.Threading.Tasks;

public class EntityImage : Node
{
	/// <summary>
	/// Emitted as the last step of _Ready, after GenerateGraphics completes; until then many of the
	/// fields below are null or only partly filled, so readers should wait for it.
	/// </summary>
	[Signal]
	delegate void GraphicsGenerated();

	/// <summary>
	/// Node references fetched in _Ready from fixed paths under /root/App. ImageTools supplies the
	/// rotation, transition, alpha and viewport helpers used throughout.
	/// </summary>
	public App App;
	public ImageTools ImageTools;

	/// <summary>
	/// Read only in MakeTileSet, for the player's first Down frame, so its Player must already have
	/// frames when GenerateGraphics reaches that step.
	/// </summary>
	public Playfield Current;

	/// <summary>
	/// Untinted door animations of 13 numbered PNGs each. MakeDoor and MakeDoorRemote tint them
	/// with KeyColors into Door and DoorRemote.
	/// </summary>
	public Texture[]
	MonochromeDoor,
	MonochromeDoorRemote;
	/// <summary>
	/// Untinted single images that MakeKey, MakeKeySmall and MakeDoorRemoteButton colour with
	/// KeyColors through sprite Modulate.
	/// </summary>
	public Texture
	MonochromeKey,
	MonochromeKeySmall,
	MonochromeDoorRemoteButton;

	public Texture
	WallSquare,
	WallRound;
	public Texture[]
	WallMagicActive,
	WallMagicFading,
	WallTitaniumMagicFading;
	/// <summary>
	/// Kept as Image rather than Texture so MakeWallTitanium can pass them straight to the Image
	/// overload of MakeWallCombinations. MakeChar wraps the square one in a new ImageTexture when
	/// it needs a texture.
	/// </summary>
	public Image
	WallTitaniumSquare,
	WallTitaniumRound;
	public Texture
	WallAcidSquare,
	WallAcidRound;
	public Texture
	AcidUp,
	AcidDown,
	AcidLeft,
	AcidRight;
	public Texture[]
	AcidSplashUp,
	AcidSplashDown,
	AcidSplashLeft,
	AcidSplashRight;
	public Texture[]
	Amoeba;
	public Texture
	AmoebaEdgeUp,
	AmoebaEdgeDown,
	AmoebaEdgeLeft,
	AmoebaEdgeRight;
	public Texture[]
	AmoebaGrowingUp,
	AmoebaGrowingDown,
	AmoebaGrowingLeft,
	AmoebaGrowingRight;
	/// <summary>
	/// Dictionaries keyed 1 to 4, here and below, hold one frame sequence per direction. The
	/// builders store the source entity's Up, Down, Left and Right frames under keys 1, 2, 3 and 4.
	/// </summary>
	public Dictionary<int, Texture[]>
	AmoebaMorphingToBoulder;
	public Texture[]
	AmoebaMorphingToEmerald;
	public Texture[]
	BeaconActive;
	public Texture
	BeaconInactive,
	BeaconLight;
	public Texture
	BombInMud,
	BoulderInMud;
	public Dictionary<int, Texture[]>
	BoulderDissolving,
	BoulderMorphingToEmerald;
	public Texture[]
	ButterflyUp,
	ButterflyDown,
	ButterflyLeft,
	ButterflyRight,
	ButterflyRotating,
	Char,
	DigUp,
	DigDown,
	DigLeft,
	DigRight;
	public Texture
	DynamiteSmall,
	DynamiteSmallNone;
	public Texture[]
	KeySmall,
	DoorRemoteButton;
	public Texture
	KeySmallNone;
	public Color
	KeyColorNone;
	public Texture[]
	Dirt;
	public Texture
	DirtEdgeUp,
	DirtEdgeDown,
	DirtEdgeLeft,
	DirtEdgeRight;
	/// <summary>
	/// Indexed [colour, frame]: six rows, one per KeyColors entry, by 13 frames of the monochrome
	/// door art. MakeTileSet uses frames 0 and 12 of each row.
	/// </summary>
	public Texture[,]
	Door,
	DoorRemote;
	public Texture
	Doorway,
	DoorwayRemote;
	/// <summary>
	/// Only key 2 is loaded from disk. Keys 3, 1 and 4 are one, two and three clockwise quarter
	/// turns of it.
	/// </summary>
	public Dictionary<int, Texture>
	Dynamite;
	/// <summary>
	/// DynamiteLit uses the same rotate-from-key-2 scheme in _Ready. DynamitePlacing and
	/// DynamiteTaken are transitions built from the four Dynamite stills.
	/// </summary>
	public Dictionary<int, Texture[]>
	DynamiteLit,
	DynamitePlacing,
	DynamiteTaken;
	public Texture[]
	EmeraldDissolving,
	EmeraldInWall;
	public Dictionary<int, Texture[]>
	EmeraldMorphingToSapphire;
	public Texture[]
	EmeraldTaken;
	public Texture
	ExitClosed;
	public Texture[]
	ExitOpen,
	Explosion,
	ExplodeToEmerald;
	public Dictionary<int, Texture[]>
	ExplodeToSapphire;
	public Texture[]
	FireflyUp,
	FireflyDown,
	FireflyLeft,
	FireflyRight,
	FireflyRotating;
	public Dictionary<int, Texture[]>
	Key,
	SapphireCrushing,
	SapphireDissolving,
	SapphireInWall;
	/// <summary>
	/// Indexed [direction][colour, frame]. For each of the four directions there are six colours by
	/// 12 frames of the zoom-out transition of the matching Key texture.
	/// </summary>
	public Dictionary<int, Texture[,]>
	KeyTaken;
	public Texture[]
	Mud;
	public Dictionary<int, Texture[]>
	NutCracking;
	public Texture
	GravityFlip,
	GravityTurnCW,
	GravityTurnCCW,
	GravityUp,
	GravityDown,
	GravityLeft,
	GravityRight;
	public Dictionary<int, Texture[]>
	SapphireMorphingToBoulder,
	SapphireTaken;
	/// <summary>
	/// Wall, WallAcid and WallTitanium each hold 16 textures indexed by the corner mask described
	/// at MakeWallCombinations. WallHole holds the Entity.WALL_HOLE_VARIATIONS loaded frames.
	/// </summary>
	public Texture[]
	Wall,
	WallAcid,
	WallHole;
	public Texture
	WallGrowingHorizontal;
	public Texture[]
	WallGrowingHorizontalLeft,
	WallGrowingHorizontalRight;
	public Texture
	WallGrowingVertical;
	public Texture[]
	WallGrowingVerticalUp,
	WallGrowingVerticalDown;
	public Texture
	WallTitaniumGrowingHorizontal;
	public Texture[]
	WallTitaniumGrowingHorizontalLeft,
	WallTitaniumGrowingHorizontalRight;
	public Texture
	WallTitaniumGrowingVertical;
	public Texture[]
	WallTitaniumGrowingVerticalUp,
	WallTitaniumGrowingVerticalDown;
	public Texture
	WallMagic;
	public Texture
	WallTitaniumMagic;
	public Texture[]
	WallTitaniumMagicActive,
	WallTitanium;
	public Texture
	WallTitaniumBlank;

	/// <summary>
	/// Six tints shared by keys, doors, remote doors, buttons and small HUD keys, so index c is the
	/// same colour in each of them. KeyColorNone is the grey used for KeySmallNone.
	/// </summary>
	public Color[]
	KeyColors;

	public Texture
	Grid;
	/// <summary>
	/// Two tile sets with the same IDs. Tiles holds the plain textures, and TilesWithGrid holds
	/// each one with the Grid image blended on top.
	/// </summary>
	public TileSet
	Tiles,
	TilesWithGrid;

	/// <summary>
	/// An async void lifecycle hook, so nothing awaits it and other nodes can run before the
	/// awaited Init calls and GenerateGraphics finish. The GraphicsGenerated signal is the only
	/// completion point.
	/// </summary>
	public async override void _Ready()
	{
		App = GetNode<App>( "/root/App" );
		ImageTools = GetNode<ImageTools>( "/root/App/ImageTools" );

		Current = GetNode<Playfield>( "/root/App/Current" );

		// These base textures are read by the builders in GenerateGraphics, so each must be
		// assigned before that call.
		MonochromeDoor = LoadFrames( "Door/Door", 13 );
		MonochromeDoorRemote = LoadFrames( "Door Remote/Door Remote", 13 );
		MonochromeDoorRemoteButton = GD.Load<Texture>( "res://Graphics/Entity/Door Remote Button/Door Remote Button.png" );
		MonochromeKey = GD.Load<Texture>( "res://Graphics/Entity/Key/Key.png" );
		MonochromeKeySmall = GD.Load<Texture>( "res://Graphics/HUD/Key Small Monochrome.png" );
		DynamiteSmall = GD.Load<Texture>( "res://Graphics/HUD/Dynamite Small.png" );
		DynamiteSmallNone = GD.Load<Texture>( "res://Graphics/HUD/Dynamite Small None.png" );
		AcidUp = GD.Load<Texture>( "res://Graphics/Entity/Acid/Acid Up.png" );
		AcidSplashUp = LoadFrames( "Acid/Acid Splash", 12 );
		Amoeba = LoadFrames( "Amoeba/Amoeba", 64 );
		AmoebaEdgeUp = GD.Load<Texture>( "res://Graphics/Entity/Amoeba/Amoeba Edge Up.png" );
		BeaconInactive = GD.Load<Texture>( "res://Graphics/Entity/Beacon/Beacon.png" );
		BeaconLight = GD.Load<Texture>( "res://Graphics/Entity/Beacon/Beacon Light.png" );
		DirtEdgeUp = GD.Load<Texture>( "res://Graphics/Entity/Dirt/Dirt Edge Up.png" );
		Doorway = GD.Load<Texture>( "res://Graphics/Entity/Door/Doorway.png" );
		DoorwayRemote = GD.Load<Texture>( "res://Graphics/Entity/Door Remote/Doorway Remote.png" );
		// Each step rotates the previous result clockwise, so 3 is a quarter turn from 2, 1 is a
		// half turn, and 4 is three quarter turns.
		Dynamite = new Dictionary<int, Texture>();
		Dynamite[2] = GD.Load<Texture>( "res://Graphics/Entity/Dynamite/Dynamite.png" );
		Dynamite[3] = ImageTools.RotateClockwise( Dynamite[2] );
		Dynamite[1] = ImageTools.RotateClockwise( Dynamite[3] );
		Dynamite[4] = ImageTools.RotateClockwise( Dynamite[1] );
		ExitClosed = GD.Load<Texture>( "res://Graphics/Entity/Exit/Exit Closed.png" );
		ExitOpen = LoadFrames( "Exit/Exit Open", 2 );

		// The entity classes set up their own frame tables here. GenerateGraphics reads Bomb,
		// Boulder, Ghost, Emerald, Monkey, Sapphire and Nut frames for transitions, overlays and
		// tiles, so these calls must come first. Four of them are awaited.
		Bomb.Init();
		await Boulder.Init();
		Ghost.Init();
		await Emerald.Init();
		Monkey.Init();
		await Sapphire.Init();
		await Nut.Init();

		// The count comes from Entity.MUD_VARIATIONS, and the alpha loop further down uses the
		// same constant, so the two stay in step.
		Mud = LoadFrames( "Mud/Mud", Entity.MUD_VARIATIONS );
		GravityFlip = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Flip.png" );
		GravityTurnCW = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Turn CW.png" );
		GravityTurnCCW = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Turn CCW.png" );
		GravityUp = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Up.png" );
		GravityDown = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Down.png" );
		GravityLeft = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Left.png" );
		GravityRight = GD.Load<Texture>( "res://Graphics/Entity/Gravity/Gravity Right.png" );

		WallHole = LoadFrames( "Wall/Wall Hole", Entity.WALL_HOLE_VARIATIONS );
		WallSquare = GD.Load<Texture>( "res://Graphics/Entity/Wall/Wall Square.png" );
		WallRound = GD.Load<Texture>( "res://Graphics/Entity/Wall/Wall Round.png" );
		WallGrowingHorizontal = GD.Load<Texture>( "res://Graphics/Entity/Wall/Wall Growing Horizontal.png" );
		WallGrowingVertical = GD.Load<Texture>( "res://Graphics/Entity/Wall/Wall Growing Vertical.png" );
		WallTitaniumGrowingHorizontal = GD.Load<Texture>( "res://Graphics/Entity/Wall Titanium/Wall Titanium Growing Horizontal.png" );
		WallTitaniumGrowingVertical = GD.Load<Texture>( "res://Graphics/Entity/Wall Titanium/Wall Titanium Growing Vertical.png" );
		WallAcidSquare = GD.Load<Texture>( "res://Graphics/Entity/Wall Acid/Wall Acid Square.png" );
		WallAcidRound = GD.Load<Texture>( "res://Graphics/Entity/Wall Acid/Wall Acid Round.png" );
		WallMagic = GD.Load<Texture>( "res://Graphics/Entity/Wall Magic/Wall Magic.png" );
		WallTitaniumMagic = GD.Load<Texture>( "res://Graphics/Entity/Wall Titanium Magic/Wall Titanium Magic.png" );
		WallTitaniumMagicActive = LoadFrames( "Wall Titanium Magic/Wall Titanium Magic Active", 12 );
		// Loaded as Image to match the field type. Unlike the wall textures above, these get no
		// AddAlphaChannel pass.
		WallTitaniumSquare = GD.Load<Image>( "res://Graphics/Entity/Wall Titanium/Wall Titanium Square.png" );
		WallTitaniumRound = GD.Load<Image>( "res://Graphics/Entity/Wall Titanium/Wall Titanium Round.png" );
		WallTitaniumBlank = GD.Load<Texture>( "res://Graphics/Entity/Wall Titanium/Wall Titanium Blank.png" );

		// Initialize image pointers
		AcidSplashDown = new Texture[12];
		AcidSplashLeft = new Texture[12];
		AcidSplashRight = new Texture[12];
		// Sized for Make methods that fill slots by index. Arrays whose Make method assigns a
		// whole MakeTransition or MakeExplodeToGem result, such as EmeraldTaken,
		// AmoebaMorphingToEmerald or ExplodeToEmerald, are replaced by that result rather than
		// filled.
		AmoebaGrowingUp = new Texture[24];
		AmoebaGrowingDown = new Texture[24];
		AmoebaGrowingLeft = new Texture[24];
		AmoebaGrowingRight = new Texture[24];
		AmoebaMorphingToBoulder = new Dictionary<int, Texture[]>();
		AmoebaMorphingToEmerald = new Texture[12];
		BoulderDissolving = new Dictionary<int, Texture[]>();
		BoulderMorphingToEmerald = new Dictionary<int, Texture[]>();
		// Only the Up and Rotating sets come from disk. MakeButterfly fills the other directions
		// by rotation and grows ButterflyRotating to 49 frames.
		ButterflyUp = LoadFrames( "Butterfly/Butterfly Up", 12 );
		ButterflyDown = new Texture[12];
		ButterflyLeft = new Texture[12];
		ButterflyRight = new Texture[12];
		ButterflyRotating = LoadFrames( "Butterfly/Butterfly Rotating", 12 );
		Char = LoadFrames( "Char/Char", Entity.CHAR_COUNT );
		DigUp = LoadFrames( "Dirt/Dig Up", 12 );
		DigDown = new Texture[12];
		DigLeft = new Texture[12];
		DigRight = new Texture[12];
		Dirt = LoadFrames( "Dirt/Dirt", Entity.DIRT_VARIATIONS );
		Door = new Texture[6, 13];
		DoorRemote = new Texture[6, 13];
		DynamiteLit = new Dictionary<int, Texture[]>();
		// The same rotation order as Dynamite, applied to all 32 lit frames at once through the
		// array overload of RotateClockwise.
		DynamiteLit[2] = LoadFrames( "Dynamite/Dynamite Lit", 32 );
		DynamiteLit[3] = ImageTools.RotateClockwise( DynamiteLit[2] );
		DynamiteLit[1] = ImageTools.RotateClockwise( DynamiteLit[3] );
		DynamiteLit[4] = ImageTools.RotateClockwise( DynamiteLit[1] );
		DynamitePlacing = new Dictionary<int, Texture[]>();
		DynamiteTaken = new Dictionary<int, Texture[]>();
		EmeraldDissolving = new Texture[12];
		EmeraldInWall = new Texture[4];
		EmeraldMorphingToSapphire = new Dictionary<int, Texture[]>();
		EmeraldTaken = new Texture[12];
		Explosion = LoadFrames( "Explosion/Explosion", 48 );
		ExplodeToEmerald = new Texture[48];
		ExplodeToSapphire = new Dictionary<int, Texture[]>();
		FireflyUp = LoadFrames( "Firefly/Firefly Up", 12 );
		FireflyDown = new Texture[12];
		FireflyLeft = new Texture[12];
		FireflyRight = new Texture[12];
		FireflyRotating = LoadFrames( "Firefly/Firefly Rotating", 12 );
		Key = new Dictionary<int, Texture[]>();
		KeyTaken = new Dictionary<int, Texture[,]>();
		KeySmall = new Texture[6];
		DoorRemoteButton = new Texture[6];
		NutCracking = new Dictionary<int, Texture[]>();
		SapphireCrushing = new Dictionary<int, Texture[]>();
		SapphireDissolving = new Dictionary<int, Texture[]>();
		SapphireInWall = new Dictionary<int, Texture[]>();
		SapphireMorphingToBoulder = new Dictionary<int, Texture[]>();
		SapphireTaken = new Dictionary<int, Texture[]>();
		WallGrowingHorizontalLeft = new Texture[24];
		WallGrowingHorizontalRight = new Texture[24];
		WallGrowingVerticalUp = new Texture[24];
		WallGrowingVerticalDown = new Texture[24];
		WallTitaniumGrowingHorizontalLeft = new Texture[24];
		WallTitaniumGrowingHorizontalRight = new Texture[24];
		WallTitaniumGrowingVerticalUp = new Texture[24];
		WallTitaniumGrowingVerticalDown = new Texture[24];
		WallMagicActive = new Texture[12];
		WallMagicFading = new Texture[12];
		WallTitaniumMagicFading = new Texture[12];

		// Each AddAlphaChannel result replaces its field. Later steps therefore work from the
		// converted version, for example MakeMagicWallActive reading WallMagic and
		// MakeGrowingWallGrowing reading WallGrowingHorizontal and WallGrowingVertical. Only
		// Dirt[0] is converted, not the other dirt variations.
		Dirt[0] = ImageTools.AddAlphaChannel( Dirt[0] );
		ExitClosed = ImageTools.AddAlphaChannel( ExitClosed );
		WallSquare = ImageTools.AddAlphaChannel( WallSquare );
		WallGrowingHorizontal = ImageTools.AddAlphaChannel( WallGrowingHorizontal );
		WallGrowingVertical = ImageTools.AddAlphaChannel( WallGrowingVertical );
		WallTitaniumGrowingHorizontal = ImageTools.AddAlphaChannel( WallTitaniumGrowingHorizontal );
		WallTitaniumGrowingVertical = ImageTools.AddAlphaChannel( WallTitaniumGrowingVertical );
		WallAcidSquare = ImageTools.AddAlphaChannel( WallAcidSquare );
		WallMagic = ImageTools.AddAlphaChannel( WallMagic );
		WallTitaniumMagic = ImageTools.AddAlphaChannel( WallTitaniumMagic );

		// Every mud variation and every amoeba frame is converted the same way. The mud bound is
		// the constant, while the amoeba bound is the array length, 64 as loaded.
		for ( int i = 0; i < Entity.MUD_VARIATIONS; i++ )
		{
			Mud[i] = ImageTools.AddAlphaChannel( Mud[i] );
		}

		for ( int i = 0; i < Amoeba.Length; i++ )
		{
			Amoeba[i] = ImageTools.AddAlphaChannel( Amoeba[i] );
		}

		// Must be set before GenerateGraphics, because MakeKey, MakeDoor, MakeDoorRemote,
		// MakeKeySmall and MakeDoorRemoteButton tint with these.
		KeyColors = new Color[6];
		KeyColors[0] = new Color( 0.75f, 0.125f, 0.125f );
		KeyColors[1] = new Color( 0.08f, 0.47f, 0.08f );
		KeyColors[2] = new Color( 0.25f, 0.25f, 0.90f );
		KeyColors[3] = new Color( 0.6f, 0.6f, 0.1f );
		KeyColors[4] = new Color( 0.666f, 0.1f, 0.666f );
		KeyColors[5] = new Color( 0.1f, 0.6f, 0.6f );
		KeyColorNone = new Color( 0.537f, 0.537f, 0.537f );

		// Grid and both TileSets must exist before GenerateGraphics, whose final step,
		// MakeTileSet, adds tiles through AddTile.
		Grid = GD.Load<Texture>( "res://Graphics/Grid.png" );
		Tiles = new TileSet();
		TilesWithGrid = new TileSet();

		await GenerateGraphics();

		EmitSignal( "GraphicsGenerated" );
	}

	public Texture[] LoadFrames( string Name, int Frames )
	{
		Texture[] Result = new Texture[Frames];

		for ( int i = 0; i < Frames; i++ )
		{
			Result[i] = GD.Load<Texture>( string.Format( "res://Graphics/Entity/{0} {1:00}.png", Name, i + 1 ) );
		}

		return Result;
	}

	/// <summary>
	/// The builders run in a fixed order because later ones read earlier results. MakeWall and
	/// MakeWallTitanium come before the magic-wall fades, MakeKey before MakeKeyTaken, and MakeChar
	/// before MakeTileSet. MakeTileSet reads nearly every field, so it runs last. The awaited steps
	/// run one after another, each finishing before the next starts.
	/// </summary>
	public async Task GenerateGraphics()
	{
		MakeWall();
		MakeWallAcid();
		MakeWallTitanium();
		MakeAcid();
		MakeDirt();
		MakeAmoeba();
		MakeButterfly();
		MakeFirefly();
		MakeAcidSplashes();
		await MakeBeaconActive();
		await MakeSapphireCrushing();
		MakeEmeraldInWall();
		MakeSapphireInWall();
		MakeMagicWallActive();
		await MakeEmeraldTaken();
		await MakeSapphireTaken();
		await MakeDynamitePlacing();
		await MakeDynamiteTaken();
		await MakeKey();
		await MakeDoor();
		await MakeDoorRemote();
		await MakeKeyTaken();
		await MakeKeySmall();
		await MakeDoorRemoteButton();
		MakeGrowingWallGrowing();
		MakeTitaniumGrowingWallGrowing();
		await MakeExplodeToEmerald();
		await MakeExplodeToSapphire();
		await MakeWallMagicFading();
		await MakeWallTitaniumMagicFading();
		await MakeNutCracking();
		await MakeAmoebaMorphingToBoulder();
		await MakeAmoebaMorphingToEmerald();
		await MakeBoulderMorphingToEmerald();
		await MakeEmeraldMorphingToSapphire();
		await MakeSapphireMorphingToBoulder();
		await MakeBoulderDissolving();
		await MakeEmeraldDissolving();
		await MakeSapphireDissolving();
		await MakeEntitiesInMud();
		MakeChar();
		MakeTileSet();
	}

	/// <summary>
	/// Pulls the Image data out of both textures and hands it to the Image overload.
	/// </summary>
	public Texture[] MakeWallCombinations( Texture SquareTexture, Texture RoundTexture )
	{
		return MakeWallCombinations( SquareTexture.GetData(), RoundTexture.GetData() );
	}

	/// <summary>
	/// Produces 16 48×48 tiles for i from 0 to 15. Each 24×24 quadrant is copied from the same
	/// quadrant of RoundImage when i ANDed with that corner's Entity.CORNER_BIT constant is
	/// non-zero, and from SquareImage otherwise. Index 0 matches no bit, so it is entirely square
	/// art. The magic-wall fades start from that frame.
	/// </summary>
	public Texture[] MakeWallCombinations( Image SquareImage, Image RoundImage )
	{
		Texture[] Result = new Texture[16];
		for ( int i = 0; i < 16; i++ )
		{
			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( ( i & Entity.CORNER_BIT_TOP_LEFT ) > 0 ? RoundImage : SquareImage, new Rect2(  0.0f,  0.0f, 24, 24 ), new Vector2(  0.0f,  0.0f ) );
			NewImage.BlendRect( ( i & Entity.CORNER_BIT_TOP_RIGHT ) > 0 ? RoundImage : SquareImage, new Rect2( 24.0f,  0.0f, 24, 24 ), new Vector2( 24.0f,  0.0f ) );
			NewImage.BlendRect( ( i & Entity.CORNER_BIT_BOTTOM_LEFT ) > 0 ? RoundImage : SquareImage, new Rect2(  0.0f, 24.0f, 24, 24 ), new Vector2(  0.0f, 24.0f ) );
			NewImage.BlendRect( ( i & Entity.CORNER_BIT_BOTTOM_RIGHT ) > 0 ? RoundImage : SquareImage, new Rect2( 24.0f, 24.0f, 24, 24 ), new Vector2( 24.0f, 24.0f ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			Result[i] = NewTexture;
		}
		return Result;
	}

	/// <summary>
	/// Rotates clockwise one step at a time: Up gives Right, Right gives Down and Down gives Left.
	/// Each direction is therefore one more quarter turn of the Up art. MakeAmoeba, MakeAcid and
	/// MakeAcidSplashes use the same chain.
	/// </summary>
	public void MakeDirt()
	{
		for ( int i = 0; i < 12; i++ )
		{
			DigRight[i] = ImageTools.RotateClockwise( DigUp[i] );
			DigDown[i] = ImageTools.RotateClockwise( DigRight[i] );
			DigLeft[i] = ImageTools.RotateClockwise( DigDown[i] );
		}

		DirtEdgeRight = ImageTools.RotateClockwise( DirtEdgeUp );
		DirtEdgeDown = ImageTools.RotateClockwise( DirtEdgeRight );
		DirtEdgeLeft = ImageTools.RotateClockwise( DirtEdgeDown );
	}

	public void MakeButterfly()
	{
		for ( int i = 0; i < 12; i++ )
		{
			ButterflyRight[i] = ImageTools.RotateClockwise( ButterflyUp[i] );
			ButterflyDown[i] = ImageTools.RotateClockwise( ButterflyRight[i] );
			ButterflyLeft[i] = ImageTools.RotateClockwise( ButterflyDown[i] );
		}

		// Grows the 12 loaded frames to 49 while keeping them at slots 0 to 11. Slot 12 is frame 0
		// turned clockwise. The first loop writes vertical flips of slots 0 to 11 into slots 24
		// down to 13. The second loop reads slots 0 to 23, including those the first loop filled,
		// and writes their horizontal flips into 47 down to 24, so slot 24 ends with the flip of
		// slot 23. Slot 48 repeats frame 0.
		System.Array.Resize( ref ButterflyRotating, 49 );

		ButterflyRotating[12] = ImageTools.RotateClockwise( ButterflyRotating[0] );
		for ( int i = 0; i <= 11; i++ )
		{
			ButterflyRotating[24 - i] = ImageTools.FlipVertically( ButterflyRotating[i] );
		}
		for ( int i = 0; i <= 23; i++ )
		{
			ButterflyRotating[47 - i] = ImageTools.FlipHorizontally( ButterflyRotating[i] );
		}
		ButterflyRotating[48] = ButterflyRotating[0];
	}

	public void MakeFirefly()
	{
		for ( int i = 0; i < 12; i++ )
		{
			FireflyRight[i] = ImageTools.RotateClockwise( FireflyUp[i] );
			FireflyDown[i] = ImageTools.RotateClockwise( FireflyRight[i] );
			FireflyLeft[i] = ImageTools.RotateClockwise( FireflyDown[i] );
		}

		// Same 49-frame mirror construction as MakeButterfly, applied to the firefly frames.
		System.Array.Resize( ref FireflyRotating, 49 );

		FireflyRotating[12] = ImageTools.RotateClockwise( FireflyRotating[0] );
		for ( int i = 0; i <= 11; i++ )
		{
			FireflyRotating[24 - i] = ImageTools.FlipVertically( FireflyRotating[i] );
		}
		for ( int i = 0; i <= 23; i++ )
		{
			FireflyRotating[47 - i] = ImageTools.FlipHorizontally( FireflyRotating[i] );
		}
		FireflyRotating[48] = FireflyRotating[0];
	}

	/// <summary>
	/// The edges use the Up → Right → Down → Left rotation chain. The four growing sets are cropped
	/// from Amoeba[0], which already has alpha added in _Ready.
	/// </summary>
	public void MakeAmoeba()
	{
		AmoebaEdgeRight = ImageTools.RotateClockwise( AmoebaEdgeUp );
		AmoebaEdgeDown = ImageTools.RotateClockwise( AmoebaEdgeRight );
		AmoebaEdgeLeft = ImageTools.RotateClockwise( AmoebaEdgeDown );

		MakeAmoebaGrowingUp();
		MakeAmoebaGrowingDown();
		MakeAmoebaGrowingLeft();
		MakeAmoebaGrowingRight();
	}

	public void MakeAmoebaGrowingUp()
	{
		Image AmoebaImage = Amoeba[0].GetData();
		for ( int i = 0; i < AmoebaGrowingUp.Length; i++ )
		{
			// j is the side of the visible square. 48 / 24 is 2 in integer arithmetic, so frame i
			// shows a square of 2i pixels, from 0 at i = 0 to 46 at i = 23. Because the division
			// is done first, a length that does not divide 48 changes the step; 32 frames would
			// give a step of 1.
			int j = 48 / AmoebaGrowingUp.Length * i;
			// Centred horizontally and resting on the bottom edge. For i = 10: j = 20, x = 14 and
			// y = 28. The same region of Amoeba[0] is copied to the same place, so the crop stays
			// aligned with the full amoeba.
			int x = ( 48 - j ) / 2;
			int y = ( 48 - j );

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( AmoebaImage, new Rect2( x, y, j, j ), new Vector2( x, y ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			AmoebaGrowingUp[i] = NewTexture;
		}
	}

	public void MakeAmoebaGrowingDown()
	{
		Image AmoebaImage = Amoeba[0].GetData();
		for ( int i = 0; i < AmoebaGrowingDown.Length; i++ )
		{
			int j = 48 / AmoebaGrowingDown.Length * i;
			int x = ( 48 - j ) / 2;
			// Same sizes as the Up version, but y = 0 keeps the square against the top edge.
			int y = 0;

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( AmoebaImage, new Rect2( x, y, j, j ), new Vector2( x, y ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			AmoebaGrowingDown[i] = NewTexture;
		}
	}

	public void MakeAmoebaGrowingLeft()
	{
		Image AmoebaImage = Amoeba[0].GetData();
		for ( int i = 0; i < AmoebaGrowingLeft.Length; i++ )
		{
			int j = 48 / AmoebaGrowingLeft.Length * i;
			// Anchored to the right edge at x = 48 − j and centred vertically.
			int x = ( 48 - j );
			int y = ( 48 - j ) / 2;

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( AmoebaImage, new Rect2( x, y, j, j ), new Vector2( x, y ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			AmoebaGrowingLeft[i] = NewTexture;
		}
	}

	public void MakeAmoebaGrowingRight()
	{
		Image AmoebaImage = Amoeba[0].GetData();
		for ( int i = 0; i < AmoebaGrowingRight.Length; i++ )
		{
			int j = 48 / AmoebaGrowingRight.Length * i;
			// Anchored to the left edge and centred vertically.
			int x = 0;
			int y = ( 48 - j ) / 2;

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( AmoebaImage, new Rect2( x, y, j, j ), new Vector2( x, y ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			AmoebaGrowingRight[i] = NewTexture;
		}
	}

	/// <summary>
	/// Makes 12 frames from WallMagic in four 12-row bands. Rows 0–11 and 36–47 are copied
	/// unchanged. Rows 12–23 are drawn twice, 48 pixels apart, at −48 + 2i and 2i, so the band
	/// slides right by 2 pixels per frame. Rows 24–35 are drawn at −2i and 48 − 2i, so that band
	/// slides left. At i = 5 the upper pair sits at −38 and 10 and the lower pair at −10 and 38.
	/// </summary>
	public void MakeMagicWallActive()
	{
		for ( int i = 0; i < 12; i++ )
		{
			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f,  0.0f, 48, 12 ), new Vector2( 0.0f,  0.0f ) );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f, 12.0f, 48, 12 ), new Vector2(  (float)( -48 + i * 2 ), 12.0f ) );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f, 12.0f, 48, 12 ), new Vector2(  (float)(    0 + i * 2 ), 12.0f ) );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f, 24.0f, 48, 12 ), new Vector2(  (float)(    0 - i * 2 ), 24.0f ) );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f, 24.0f, 48, 12 ), new Vector2(  (float)(   48 - i * 2 ), 24.0f ) );
			NewImage.BlendRect( WallMagic.GetData(), new Rect2( 0.0f, 36.0f, 48, 12 ), new Vector2( 0.0f, 36.0f ) );

			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallMagicActive[i] = NewTexture;
		}
	}

	public void MakeGrowingWallGrowing()
	{
		for ( int i = 0; i < 24; i++ )
		{
			// j = 2(i + 1) runs from 2 at i = 0 to 48 at i = 23, so the last frame is the whole
			// tile.
			int j = 2 * ( i + 1 );

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			// Up keeps the bottom j rows of the vertical art and Down the top j rows. Left keeps
			// the rightmost j columns of the horizontal art and Right the leftmost j columns. Each
			// region is copied to the same position, so the wall extends from one edge.
			NewImage.BlendRect( WallGrowingVertical.GetData(), new Rect2( 0, 48 - j, 48, j ), new Vector2( 0, 48 - j ) );
			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallGrowingVerticalUp[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallGrowingVertical.GetData(), new Rect2( 0, 0, 48, j ), new Vector2( 0, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallGrowingVerticalDown[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallGrowingHorizontal.GetData(), new Rect2( 48 - j, 0, j, 48 ), new Vector2( 48 - j, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallGrowingHorizontalLeft[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallGrowingHorizontal.GetData(), new Rect2( 0, 0, j, 48 ), new Vector2( 0, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallGrowingHorizontalRight[i] = NewTexture;
		}
	}

	/// <summary>
	/// Same cropping scheme as MakeGrowingWallGrowing, applied to the titanium growing-wall art.
	/// </summary>
	public void MakeTitaniumGrowingWallGrowing()
	{
		for ( int i = 0; i < 24; i++ )
		{
			int j = 2 * ( i + 1 );

			Image NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallTitaniumGrowingVertical.GetData(), new Rect2( 0, 48 - j, 48, j ), new Vector2( 0, 48 - j ) );
			ImageTexture NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallTitaniumGrowingVerticalUp[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallTitaniumGrowingVertical.GetData(), new Rect2( 0, 0, 48, j ), new Vector2( 0, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallTitaniumGrowingVerticalDown[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallTitaniumGrowingHorizontal.GetData(), new Rect2( 48 - j, 0, j, 48 ), new Vector2( 48 - j, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallTitaniumGrowingHorizontalLeft[i] = NewTexture;

			NewImage = new Image();
			NewImage.Create( 48, 48, false, Image.Format.Rgba8 );
			NewImage.BlendRect( WallTitaniumGrowingHorizontal.GetData(), new Rect2( 0, 0, j, 48 ), new Vector2( 0, 0 ) );
			NewTexture = new ImageTexture();
			NewTexture.CreateFromImage( NewImage );
			WallTitaniumGrowingHorizontalRight[i] = NewTexture;
		}
	}

	/// <summary>
	/// Fills the arrays allocated in _Ready using the Up → Right → Down → Left rotation chain,
	/// frame by frame.
	/// </summary>
	public void MakeAcidSplashes()
	{
		for ( int i = 0; i < 12; i++ )
		{
			AcidSplashRight[i] = ImageTools.RotateClockwise( AcidSplashUp[i] );
			AcidSplashDown[i] = ImageTools.RotateClockwise( AcidSplashRight[i] );
			AcidSplashLeft[i] = ImageTools.RotateClockwise( AcidSplashDown[i] );
		}
	}

	public void MakeWall()
	{
		Wall = MakeWallCombinations( WallSquare, WallRound );
	}

	public void MakeWallAcid()
	{
		WallAcid = MakeWallCombinations( WallAcidSquare, WallAcidRound );
	}

	/// <summary>
	/// Calls the Image overload directly, because the titanium square and round fields are Images.
	/// </summary>
	public void MakeWallTitanium()
	{
		WallTitanium = MakeWallCombinations( WallTitaniumSquare, WallTitaniumRound );
	}

	/// <summary>
	/// Each key pairs Nut's first frame with Emerald's first frame for the same direction: Up for
	/// 1, Down for 2, Left for 3 and Right for 4. The first image gets TRANSITION_FADE_OUT and the
	/// second TRANSITION_ZOOM_IN.
	/// </summary>
	public async Task MakeNutCracking()
	{
		NutCracking[1] = await ImageTools.MakeTransition( Nut.UpFrames[0][0], Emerald.UpFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		NutCracking[2] = await ImageTools.MakeTransition( Nut.DownFrames[0][0], Emerald.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		NutCracking[3] = await ImageTools.MakeTransition( Nut.LeftFrames[0][0], Emerald.LeftFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		NutCracking[4] = await ImageTools.MakeTransition( Nut.RightFrames[0][0], Emerald.RightFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
	}

	/// <summary>
	/// Every direction starts from the same Amoeba[0]; only the boulder target frame changes with
	/// the key.
	/// </summary>
	public async Task MakeAmoebaMorphingToBoulder()
	{
		AmoebaMorphingToBoulder[1] = await ImageTools.MakeTransition( Amoeba[0], Boulder.UpFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		AmoebaMorphingToBoulder[2] = await ImageTools.MakeTransition( Amoeba[0], Boulder.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		AmoebaMorphingToBoulder[3] = await ImageTools.MakeTransition( Amoeba[0], Boulder.LeftFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
		AmoebaMorphingToBoulder[4] = await ImageTools.MakeTransition( Amoeba[0], Boulder.RightFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
	}

	/// <summary>
	/// A single sequence toward Emerald's Down frame. It replaces the 12-slot array allocated in
	/// _Ready.
	/// </summary>
	public async Task MakeAmoebaMorphingToEmerald()
	{
		AmoebaMorphingToEmerald = await ImageTools.MakeTransition( Amoeba[0], Emerald.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_ZOOM_IN );
	}

	/// <summary>
	/// Both images use fade modes here, unlike the nut and amoeba transitions, which zoom the
	/// target in.
	/// </summary>
	public async Task MakeBoulderMorphingToEmerald()
	{
		BoulderMorphingToEmerald[1] = await ImageTools.MakeTransition( Boulder.UpFrames[0][0], Emerald.UpFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		BoulderMorphingToEmerald[2] = await ImageTools.MakeTransition( Boulder.DownFrames[0][0], Emerald.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		BoulderMorphingToEmerald[3] = await ImageTools.MakeTransition( Boulder.LeftFrames[0][0], Emerald.LeftFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		BoulderMorphingToEmerald[4] = await ImageTools.MakeTransition( Boulder.RightFrames[0][0], Emerald.RightFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
	}

	public async Task MakeEmeraldMorphingToSapphire()
	{
		EmeraldMorphingToSapphire[1] = await ImageTools.MakeTransition( Emerald.UpFrames[0][0], Sapphire.UpFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		EmeraldMorphingToSapphire[2] = await ImageTools.MakeTransition( Emerald.DownFrames[0][0], Sapphire.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		EmeraldMorphingToSapphire[3] = await ImageTools.MakeTransition( Emerald.LeftFrames[0][0], Sapphire.LeftFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		EmeraldMorphingToSapphire[4] = await ImageTools.MakeTransition( Emerald.RightFrames[0][0], Sapphire.RightFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
	}

	public async Task MakeSapphireMorphingToBoulder()
	{
		SapphireMorphingToBoulder[1] = await ImageTools.MakeTransition( Sapphire.UpFrames[0][0], Boulder.UpFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		SapphireMorphingToBoulder[2] = await ImageTools.MakeTransition( Sapphire.DownFrames[0][0], Boulder.DownFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		SapphireMorphingToBoulder[3] = await ImageTools.MakeTransition( Sapphire.LeftFrames[0][0], Boulder.LeftFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
		SapphireMorphingToBoulder[4] = await ImageTools.MakeTransition( Sapphire.RightFrames[0][0], Boulder.RightFrames[0][0], ImageTools.TRANSITION_FADE_OUT, ImageTools.TRANSITION_FADE_IN );
	}

	public async Task MakeBoulderDissolving()
	{
		// A null second image with mode 0 requests only the fade-out of the first image, once per
		// direction.
		BoulderDissolving[1] = await ImageTools.MakeTransition( Boulder.UpFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		BoulderDissolving[2] = await ImageTools.MakeTransition( Boulder.DownFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		BoulderDissolving[3] = await ImageTools.MakeTransition( Boulder.LeftFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		BoulderDissolving[4] = await ImageTools.MakeTransition( Boulder.RightFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
	}

	public async Task MakeEmeraldDissolving()
	{
		// A single sequence from Emerald's Down frame, like the other emerald sets.
		EmeraldDissolving = await ImageTools.MakeTransition( Emerald.DownFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
	}

	public async Task MakeSapphireDissolving()
	{
		SapphireDissolving[1] = await ImageTools.MakeTransition( Sapphire.UpFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		SapphireDissolving[2] = await ImageTools.MakeTransition( Sapphire.DownFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		SapphireDissolving[3] = await ImageTools.MakeTransition( Sapphire.LeftFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
		SapphireDissolving[4] = await ImageTools.MakeTransition( Sapphire.RightFrames[0][0], null, ImageTools.TRANSITION_FADE_OUT, 0 );
	}

	public async Task MakeBeaconActive()
	{
		// The inactive beacon gets mode 0 and the light gets TRANSITION_FADE_OUT. MakeTileSet
		// registers frame 0 of the result.
		BeaconActive = await ImageTools.MakeTransition( BeaconInactive, BeaconLight, 0, ImageTools.TRANSITION_FADE_OUT );
	}

	/// <summary>
	/// Needs MakeKey to have filled all four directions. For each direction and colour it runs a
	/// zoom-out transition on the coloured key and copies frames 0 to 11 into that colour's row, 24
	/// awaited transitions in all.
	/// </summary>
	public async Task MakeKeyTaken()
	{
		for ( int Gravity = 1; Gravity <= 4; ++Gravity )
		{
			KeyTaken[Gravity] = new Texture[6, 12];
			for ( int color = 0; color < 6; color++ )
			{
				Texture[] Textures = await ImageTools.MakeTransition( Key[Gravity][color], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
				for ( int frame = 0; frame < 12; frame++ )
				{
					KeyTaken[Gravity][color, frame] = Textures[frame];
				}
			}
		}
	}

	/// <summary>
	/// Renders the HUD key at its own 29×19 size instead of the 48-pixel slot layout, so each
	/// result is a whole-viewport screenshot rather than a cut frame. One sprite is reused: first
	/// grey for KeySmallNone, then six recolourings. Each change waits for frame_post_draw so the
	/// screenshot shows the new tint.
	/// </summary>
	public async Task MakeKeySmall()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 1 );

		Viewport.Size = new Vector2( 29, 19 );

		Sprite Layer1 = new Sprite();
		Layer1.Texture = MonochromeKeySmall;
		Layer1.Modulate = KeyColorNone;
		// Half of 29×19, so the centred sprite sits in the middle of the viewport.
		Layer1.Position = new Vector2( 14.5f, 9.5f );
		Viewport.AddChild( Layer1 );

		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		KeySmallNone = ImageTools.GetViewportScreenshot( Viewport );

		for ( int i = 0; i < 6; i++ )
		{
			Layer1.Modulate = KeyColors[i];

			await ToSignal( VisualServer.Singleton, "frame_post_draw" );
			KeySmall[i] = ImageTools.GetViewportScreenshot( Viewport );
		}

		ImageTools.FreeViewport( Viewport );
	}

	public async Task MakeDynamitePlacing()
	{
		// Each direction zooms in from the matching rotated Dynamite still, using the same keys as
		// Dynamite.
		DynamitePlacing[1] = await ImageTools.MakeTransition( Dynamite[1], null, ImageTools.TRANSITION_ZOOM_IN, 0 );
		DynamitePlacing[2] = await ImageTools.MakeTransition( Dynamite[2], null, ImageTools.TRANSITION_ZOOM_IN, 0 );
		DynamitePlacing[3] = await ImageTools.MakeTransition( Dynamite[3], null, ImageTools.TRANSITION_ZOOM_IN, 0 );
		DynamitePlacing[4] = await ImageTools.MakeTransition( Dynamite[4], null, ImageTools.TRANSITION_ZOOM_IN, 0 );
	}

	public async Task MakeDynamiteTaken()
	{
		// Zoom-out counterpart of MakeDynamitePlacing, with the same keys.
		DynamiteTaken[1] = await ImageTools.MakeTransition( Dynamite[1], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		DynamiteTaken[2] = await ImageTools.MakeTransition( Dynamite[2], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		DynamiteTaken[3] = await ImageTools.MakeTransition( Dynamite[3], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		DynamiteTaken[4] = await ImageTools.MakeTransition( Dynamite[4], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
	}

	public async Task MakeEmeraldTaken()
	{
		// A single sequence from Emerald's Down frame, replacing the array from _Ready.
		EmeraldTaken = await ImageTools.MakeTransition( Emerald.DownFrames[0][0], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
	}

	public async Task MakeSapphireTaken()
	{
		SapphireTaken[1] = await ImageTools.MakeTransition( Sapphire.UpFrames[0][0], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		SapphireTaken[2] = await ImageTools.MakeTransition( Sapphire.DownFrames[0][0], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		SapphireTaken[3] = await ImageTools.MakeTransition( Sapphire.LeftFrames[0][0], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
		SapphireTaken[4] = await ImageTools.MakeTransition( Sapphire.RightFrames[0][0], null, ImageTools.TRANSITION_ZOOM_OUT, 0 );
	}

	/// <summary>
	/// Draws 12 uncentred copies of a sapphire frame at x = 16 + 64i, each squashed 4 pixels more
	/// than the last along one axis. The scale (48 − 4i)/48 gives 48 pixels at i = 0 and 4 pixels
	/// at i = 11. The same sprites are reused for four passes, one per direction, and each pass
	/// waits for frame_post_draw before its screenshot.
	/// </summary>
	public async Task MakeSapphireCrushing()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 12 );

		Sprite[] Sprites = new Sprite[12];
		Texture Spritesheet;

		for ( int i = 0; i < 12; i++ )
		{
			Sprites[i] = new Sprite();
			Sprites[i].Centered = false;
			Viewport.AddChild( Sprites[i] );
		}

		for ( int i = 0; i < 12; i++ )
		{
			Sprites[i].Texture = Sapphire.UpFrames[0][0];
			// Up: the top edge stays at y = 16, so the gem shrinks toward the top.
			Sprites[i].Position = new Vector2( 16 + 64 * i, 16 );
			Sprites[i].Scale = new Vector2( 1, ( 48 - i * 4 ) / 48.0f );
		}
		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		SapphireCrushing[1] = new Texture[12];
		for ( int i = 0; i < 12; i++ )
		{
			// Screenshot slot i becomes frame i of direction 1.
			SapphireCrushing[1][i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}

		for ( int i = 0; i < 12; i++ )
		{
			Sprites[i].Texture = Sapphire.DownFrames[0][0];
			// Down: y moves down by 4i while the height shrinks by 4i, so the bottom edge stays at
			// 16 + 48 = 64. At i = 6 the sprite starts at y = 40 and is 24 pixels tall.
			Sprites[i].Position = new Vector2( 16 + 64 * i, 16 + i * 4 );
			Sprites[i].Scale = new Vector2( 1, ( 48 - i * 4 ) / 48.0f );
		}
		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		SapphireCrushing[2] = new Texture[12];
		for ( int i = 0; i < 12; i++ )
		{
			SapphireCrushing[2][i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}

		for ( int i = 0; i < 12; i++ )
		{
			Sprites[i].Texture = Sapphire.LeftFrames[0][0];
			// Left: the width shrinks with the left edge fixed at the start of the slot.
			Sprites[i].Position = new Vector2( 16 + 64 * i, 16 );
			Sprites[i].Scale = new Vector2( ( 48 - i * 4 ) / 48.0f, 1 );
		}
		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		SapphireCrushing[3] = new Texture[12];
		for ( int i = 0; i < 12; i++ )
		{
			SapphireCrushing[3][i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}

		for ( int i = 0; i < 12; i++ )
		{
			Sprites[i].Texture = Sapphire.RightFrames[0][0];
			// Right: x shifts by 4i to keep the right edge at 16 + 64i + 48.
			Sprites[i].Position = new Vector2( 16 + 64 * i + i * 4, 16 );
			Sprites[i].Scale = new Vector2( ( 48 - i * 4 ) / 48.0f, 1 );
		}
		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		SapphireCrushing[4] = new Texture[12];
		for ( int i = 0; i < 12; i++ )
		{
			SapphireCrushing[4][i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}

		ImageTools.FreeViewport( Viewport );
	}

	public async Task MakeExplodeToEmerald()
	{
		ExplodeToEmerald = await MakeExplodeToGem( Emerald.DownFrames[0][0] );
	}

	public async Task MakeExplodeToSapphire()
	{
		ExplodeToSapphire[1] = await MakeExplodeToGem( Sapphire.UpFrames[0][0] );
		ExplodeToSapphire[2] = await MakeExplodeToGem( Sapphire.DownFrames[0][0] );
		ExplodeToSapphire[3] = await MakeExplodeToGem( Sapphire.LeftFrames[0][0] );
		ExplodeToSapphire[4] = await MakeExplodeToGem( Sapphire.RightFrames[0][0] );
	}

	/// <summary>
	/// Lays out 48 slots, each with one Explosion frame centred at (16 + 64i + 24, 40); a 48-pixel
	/// frame there covers the slot from (16 + 64i, 16). From slot 24 on, the gem is added first, so
	/// the explosion added after it draws on top. The gem's alpha, (i − 24)/24, rises from 0 at i =
	/// 24 to 23/24 at i = 47. One rendered frame then gives all 48 results.
	/// </summary>
	public async Task<Texture[]> MakeExplodeToGem( Texture Gem )
	{
		Viewport Viewport = ImageTools.SetUpViewport( 48 );

		for ( int i = 0; i < 48; i++ )
		{
			if ( i >= 24 )
			{
				Sprite Layer1 = new Sprite();
				Layer1.Texture = Gem;
				Layer1.Position = new Vector2( 16 + 64 * i + 24, 40 );
				Layer1.Modulate = new Color( 1, 1, 1, ( i - 24 ) / 24.0f );
				Viewport.AddChild( Layer1 );
			}

			Sprite Layer2 = new Sprite();
			Layer2.Texture = Explosion[i];
			Layer2.Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Layer2 );
		}

		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Texture Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		Texture[] Result = new Texture[48];
		for ( int i = 0; i < 48; i++ )
		{
			Result[i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}
		ImageTools.FreeViewport( Viewport );

		return Result;
	}

	/// <summary>
	/// One frame per wall-hole variation, 0 to 3. The emerald is passed first and WallHole[i]
	/// second, so the hole art covers the gem where they overlap.
	/// </summary>
	public void MakeEmeraldInWall()
	{
		for ( int i = 0; i < 4; i++ )
		{
			EmeraldInWall[i] = OverlayTextures( Emerald.DownFrames[0][0], WallHole[i] );
		}
	}

	/// <summary>
	/// The same overlay for each sapphire direction, keyed 1 to 4 like the other sapphire sets.
	/// </summary>
	public void MakeSapphireInWall()
	{
		SapphireInWall[1] = new Texture[4];
		SapphireInWall[2] = new Texture[4];
		SapphireInWall[3] = new Texture[4];
		SapphireInWall[4] = new Texture[4];

		for ( int i = 0; i < 4; i++ )
		{
			SapphireInWall[1][i] = OverlayTextures( Sapphire.UpFrames[0][0], WallHole[i] );
			SapphireInWall[2][i] = OverlayTextures( Sapphire.DownFrames[0][0], WallHole[i] );
			SapphireInWall[3][i] = OverlayTextures( Sapphire.LeftFrames[0][0], WallHole[i] );
			SapphireInWall[4][i] = OverlayTextures( Sapphire.RightFrames[0][0], WallHole[i] );
		}
	}

	/// <summary>
	/// Tints the monochrome key with all six KeyColors in a single render and cuts the slots into
	/// Key[2]. The other directions are clockwise rotations of that whole array: 3 is one quarter
	/// turn, 1 two and 4 three, the same scheme as Dynamite.
	/// </summary>
	public async Task MakeKey()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 6 );

		for ( int i = 0; i < 6; i++ )
		{
			Sprite Layer1 = new Sprite();
			Layer1.Texture = MonochromeKey;
			Layer1.Modulate = KeyColors[i];
			Layer1.Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Layer1 );
		}

		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Texture Spritesheet = ImageTools.GetViewportScreenshot( Viewport );

		Key[2] = new Texture[6];
		for ( int i = 0; i < 6; i++ )
		{
			Key[2][i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}

		Key[3] = ImageTools.RotateClockwise( Key[2] );
		Key[1] = ImageTools.RotateClockwise( Key[3] );
		Key[4] = ImageTools.RotateClockwise( Key[1] );
		ImageTools.FreeViewport( Viewport );
	}

	/// <summary>
	/// Each of the 13 slots stacks a plain doorway under the matching monochrome door frame. Only
	/// the door sprites are retinted, once per colour, and each tint is rendered and captured
	/// before the next. This gives Door[color, frame] for six colours while the doorway keeps its
	/// own colours.
	/// </summary>
	public async Task MakeDoor()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 13 );

		Sprite[] Doors = new Sprite[13];
		for ( int i = 0; i < 13; i++ )
		{
			Sprite Layer1 = new Sprite();
			Layer1.Texture = Doorway;
			Layer1.Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Layer1 );

			Doors[i] = new Sprite();
			Doors[i].Texture = MonochromeDoor[i];
			Doors[i].Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Doors[i] );
		}

		Texture Spritesheet;

		for ( int color = 0; color < 6; color++ )
		{
			for ( int i = 0; i < 13; i++ )
			{
				Doors[i].Modulate = KeyColors[color];
			}

			await ToSignal( VisualServer.Singleton, "frame_post_draw" );
			Spritesheet = ImageTools.GetViewportScreenshot( Viewport );
			for ( int i = 0; i < 13; i++ )
			{
				Door[color, i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
			}
		}
		ImageTools.FreeViewport( Viewport );
	}

	/// <summary>
	/// Same layering and per-colour capture as MakeDoor, using the remote doorway and remote door
	/// frames.
	/// </summary>
	public async Task MakeDoorRemote()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 13 );

		Sprite[] DoorRemotes = new Sprite[13];
		for ( int i = 0; i < 13; i++ )
		{
			Sprite Layer1 = new Sprite();
			Layer1.Texture = DoorwayRemote;
			Layer1.Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Layer1 );

			DoorRemotes[i] = new Sprite();
			DoorRemotes[i].Texture = MonochromeDoorRemote[i];
			DoorRemotes[i].Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( DoorRemotes[i] );
		}

		Texture Spritesheet;

		for ( int color = 0; color < 6; color++ )
		{
			for ( int i = 0; i < 13; i++ )
			{
				DoorRemotes[i].Modulate = KeyColors[color];
			}

			await ToSignal( VisualServer.Singleton, "frame_post_draw" );
			Spritesheet = ImageTools.GetViewportScreenshot( Viewport );
			for ( int i = 0; i < 13; i++ )
			{
				DoorRemote[color, i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
			}
		}
		ImageTools.FreeViewport( Viewport );
	}

	/// <summary>
	/// Places a button over the titanium blank in each of six slots, each already tinted with its
	/// own colour, so a single render captures all six.
	/// </summary>
	public async Task MakeDoorRemoteButton()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 6 );

		Sprite[] RemoteButtons = new Sprite[6];
		for ( int i = 0; i < 6; i++ )
		{
			Sprite Layer1 = new Sprite();
			Layer1.Texture = WallTitaniumBlank;
			Layer1.Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( Layer1 );

			RemoteButtons[i] = new Sprite();
			RemoteButtons[i].Texture = MonochromeDoorRemoteButton;
			RemoteButtons[i].Modulate = KeyColors[i];
			RemoteButtons[i].Position = new Vector2( 16 + 64 * i + 24, 40 );
			Viewport.AddChild( RemoteButtons[i] );
		}

		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Texture Spritesheet = ImageTools.GetViewportScreenshot( Viewport );
		for ( int i = 0; i < 6; i++ )
		{
			DoorRemoteButton[i] = ImageTools.GetFrameFromScreenshot( i, Spritesheet );
		}
		ImageTools.FreeViewport( Viewport );
	}

	public async Task MakeWallMagicFading()
	{
		// Starts from Wall[0], the all-square tile, so MakeWall must have run. The second image is
		// WallMagic, which gets TRANSITION_FADE_OUT while the first uses mode 0.
		WallMagicFading = await ImageTools.MakeTransition( Wall[0], WallMagic, 0, ImageTools.TRANSITION_FADE_OUT );
	}

	public async Task MakeWallTitaniumMagicFading()
	{
		// Titanium counterpart of MakeWallMagicFading; it needs MakeWallTitanium to have filled
		// WallTitanium.
		WallTitaniumMagicFading = await ImageTools.MakeTransition( WallTitanium[0], WallTitaniumMagic, 0, ImageTools.TRANSITION_FADE_OUT );
	}

	/// <summary>
	/// Uses two slots centred at x = 40 and 104, that is 16 + 24 and 16 + 64 + 24. Each stacks a
	/// mud tile, the entity, then the same mud at 0.66 alpha on top, so the boulder or bomb shows
	/// through a partly opaque mud layer. Slot 0 becomes BoulderInMud and slot 1 BombInMud.
	/// </summary>
	public async Task MakeEntitiesInMud()
	{
		Viewport Viewport = ImageTools.SetUpViewport( 2 );

		Sprite Layer1 = new Sprite();
		Layer1.Texture = Mud[0];
		Layer1.Position = new Vector2( 40, 40 );
		Viewport.AddChild( Layer1 );

		Sprite Layer2 = new Sprite();
		Layer2.Texture = Boulder.DownFrames[0][0];
		Layer2.Position = Layer1.Position;
		Viewport.AddChild( Layer2 );

		Sprite Layer3 = new Sprite();
		Layer3.Texture = Mud[0];
		Layer3.Modulate = new Color( 1, 1, 1, 0.66f );
		Layer3.Position = Layer1.Position;
		Viewport.AddChild( Layer3 );

		Sprite Layer4 = new Sprite();
		Layer4.Texture = Mud[0];
		Layer4.Position = new Vector2( 104, 40 );
		Viewport.AddChild( Layer4 );

		Sprite Layer5 = new Sprite();
		Layer5.Texture = Bomb.DownFrames[0][0];
		Layer5.Position = Layer4.Position;
		Viewport.AddChild( Layer5 );

		Sprite Layer6 = new Sprite();
		Layer6.Texture = Mud[0];
		Layer6.Modulate = new Color( 1, 1, 1, 0.66f );
		Layer6.Position = Layer4.Position;
		Viewport.AddChild( Layer6 );

		await ToSignal( VisualServer.Singleton, "frame_post_draw" );
		Texture Spritesheet = ImageTools.GetViewportScreenshot( Viewport );
		BoulderInMud = ImageTools.GetFrameFromScreenshot( 0, Spritesheet );
		BombInMud = ImageTools.GetFrameFromScreenshot( 1, Spritesheet );
		ImageTools.FreeViewport( Viewport );
	}

	/// <summary>
	/// Blends the given textures in argument order onto a newly created 48×48 RGBA image, so later
	/// arguments cover earlier ones. Only the top-left 48×48 region of each source is read.
	/// </summary>
	public Texture OverlayTextures( params Texture[] Textures )
	{
		Image Overlay = new Image();
		Overlay.Create( 48, 48, false, Image.Format.Rgba8 );

		foreach ( Texture Texture in Textures )
		{
			Overlay.BlendRect( Texture.GetData(), new Rect2( 0, 0, 48, 48 ), new Vector2( 0, 0 ) );
		}

		ImageTexture FinishedOverlay = new ImageTexture();
		FinishedOverlay.CreateFromImage( Overlay );
		return FinishedOverlay;
	}

	public void MakeAcid()
	{
		AcidRight = ImageTools.RotateClockwise( AcidUp );
		AcidDown = ImageTools.RotateClockwise( AcidRight );
		AcidLeft = ImageTools.RotateClockwise( AcidDown );
	}

	/// <summary>
	/// Rewrites each Char frame in place as the glyph blended over the square titanium wall.
	/// MakeTileSet has to follow it to register the composited frames.
	/// </summary>
	public void MakeChar()
	{
		ImageTexture WallTitaniumTexture = new ImageTexture();
		WallTitaniumTexture.CreateFromImage( WallTitaniumSquare );

		for ( int i = 0; i < Entity.CHAR_COUNT; i++ )
		{
			Char[i] = OverlayTextures( WallTitaniumTexture, Char[i] );
		}
	}

	/// <summary>
	/// Registers a representative still for each entity under its numeric ID in both tile sets,
	/// mostly frame 0 or the Down-facing set. It reads the results of nearly every other builder,
	/// the entity classes and Current.Player, so it runs last.
	/// </summary>
	public void MakeTileSet()
	{
		AddTile( 34, AcidUp );
		AddTile( 35, AcidDown );
		AddTile( 36, AcidLeft );
		AddTile( 37, AcidRight );
		AddTile( 106, Amoeba[0] );
		AddTile( 38, BeaconInactive );
		AddTile( 39, BeaconActive[0] );
		AddTile( 26, Bomb.DownFrames[0][0] );
		AddTile( 27, BombInMud );
		AddTile( 11, Boulder.DownFrames[0][0] );
		AddTile( 12, BoulderInMud );
		AddTile( 102, ButterflyUp[0] );
		AddTile( 103, ButterflyDown[0] );
		AddTile( 104, ButterflyLeft[0] );
		AddTile( 105, ButterflyRight[0] );
		AddTile( 5, Dirt[0] );
		AddTile( 30, Dynamite[2] );
		AddTile( 33, DynamiteLit[2][0] );
		AddTile( 15, Emerald.DownFrames[0][0] );
		AddTile( 17, EmeraldInWall[0] );
		AddTile( 3, Current.Player.DownFrames[0][0] );
		AddTile( 4, ExitClosed );
		AddTile( 97, FireflyUp[0] );
		AddTile( 98, FireflyDown[0] );
		AddTile( 99, FireflyLeft[0] );
		AddTile( 100, FireflyRight[0] );
		AddTile( 115, Ghost.DownFrames[2][0] );
		AddTile( 113, Monkey.DownFrames[0][0] );
		AddTile( 114, Monkey.DownFrames[1][0] );
		AddTile( 7, Mud[0] );
		AddTile( 28, Nut.DownFrames[0][0] );
		AddTile( 40, GravityFlip );
		AddTile( 122, GravityTurnCW );
		AddTile( 123, GravityTurnCCW );
		AddTile( 124, GravityUp );
		AddTile( 125, GravityDown );
		AddTile( 126, GravityLeft );
		AddTile( 127, GravityRight );
		AddTile( 20, Sapphire.DownFrames[0][0] );
		AddTile( 23, SapphireInWall[2][0] );
		// ID 0 is registered with no texture. AddTile then gives the grid version the bare Grid
		// image.
		AddTile( 0, null );
		AddTile( 199, WallGrowingHorizontal );
		AddTile( 202, WallGrowingVertical );
		AddTile( 190, WallTitaniumGrowingHorizontal );
		AddTile( 193, WallTitaniumGrowingVertical );
		AddTile( 205, WallMagic );
		AddTile( 196, WallTitaniumMagic );
		// Each family uses six consecutive IDs, one per KeyColors index. Doors and remote doors
		// register both their first frame and their last frame, index 12.
		for ( int color = 0; color < 6; color++ )
		{
			AddTile( 84 + color, Door[color, 0] );
			AddTile( 75 + color, Door[color, 12] );
			AddTile( 65 + color, Key[2][color] );
			AddTile( 46 + color, DoorRemoteButton[color] );
			AddTile( 58 + color, DoorRemote[color, 0] );
			AddTile( 52 + color, DoorRemote[color, 12] );
		}

		// Each wall family takes 16 consecutive IDs, and the offset from the base equals the
		// corner mask from MakeWallCombinations. For example, ID 208 + 5 holds Wall[5].
		for ( int i = 0; i < 16; i++ )
		{
			AddTile( 208 + i, Wall[i] );
			AddTile( 224 + i, WallAcid[i] );
			AddTile( 240 + i, WallTitanium[i] );
		}

		// Char frames take the Entity.CHAR_COUNT IDs starting at 128.
		for ( int i = 0; i < Entity.CHAR_COUNT; i++ )
		{
			AddTile( 128 + i, Char[i] );
		}
	}

	/// <summary>
	/// Creates the same ID in both sets. A null texture goes into Tiles as-is, while TilesWithGrid
	/// gets the Grid image alone; otherwise the grid is blended over the texture through
	/// OverlayTextures.
	/// </summary>
	public void AddTile( int EntityID, Texture Texture )
	{
		Tiles.CreateTile( EntityID );
		Tiles.TileSetTexture( EntityID, Texture );

		Texture GridTexture = Texture == null ? Grid : OverlayTextures( Texture, Grid );

		TilesWithGrid.CreateTile( EntityID );
		TilesWithGrid.TileSetTexture( EntityID, GridTexture );
	}

	/// <summary>
	/// Reads from Tiles only, so it returns the plain texture without the grid. It has entries only
	/// after MakeTileSet has run.
	/// </summary>
	public Texture GetTile( int EntityID )
	{
		return Tiles.TileGetTexture( EntityID );
	}
}
