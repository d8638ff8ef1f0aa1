using Godot;
using System;
using System.Collections.Generic;

/// <summary>
/// Runs the game: the level plus a one-cell ring (level (x, y) is (x + 1, y + 1)). Tick runs one
/// frame; every 12 frames a cycle finishes the moves of the last cycle and decides the next ones.
/// A moving thing stays in its cell during its cycle with FrontDX/FrontDY its direction, and its
/// target cell reserved.
/// </summary>
public class Playfield : Node
{
	[Signal] delegate void PlayerDied(string Reason);
	[Signal] delegate void PlayerExited();

	public const int GRAVITY_UP = 1;
	public const int GRAVITY_DOWN = 2;
	public const int GRAVITY_LEFT = 3;
	public const int GRAVITY_RIGHT = 4;

	private App App;
	private Level Level;
	private PlayerControls PlayerControls;
	private SoundEffects SoundEffects;

	public Player Player;
	public int[,] Front, FrontData, FrontDX, FrontDY, FrontTDX, FrontTDY, FrontRotation, Back, BackData;
	public int Width;
	public int Height;
	public int Frame;
	public int CyclesElapsed;
	public int Gravity = GRAVITY_DOWN;
	public int BeaconX;
	public int BeaconY;
	public List<int> AcidSplashes = new List<int>();

	// The cycle the beacon was activated at, and the one the magic walls woke at (-1: not yet).
	private int BeaconStart;
	private int MagicWallStart = -1;

	// Scratch for one cycle: cells a mover claimed, objects the player pushed, the gravity step
	// and what the amoeba turns into (0: it keeps growing).
	private bool[,] Reserved, Pushed;
	private int GX, GY;
	private int AmoebaMorph;

	public override void _Ready()
	{
		App = GetNode<App>("/root/App");
		Level = GetNode<Level>("/root/App/Level");
		PlayerControls = GetNode<PlayerControls>("/root/App/PlayerControls");
		SoundEffects = GetNode<SoundEffects>("/root/App/SoundEffects");
		Player = GetNode<Player>("Player");
		// Gameplay listens to the playfield, so the player's exit is passed on.
		Player.Connect("PlayerExited", this, nameof(RelayPlayerExited));
		UpdateSize();
	}

	public void RelayPlayerExited()
	{
		EmitSignal("PlayerExited");
	}

	public void UpdateSize()
	{
		Width = Level.Width + 2;
		Height = Level.Height + 2;
		Front = new int[Width, Height];
		FrontData = new int[Width, Height];
		FrontDX = new int[Width, Height];
		FrontDY = new int[Width, Height];
		FrontTDX = new int[Width, Height];
		FrontTDY = new int[Width, Height];
		FrontRotation = new int[Width, Height];
		Back = new int[Width, Height];
		BackData = new int[Width, Height];
	}

	public void Clear()
	{
		// Zeroed layers hold SPACE (0) everywhere; the ring is then made BORDER.
		foreach (int[,] Layer in new[] { Front, FrontData, FrontDX, FrontDY, FrontTDX, FrontTDY, FrontRotation, Back, BackData })
		{
			Array.Clear(Layer, 0, Layer.Length);
		}
		for (int Y = 0; Y < Height; Y++)
		{
			for (int X = 0; X < Width; X++)
			{
				if (X == 0 || Y == 0 || X == Width - 1 || Y == Height - 1) { Back[X, Y] = Entity.BORDER; }
			}
		}
		Frame = 0;
		CyclesElapsed = 0;
		BeaconStart = 0;
		MagicWallStart = -1;
		BeaconX = 0;
		BeaconY = 0;
		AcidSplashes.Clear();
		Player.Reset();
		Player.Alive = false;
		Player.MoveX = 0;
		Player.MoveY = 0;
		Player.NudgeX = 0;
		Player.NudgeY = 0;
	}

	public void SetGravity(int NewGravity)
	{
		Gravity = NewGravity;
	}

	/// <summary>
	/// Copies everything a quickload needs to go on exactly from here.
	/// </summary>
	public void CopyTo(Playfield Target)
	{
		Target.Width = Width;
		Target.Height = Height;
		Target.Front = (int[,])Front.Clone();
		Target.FrontData = (int[,])FrontData.Clone();
		Target.FrontDX = (int[,])FrontDX.Clone();
		Target.FrontDY = (int[,])FrontDY.Clone();
		Target.FrontTDX = (int[,])FrontTDX.Clone();
		Target.FrontTDY = (int[,])FrontTDY.Clone();
		Target.FrontRotation = (int[,])FrontRotation.Clone();
		Target.Back = (int[,])Back.Clone();
		Target.BackData = (int[,])BackData.Clone();
		Target.Frame = Frame;
		Target.CyclesElapsed = CyclesElapsed;
		Target.Gravity = Gravity;
		Target.BeaconX = BeaconX;
		Target.BeaconY = BeaconY;
		Target.BeaconStart = BeaconStart;
		Target.MagicWallStart = MagicWallStart;
		Target.AcidSplashes = new List<int>(AcidSplashes);
		Player.CopyTo(Target.Player);
	}

	public string GetTimeElapsed()
	{
		return FormatTime(CyclesElapsed);
	}

	public string GetTimeLeft()
	{
		// A time limit of 0 means no limit.
		if (Level.TimeLimit == 0) { return "--:--.-"; }
		return FormatTime(Math.Max(0, Level.TimeLimit * 5 - CyclesElapsed));
	}

	private string FormatTime(int Cycles)
	{
		// Five cycles a second, shown as m:ss.t like Player.GetTimeElapsedAtCompletion.
		return $"{Cycles / 5 / 60}:{(Cycles / 5 % 60):00}.{(Cycles % 5) * 2}";
	}

	public int CoordsToIndex(int X, int Y)
	{
		return Y * Width + X;
	}

	public int IndexToX(int Index)
	{
		return Index % Width;
	}

	public int IndexToY(int Index)
	{
		return Index / Width;
	}

	public bool IsBeaconActive(int X, int Y)
	{
		// The beacon at BeaconX/BeaconY shines for BeaconTimeLimit seconds (0: no limit).
		return BeaconX != 0 && X == BeaconX && Y == BeaconY
			&& (Level.BeaconTimeLimit == 0 || CyclesElapsed - BeaconStart < Level.BeaconTimeLimit * 5);
	}

	public bool CausesDirtEdge(int X, int Y)
	{
		// Dirt shows an edge toward any cell that is not dirt, except walls, letters and the
		// border, which sit in the dirt.
		if (X < 0 || Y < 0 || X >= Width || Y >= Height) { return false; }
		int B = Back[X, Y];
		bool WallLike = B == Entity.BORDER || B == Entity.EMERALD_IN_WALL || B == Entity.SAPPHIRE_IN_WALL
			|| (B >= Entity.FIRST_CHAR && B <= Entity.LAST_CHAR) || B >= Entity.WALL_TITANIUM_MAGIC;
		return Front[X, Y] != Entity.DIRT && Front[X, Y] != Entity.DIRT_TAKEN && !WallLike;
	}

	public bool CausesAmoebaEdge(int X, int Y, int DX, int DY)
	{
		// Amoeba shows an edge toward any cell that is not amoeba.
		return !IsAmoeba(Front[X + DX, Y + DY]);
	}

	public bool IsTopLeftRounded(int X, int Y)
	{
		return IsCornerRounded(X, Y, Entity.CORNER_BIT_TOP_LEFT);
	}

	public bool IsTopRightRounded(int X, int Y)
	{
		return IsCornerRounded(X, Y, Entity.CORNER_BIT_TOP_RIGHT);
	}

	public bool IsBottomLeftRounded(int X, int Y)
	{
		return IsCornerRounded(X, Y, Entity.CORNER_BIT_BOTTOM_LEFT);
	}

	public bool IsBottomRightRounded(int X, int Y)
	{
		return IsCornerRounded(X, Y, Entity.CORNER_BIT_BOTTOM_RIGHT);
	}

	private bool IsCornerRounded(int X, int Y, int Bit)
	{
		// The wall, acid wall and titanium wall families (0xD0 to 0xFF) keep corner bits in their
		// low four bits.
		return Back[X, Y] >= Entity.WALL_0000 && (Back[X, Y] & Bit) != 0;
	}

	public int GetAdjacentAcidTopLeft(int X, int Y)
	{
		return GetAdjacentAcid(X, Y - 1, X - 1, Y);
	}

	public int GetAdjacentAcidTopRight(int X, int Y)
	{
		return GetAdjacentAcid(X, Y - 1, X + 1, Y);
	}

	public int GetAdjacentAcidBottomLeft(int X, int Y)
	{
		return GetAdjacentAcid(X, Y + 1, X - 1, Y);
	}

	public int GetAdjacentAcidBottomRight(int X, int Y)
	{
		return GetAdjacentAcid(X, Y + 1, X + 1, Y);
	}

	private int GetAdjacentAcid(int X1, int Y1, int X2, int Y2)
	{
		// The acid in one of the two cells that share a corner's sides, or 0.
		if (IsAcid(Back[X1, Y1])) { return Back[X1, Y1]; }
		if (IsAcid(Back[X2, Y2])) { return Back[X2, Y2]; }
		return 0;
	}

	/// <summary>
	/// One frame; every 12th ends a cycle: the last moves finish, the next are decided, and the
	/// sounds queued on the way are played.
	/// </summary>
	public void Tick()
	{
		PlayerControls.Update(Frame);
		Frame++;
		if (Frame < 12) { return; }
		Frame = 0;
		CyclesElapsed++;
		FinishMoves();
		DecideMoves();
		SoundEffects.PlayPreCycleSounds();
		SoundEffects.ClearFlags();
	}

	private void FinishMoves()
	{
		AcidSplashes.Clear();
		SetGravityStep();

		// Movers reach their target cells, in decide order so a falling column moves as one; a
		// mover whose target was taken meanwhile stays. Turning creatures take their new heading
		// and keep FrontRotation until the next decision as their last turn.
		var Moves = new List<int[]>();
		for (int Index = 0; Index < Width * Height; Index++)
		{
			OrderedCell(Index, out int X, out int Y);
			if (!IsMover(Front[X, Y]) || (FrontDX[X, Y] == 0 && FrontDY[X, Y] == 0)) { continue; }
			if (FrontRotation[X, Y] != 0)
			{
				int HX = FrontDX[X, Y];
				FrontDX[X, Y] = -FrontDY[X, Y] * FrontRotation[X, Y];
				FrontDY[X, Y] = HX * FrontRotation[X, Y];
				continue;
			}
			Moves.Add(new[] { X, Y, Front[X, Y], FrontData[X, Y], FrontDX[X, Y], FrontDY[X, Y] });
		}
		foreach (int[] Move in Moves) { SetFront(Move[0], Move[1], Entity.SPACE); }
		foreach (int[] Move in Moves)
		{
			int X = Move[0], Y = Move[1];
			if (CanArrive(X + Move[4], Y + Move[5], Move[2])) { X += Move[4]; Y += Move[5]; }
			if (Front[X, Y] != Entity.SPACE) { continue; }
			// Objects passing a magic wall arrive as what they morphed into.
			SetFront(X, Y, Morphed(Move[2]));
			FrontData[X, Y] = Move[3];
			FrontDX[X, Y] = Move[4];
			FrontDY[X, Y] = Move[5];
		}

		// The player reaches his target cell.
		if (Player.Alive && (Player.MoveX != 0 || Player.MoveY != 0))
		{
			Player.X += Player.MoveX;
			Player.Y += Player.MoveY;
			EnterCell(Player.X, Player.Y);
		}
		Player.MoveX = 0;
		Player.MoveY = 0;
		Player.NudgeX = 0;
		Player.NudgeY = 0;

		// Multi-cycle states advance.
		bool MagicWallExpired = MagicWallStart >= 0 && Level.MagicWallTimeLimit > 0
			&& CyclesElapsed - MagicWallStart >= Level.MagicWallTimeLimit * 5;
		for (int Y = 0; Y < Height; Y++)
		{
			for (int X = 0; X < Width; X++)
			{
				switch (Front[X, Y])
				{
					// One-cycle states that leave space.
					case Entity.DIRT_TAKEN:
					case Entity.EMERALD_TAKEN:
					case Entity.SAPPHIRE_TAKEN:
					case Entity.KEY_TAKEN:
					case Entity.DYNAMITE_TAKEN:
					case Entity.SAPPHIRE_CRUSHING:
					case Entity.BOULDER_DISSOLVING:
					case Entity.EMERALD_DISSOLVING:
					case Entity.SAPPHIRE_DISSOLVING:
						SetFront(X, Y, Entity.SPACE);
						break;
					// A cracked nut and morphing amoeba leave their gem or boulder.
					case Entity.NUT_CRACKING:
					case Entity.AMOEBA_MORPHING_TO_EMERALD:
						SetFront(X, Y, Entity.EMERALD);
						break;
					case Entity.AMOEBA_MORPHING_TO_BOULDER:
						SetFront(X, Y, Entity.BOULDER);
						break;
					// Placed dynamite is lit, then counts 8 cycles (it explodes at 8, when decided).
					case Entity.DYNAMITE_PLACING:
						SetFront(X, Y, Entity.DYNAMITE_LIT);
						break;
					case Entity.DYNAMITE_LIT:
						FrontData[X, Y]++;
						break;
					// Explosions last 4 cycles, then leave space or their gem.
					case Entity.EXPLODE_TO_SPACE:
						AdvanceState(X, Y, 3, Entity.SPACE);
						break;
					case Entity.EXPLODE_TO_EMERALD:
						AdvanceState(X, Y, 3, Entity.EMERALD);
						break;
					case Entity.EXPLODE_TO_SAPPHIRE:
						AdvanceState(X, Y, 3, Entity.SAPPHIRE);
						break;
					// A growing wall's new cell grows for 2 cycles, then grows on itself.
					case Entity.WALL_GROWING_HORIZONTAL_LEFT:
					case Entity.WALL_GROWING_HORIZONTAL_RIGHT:
						AdvanceState(X, Y, 1, Entity.WALL_GROWING_HORIZONTAL);
						break;
					case Entity.WALL_GROWING_VERTICAL_UP:
					case Entity.WALL_GROWING_VERTICAL_DOWN:
						AdvanceState(X, Y, 1, Entity.WALL_GROWING_VERTICAL);
						break;
					case Entity.WALL_TITANIUM_GROWING_HORIZONTAL_LEFT:
					case Entity.WALL_TITANIUM_GROWING_HORIZONTAL_RIGHT:
						AdvanceState(X, Y, 1, Entity.WALL_TITANIUM_GROWING_HORIZONTAL);
						break;
					case Entity.WALL_TITANIUM_GROWING_VERTICAL_UP:
					case Entity.WALL_TITANIUM_GROWING_VERTICAL_DOWN:
						AdvanceState(X, Y, 1, Entity.WALL_TITANIUM_GROWING_VERTICAL);
						break;
					// Growing amoeba takes 2 cycles, then is amoeba with a phase of its own.
					case Entity.AMOEBA_GROWING_UP:
					case Entity.AMOEBA_GROWING_DOWN:
					case Entity.AMOEBA_GROWING_LEFT:
					case Entity.AMOEBA_GROWING_RIGHT:
						AdvanceState(X, Y, 1, Entity.AMOEBA);
						if (Front[X, Y] == Entity.AMOEBA) { FrontData[X, Y] = App.RandomIntRange(0, 63); }
						break;
				}

				switch (Back[X, Y])
				{
					// A keyed door is open while the player stands in it and closes after him.
					case Entity.DOOR_OPENING:
						Back[X, Y] = Entity.DOOR_OPEN_AUTOCLOSE;
						break;
					case Entity.DOOR_OPEN_AUTOCLOSE:
						if (!PlayerOccupies(X, Y)) { Back[X, Y] = Entity.DOOR_CLOSING; }
						break;
					case Entity.DOOR_CLOSING:
						Back[X, Y] = Entity.DOOR_CLOSED;
						break;
					// Remote doors finish opening or closing.
					case Entity.DOOR_REMOTE_OPENING:
						Back[X, Y] = Entity.DOOR_REMOTE_OPEN;
						break;
					case Entity.DOOR_REMOTE_CLOSING:
						Back[X, Y] = Entity.DOOR_REMOTE_CLOSED;
						break;
					// Magic walls fade when their time is up (each _FADING code follows its _ACTIVE
					// one), then are plain walls.
					case Entity.WALL_MAGIC_ACTIVE:
					case Entity.WALL_TITANIUM_MAGIC_ACTIVE:
						if (MagicWallExpired) { Back[X, Y]++; }
						break;
					case Entity.WALL_MAGIC_FADING:
						Back[X, Y] = Entity.WALL_0000;
						break;
					case Entity.WALL_TITANIUM_MAGIC_FADING:
						Back[X, Y] = Entity.WALL_TITANIUM_0000;
						break;
				}
			}
		}
	}

	private void AdvanceState(int X, int Y, int LastData, int Next)
	{
		if (FrontData[X, Y] < LastData) { FrontData[X, Y]++; }
		else { SetFront(X, Y, Next); }
	}

	/// <summary>
	/// What the player finds on arriving in a cell: the exit, a beacon or a gravity tile.
	/// </summary>
	private void EnterCell(int X, int Y)
	{
		switch (Back[X, Y])
		{
			case Entity.EXIT:
				Player.Exit();
				break;
			// Entering a beacon activates it.
			case Entity.BEACON:
				BeaconX = X;
				BeaconY = Y;
				BeaconStart = CyclesElapsed;
				break;
			// Gravity tiles set the gravity (their codes run up, down, left, right as GRAVITY_*).
			case Entity.GRAVITY_UP:
			case Entity.GRAVITY_DOWN:
			case Entity.GRAVITY_LEFT:
			case Entity.GRAVITY_RIGHT:
				SetGravity(Back[X, Y] - Entity.GRAVITY_UP + GRAVITY_UP);
				break;
			// The others flip or turn it, indexed by the current gravity.
			case Entity.GRAVITY_FLIP:
				SetGravity(new[] { 0, GRAVITY_DOWN, GRAVITY_UP, GRAVITY_RIGHT, GRAVITY_LEFT }[Gravity]);
				break;
			case Entity.GRAVITY_TURN_CW:
				SetGravity(new[] { 0, GRAVITY_RIGHT, GRAVITY_LEFT, GRAVITY_UP, GRAVITY_DOWN }[Gravity]);
				break;
			case Entity.GRAVITY_TURN_CCW:
				SetGravity(new[] { 0, GRAVITY_LEFT, GRAVITY_RIGHT, GRAVITY_DOWN, GRAVITY_UP }[Gravity]);
				break;
		}
	}

	/// <summary>
	/// Decides the next moves: the player first, then every cell once, nearest the gravity side
	/// first, so an object can follow one falling away below it.
	/// </summary>
	private void DecideMoves()
	{
		Reserved = new bool[Width, Height];
		Pushed = new bool[Width, Height];
		SetGravityStep();

		// The player runs out of time after TimeLimit seconds.
		if (Level.TimeLimit > 0 && CyclesElapsed >= Level.TimeLimit * 5) { CatchPlayer("You ran out of time."); }
		DecidePlayer();
		CountAmoeba();
		for (int Index = 0; Index < Width * Height; Index++)
		{
			OrderedCell(Index, out int X, out int Y);
			DecideCell(X, Y);
		}
	}

	private void SetGravityStep()
	{
		GX = Gravity == GRAVITY_LEFT ? -1 : Gravity == GRAVITY_RIGHT ? 1 : 0;
		GY = Gravity == GRAVITY_UP ? -1 : Gravity == GRAVITY_DOWN ? 1 : 0;
	}

	private void OrderedCell(int Index, out int X, out int Y)
	{
		// Rows (or columns) from the side gravity points to.
		if (GX == 0)
		{
			X = Index % Width;
			Y = GY > 0 ? Height - 1 - Index / Width : Index / Width;
		}
		else
		{
			Y = Index % Height;
			X = GX > 0 ? Width - 1 - Index / Height : Index / Height;
		}
	}

	private void DecidePlayer()
	{
		PlayerControls.FinishCycle();
		if (!Player.Alive) { return; }
		int X = Player.X, Y = Player.Y;

		// The dynamite action places dynamite on the player's cell.
		if (PlayerControls.Dynamite && Player.Dynamite > 0 && Front[X, Y] == Entity.SPACE)
		{
			Player.Dynamite--;
			SetFront(X, Y, Entity.DYNAMITE_PLACING);
			SoundEffects.SetFlag(SoundEffects.DYNAMITE_PLACE, X, Y);
		}

		// A move, or else a nudge, in screen directions; no input leaves the player idle.
		bool Nudge = PlayerControls.MoveX == 0 && PlayerControls.MoveY == 0;
		int DX = Nudge ? PlayerControls.NudgeX : PlayerControls.MoveX;
		int DY = Nudge ? PlayerControls.NudgeY : PlayerControls.MoveY;
		if (DX == 0 && DY == 0)
		{
			Player.SetAnimation(Player.ANIMATION_IDLE);
			return;
		}
		int TX = X + DX, TY = Y + DY, TargetBack = Back[TX, TY];
		bool CanEnter = false;
		int Sound = -1;
		switch (Front[TX, TY])
		{
			// Dirt is dug: the cell shows DIRT_TAKEN for a cycle.
			case Entity.DIRT:
				Front[TX, TY] = Entity.DIRT_TAKEN;
				Sound = SoundEffects.PLAYER_DIG;
				CanEnter = true;
				break;
			// Emeralds are worth 1 gem, sapphires 3.
			case Entity.EMERALD:
				Player.Gems += 1;
				SetFront(TX, TY, Entity.EMERALD_TAKEN);
				Sound = SoundEffects.EMERALD_TAKEN;
				CanEnter = true;
				break;
			case Entity.SAPPHIRE:
				Player.Gems += 3;
				SetFront(TX, TY, Entity.SAPPHIRE_TAKEN);
				Sound = SoundEffects.SAPPHIRE_TAKEN;
				CanEnter = true;
				break;
			// A key gives its colour (KEY_TAKEN keeps the colour in FrontData).
			case Entity.KEY:
				Player.Keys[FrontData[TX, TY]] = true;
				Front[TX, TY] = Entity.KEY_TAKEN;
				Sound = SoundEffects.KEY_TAKEN;
				CanEnter = true;
				break;
			case Entity.DYNAMITE:
				Player.Dynamite++;
				SetFront(TX, TY, Entity.DYNAMITE_TAKEN);
				Sound = SoundEffects.DYNAMITE_TAKEN;
				CanEnter = true;
				break;
			// A boulder, bomb or nut at rest is pushed sideways into a free cell; the player follows.
			case Entity.BOULDER:
			case Entity.BOMB:
			case Entity.NUT:
				if (!Nudge && DX * GX + DY * GY == 0 && FrontDX[TX, TY] == 0 && FrontDY[TX, TY] == 0 && IsFree(TX + DX, TY + DY))
				{
					StartMove(TX, TY, DX, DY);
					Pushed[TX, TY] = true;
					Player.MoveX = DX;
					Player.MoveY = DY;
					Player.SetPushAnimation();
					return;
				}
				break;
			case Entity.SPACE:
				// Pressing a remote button toggles the remote doors of its colour.
				if (TargetBack == Entity.DOOR_REMOTE_BUTTON)
				{
					ToggleRemoteDoors(BackData[TX, TY]);
					Nudge = true;
					break;
				}
				if (Nudge) { break; }
				// A keyed door opens for the player holding its key.
				if (TargetBack == Entity.DOOR_CLOSED && Player.Keys[BackData[TX, TY]])
				{
					TargetBack = Back[TX, TY] = Entity.DOOR_OPENING;
				}
				// The exit opens once enough gems are collected; acid lets him in, to die.
				CanEnter = IsOpenBack(TargetBack) || IsAcid(TargetBack)
					|| TargetBack == Entity.DOOR_OPENING || TargetBack == Entity.DOOR_OPEN || TargetBack == Entity.DOOR_REMOTE_OPEN
					|| (TargetBack == Entity.EXIT && Player.Gems >= Level.GemsNeeded);
				Sound = SoundEffects.PLAYER_MOVE;
				break;
		}

		// A nudge acts on the neighbour without moving; a move goes in, or is blocked.
		if (Nudge)
		{
			Player.NudgeX = DX;
			Player.NudgeY = DY;
			Player.SetNudgeAnimation();
		}
		else if (CanEnter)
		{
			Player.MoveX = DX;
			Player.MoveY = DY;
			Player.SetMoveAnimation();
		}
		else
		{
			Player.SetBlockedAnimation();
			return;
		}
		if (Sound >= 0) { SoundEffects.SetFlag(Sound, TX, TY); }

		// Moving into acid kills the player with a splash.
		if (!Nudge && IsAcid(TargetBack))
		{
			AcidSplashes.Add(CoordsToIndex(X, Y));
			SoundEffects.SetFlag(SoundEffects.ACID, TX, TY);
			KillPlayer("You fell into acid.");
		}
	}

	private void ToggleRemoteDoors(int Colour)
	{
		// Closed remote doors of the colour open, open ones close unless the player is in them.
		foreach (int Index in Level.DoorRemotes[Colour])
		{
			int X = IndexToX(Index), Y = IndexToY(Index);
			if (Back[X, Y] == Entity.DOOR_REMOTE_CLOSED) { Back[X, Y] = Entity.DOOR_REMOTE_OPENING; }
			else if (Back[X, Y] == Entity.DOOR_REMOTE_OPEN && !PlayerOccupies(X, Y)) { Back[X, Y] = Entity.DOOR_REMOTE_CLOSING; }
		}
	}

	private void DecideCell(int X, int Y)
	{
		switch (Front[X, Y])
		{
			case Entity.BOULDER:
			case Entity.EMERALD:
			case Entity.SAPPHIRE:
			case Entity.BOMB:
			case Entity.NUT:
				if (!Pushed[X, Y]) { DecideObject(X, Y); }
				break;
			case Entity.FIREFLY:
			case Entity.BUTTERFLY:
				DecideFlier(X, Y);
				break;
			// An inactive monkey wakes when the player comes next to it.
			case Entity.MONKEY_INACTIVE:
				if (IsPlayerNextTo(X, Y)) { Front[X, Y] = Entity.MONKEY; }
				break;
			case Entity.MONKEY:
			case Entity.GHOST:
				DecideChaser(X, Y);
				break;
			// Lit dynamite explodes after its 8 cycles.
			case Entity.DYNAMITE_LIT:
				if (FrontData[X, Y] >= 8) { Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_DYNAMITE); }
				break;
			case Entity.AMOEBA:
				DecideAmoeba(X, Y);
				break;
			// Growing walls grow into free neighbours along their axis.
			case Entity.WALL_GROWING_HORIZONTAL:
				Grow(X, Y, -1, 0, Entity.WALL_GROWING_HORIZONTAL_LEFT);
				Grow(X, Y, 1, 0, Entity.WALL_GROWING_HORIZONTAL_RIGHT);
				break;
			case Entity.WALL_GROWING_VERTICAL:
				Grow(X, Y, 0, -1, Entity.WALL_GROWING_VERTICAL_UP);
				Grow(X, Y, 0, 1, Entity.WALL_GROWING_VERTICAL_DOWN);
				break;
			case Entity.WALL_TITANIUM_GROWING_HORIZONTAL:
				Grow(X, Y, -1, 0, Entity.WALL_TITANIUM_GROWING_HORIZONTAL_LEFT);
				Grow(X, Y, 1, 0, Entity.WALL_TITANIUM_GROWING_HORIZONTAL_RIGHT);
				break;
			case Entity.WALL_TITANIUM_GROWING_VERTICAL:
				Grow(X, Y, 0, -1, Entity.WALL_TITANIUM_GROWING_VERTICAL_UP);
				Grow(X, Y, 0, 1, Entity.WALL_TITANIUM_GROWING_VERTICAL_DOWN);
				break;
		}
	}

	private void Grow(int X, int Y, int DX, int DY, int State)
	{
		if (IsFree(X + DX, Y + DY)) { SetFront(X + DX, Y + DY, State); }
	}

	/// <summary>
	/// Boulders, gems, bombs and nuts fall toward gravity, keeping FrontDX/FrontDY set while they
	/// fall; what stops after falling lands on what is below, and what rests rolls off rounded
	/// things.
	/// </summary>
	private void DecideObject(int X, int Y)
	{
		int Object = Front[X, Y];
		bool WasFalling = (FrontDX[X, Y] == GX && FrontDY[X, Y] == GY) || FrontData[X, Y] == 1;
		FrontDX[X, Y] = 0;
		FrontDY[X, Y] = 0;
		FrontData[X, Y] = 0;

		// Mud holds what lies in it.
		if (Back[X, Y] == Entity.MUD) { return; }

		// Boulders and gems falling into acid dissolve there with a splash.
		int NX = X + GX, NY = Y + GY;
		int Dissolving = Object == Entity.BOULDER ? Entity.BOULDER_DISSOLVING
			: Object == Entity.EMERALD ? Entity.EMERALD_DISSOLVING
			: Object == Entity.SAPPHIRE ? Entity.SAPPHIRE_DISSOLVING : 0;
		if (Dissolving != 0 && IsAcid(Back[NX, NY]) && Front[NX, NY] == Entity.SPACE)
		{
			Front[X, Y] = Dissolving;
			FrontDX[X, Y] = GX;
			FrontDY[X, Y] = GY;
			AcidSplashes.Add(CoordsToIndex(X, Y));
			SoundEffects.SetFlag(SoundEffects.ACID, NX, NY);
			return;
		}

		if (CanFallInto(NX, NY))
		{
			StartMove(X, Y, GX, GY);
			return;
		}
		// A falling object whose next cell another mover claimed this cycle waits, still falling
		// (FrontData 1), for what arrives there or for the cell to come free.
		if (WasFalling && Front[NX, NY] == Entity.SPACE && Reserved[NX, NY] && IsOpenBack(Back[NX, NY]))
		{
			FrontData[X, Y] = 1;
			return;
		}
		if (WasFalling && Land(X, Y, NX, NY)) { return; }

		// Objects at rest roll off rounded things into a free cell beside them when the cell below
		// that is free too.
		for (int Side = 1; Side >= -1; Side -= 2)
		{
			int SX = -GY * Side, SY = GX * Side;
			if (IsRoundedToward(NX, NY, SX - GX, SY - GY) && IsFree(X + SX, Y + SY) && CanFallInto(X + SX + GX, Y + SY + GY))
			{
				StartMove(X, Y, SX, SY);
				return;
			}
		}
	}

	/// <summary>
	/// A falling object stops on what is below it. Returns true when it is gone or passes on.
	/// </summary>
	private bool Land(int X, int Y, int NX, int NY)
	{
		int Object = Front[X, Y], Below = Front[NX, NY];

		// Landing on the player crushes him.
		if (Player.Alive && Player.X + Player.MoveX == NX && Player.Y + Player.MoveY == NY)
		{
			CatchPlayer("You were crushed.");
			return true;
		}
		// A bomb or creature hit by a falling object explodes.
		if (Below == Entity.BOMB)
		{
			Explode(NX, NY, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_BOMB);
			return true;
		}
		if (IsCreature(Below))
		{
			ExplodeCreature(NX, NY);
			return true;
		}
		// A boulder cracks a nut and crushes a sapphire.
		if (Object == Entity.BOULDER && Below == Entity.NUT)
		{
			SetFront(NX, NY, Entity.NUT_CRACKING);
			SoundEffects.SetFlag(SoundEffects.NUT_CRACKING, NX, NY);
		}
		if (Object == Entity.BOULDER && Below == Entity.SAPPHIRE)
		{
			SetFront(NX, NY, Entity.SAPPHIRE_CRUSHING);
			SoundEffects.SetFlag(SoundEffects.SAPPHIRE_CRUSHING, NX, NY);
		}
		if (Below == Entity.SPACE && PassMagicWall(X, Y)) { return true; }
		// A bomb that lands explodes.
		if (Object == Entity.BOMB)
		{
			Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_BOMB);
			return true;
		}
		SoundEffects.SetFlag(Object == Entity.EMERALD || Object == Entity.SAPPHIRE ? SoundEffects.GEM_LANDING : SoundEffects.BOULDER_LANDING, X, Y);
		return false;
	}

	/// <summary>
	/// A falling boulder, emerald or sapphire hitting a magic wall wakes all magic walls; while
	/// they are active it passes through to a free cell beyond, morphing (boulder to emerald,
	/// emerald to sapphire, sapphire to boulder) as it enters the wall.
	/// </summary>
	private bool PassMagicWall(int X, int Y)
	{
		int WX = X + GX, WY = Y + GY, Wall = Back[WX, WY];
		int Morphing = Front[X, Y] == Entity.BOULDER ? Entity.BOULDER_MORPHING_TO_EMERALD
			: Front[X, Y] == Entity.EMERALD ? Entity.EMERALD_MORPHING_TO_SAPPHIRE
			: Front[X, Y] == Entity.SAPPHIRE ? Entity.SAPPHIRE_MORPHING_TO_BOULDER : 0;
		if (Morphing == 0 || (Wall != Entity.WALL_MAGIC && Wall != Entity.WALL_MAGIC_ACTIVE
			&& Wall != Entity.WALL_TITANIUM_MAGIC && Wall != Entity.WALL_TITANIUM_MAGIC_ACTIVE)) { return false; }
		if (MagicWallStart < 0)
		{
			// Each _ACTIVE code follows its dormant one.
			MagicWallStart = CyclesElapsed;
			for (int CY = 0; CY < Height; CY++)
			{
				for (int CX = 0; CX < Width; CX++)
				{
					if (Back[CX, CY] == Entity.WALL_MAGIC || Back[CX, CY] == Entity.WALL_TITANIUM_MAGIC) { Back[CX, CY]++; }
				}
			}
		}
		if (!CanFallInto(WX + GX, WY + GY)) { return false; }
		Front[X, Y] = Morphing;
		StartMove(X, Y, GX, GY);
		Reserved[WX + GX, WY + GY] = true;
		return true;
	}

	private bool IsRoundedToward(int X, int Y, int CX, int CY)
	{
		// Round objects at rest are rounded everywhere; walls at the corners their bits say.
		if (IsRoundObject(Front[X, Y])) { return FrontDX[X, Y] == 0 && FrontDY[X, Y] == 0; }
		if (CY < 0) { return CX < 0 ? IsTopLeftRounded(X, Y) : IsTopRightRounded(X, Y); }
		return CX < 0 ? IsBottomLeftRounded(X, Y) : IsBottomRightRounded(X, Y);
	}

	/// <summary>
	/// Fireflies keep a wall on their left, butterflies on their right: each cycle one turns in
	/// place toward that side when it is open (not twice running), else moves ahead, else turns
	/// away. Touching the player it explodes.
	/// </summary>
	private void DecideFlier(int X, int Y)
	{
		if (IsPlayerNextTo(X, Y))
		{
			KillPlayer("You were caught by a creature.");
			ExplodeCreature(X, Y);
			return;
		}
		int Side = Front[X, Y] == Entity.FIREFLY ? -1 : 1;
		int HX = FrontDX[X, Y], HY = FrontDY[X, Y];
		int LastTurn = FrontRotation[X, Y];
		FrontRotation[X, Y] = 0;
		if (LastTurn != Side && IsFree(X - HY * Side, Y + HX * Side)) { FrontRotation[X, Y] = Side; }
		else if (IsFree(X + HX, Y + HY)) { StartMove(X, Y, HX, HY); }
		else { FrontRotation[X, Y] = -Side; }
	}

	/// <summary>
	/// Monkeys step toward the active beacon, or else the player, ghosts toward the player, along
	/// the longer axis first; next to the player they catch him. A monkey starting or stopping
	/// makes its sound.
	/// </summary>
	private void DecideChaser(int X, int Y)
	{
		bool IsMonkey = Front[X, Y] == Entity.MONKEY;
		bool WasMoving = FrontDX[X, Y] != 0 || FrontDY[X, Y] != 0;
		FrontDX[X, Y] = 0;
		FrontDY[X, Y] = 0;
		if (IsPlayerNextTo(X, Y))
		{
			CatchPlayer("You were caught by a creature.");
			return;
		}
		int TX = Player.X + Player.MoveX, TY = Player.Y + Player.MoveY;
		if (IsMonkey && IsBeaconActive(BeaconX, BeaconY))
		{
			TX = BeaconX;
			TY = BeaconY;
		}
		else if (!Player.Alive)
		{
			TX = X;
			TY = Y;
		}
		int DX = Math.Sign(TX - X), DY = Math.Sign(TY - Y);
		bool HorizontalFirst = Math.Abs(TX - X) >= Math.Abs(TY - Y);
		// A step of 0, 0 is never free: the chaser's own cell is not space.
		if (!TryStep(X, Y, HorizontalFirst ? DX : 0, HorizontalFirst ? 0 : DY))
		{
			TryStep(X, Y, HorizontalFirst ? 0 : DX, HorizontalFirst ? DY : 0);
		}
		bool Moving = FrontDX[X, Y] != 0 || FrontDY[X, Y] != 0;
		if (IsMonkey && Moving && !WasMoving) { SoundEffects.SetFlag(SoundEffects.MONKEY_FOLLOW, X, Y); }
		if (IsMonkey && !Moving && WasMoving) { SoundEffects.SetFlag(SoundEffects.MONKEY_STOP, X, Y); }
	}

	private bool TryStep(int X, int Y, int DX, int DY)
	{
		if (!IsFree(X + DX, Y + DY)) { return false; }
		StartMove(X, Y, DX, DY);
		return true;
	}

	/// <summary>
	/// The amoeba turns to boulders once it has 200 cells, and to emeralds when none of it can grow
	/// any more.
	/// </summary>
	private void CountAmoeba()
	{
		int Count = 0;
		bool CanGrow = false;
		for (int Y = 0; Y < Height; Y++)
		{
			for (int X = 0; X < Width; X++)
			{
				if (!IsAmoeba(Front[X, Y])) { continue; }
				Count++;
				CanGrow = CanGrow || Front[X, Y] != Entity.AMOEBA || CanAmoebaGrowInto(X, Y - 1)
					|| CanAmoebaGrowInto(X, Y + 1) || CanAmoebaGrowInto(X - 1, Y) || CanAmoebaGrowInto(X + 1, Y);
			}
		}
		AmoebaMorph = Count >= 200 ? Entity.AMOEBA_MORPHING_TO_BOULDER : CanGrow ? 0 : Entity.AMOEBA_MORPHING_TO_EMERALD;
	}

	private void DecideAmoeba(int X, int Y)
	{
		if (AmoebaMorph != 0)
		{
			SetFront(X, Y, AmoebaMorph);
			return;
		}
		// Amoeba grows, one cycle in 16, toward a random side that is free or dirt (the
		// AMOEBA_GROWING_* codes run up, down, left, right).
		if (App.RandomIntRange(0, 15) != 0) { return; }
		int Direction = App.RandomIntRange(0, 3);
		int DX = new[] { 0, 0, -1, 1 }[Direction], DY = new[] { -1, 1, 0, 0 }[Direction];
		if (CanAmoebaGrowInto(X + DX, Y + DY)) { SetFront(X + DX, Y + DY, Entity.AMOEBA_GROWING_UP + Direction); }
	}

	private bool CanAmoebaGrowInto(int X, int Y)
	{
		return IsFree(X, Y) || Front[X, Y] == Entity.DIRT;
	}

	/// <summary>
	/// The player dies, telling Gameplay why.
	/// </summary>
	private void KillPlayer(string Reason)
	{
		if (!Player.Alive) { return; }
		Player.Die();
		EmitSignal("PlayerDied", Reason);
	}

	/// <summary>
	/// Crushed, caught by a monkey or ghost, or out of time, the player explodes where he is going.
	/// </summary>
	private void CatchPlayer(string Reason)
	{
		if (!Player.Alive) { return; }
		int X = Player.X + Player.MoveX, Y = Player.Y + Player.MoveY;
		KillPlayer(Reason);
		Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.PLAYER_EXPLODE);
	}

	private void ExplodeCreature(int X, int Y)
	{
		switch (Front[X, Y])
		{
			// A butterfly leaves a sapphire amid 8 emeralds (11 gems); the others leave space.
			case Entity.BUTTERFLY:
				Explode(X, Y, Entity.EXPLODE_TO_SAPPHIRE, Entity.EXPLODE_TO_EMERALD, SoundEffects.EXPLOSION_BUTTERFLY);
				break;
			case Entity.FIREFLY:
				Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_FIREFLY);
				break;
			case Entity.GHOST:
				Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_GHOST);
				break;
			default:
				Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.MONKEY_EXPLODE);
				break;
		}
	}

	/// <summary>
	/// Explosions cover 3x3 cells for 4 cycles. They spare the border, titanium, letters, acid and
	/// acid walls and cells already exploding; they blast walls and magic walls away, free gems in
	/// walls, set off bombs and placed dynamite, and kill the player.
	/// </summary>
	private void Explode(int CX, int CY, int Centre, int Around, int Sound)
	{
		SoundEffects.SetFlag(Sound, CX, CY);
		for (int Y = CY - 1; Y <= CY + 1; Y++)
		{
			for (int X = CX - 1; X <= CX + 1; X++)
			{
				int F = Front[X, Y], B = Back[X, Y];
				if (B == Entity.BORDER || IsAcid(B) || (B >= Entity.FIRST_CHAR && B <= Entity.LAST_CHAR)
					|| (B >= Entity.WALL_TITANIUM_MAGIC && B <= Entity.WALL_TITANIUM_MAGIC_FADING) || B >= Entity.WALL_ACID_0000
					|| (F >= Entity.WALL_TITANIUM_GROWING_HORIZONTAL && F <= Entity.WALL_TITANIUM_GROWING_VERTICAL_DOWN)
					|| (F >= Entity.EXPLODE_TO_SPACE && F <= Entity.EXPLODE_TO_SAPPHIRE)) { continue; }
				int State = X == CX && Y == CY ? Centre : Around;
				if (B == Entity.EMERALD_IN_WALL) { State = Entity.EXPLODE_TO_EMERALD; }
				if (B == Entity.SAPPHIRE_IN_WALL) { State = Entity.EXPLODE_TO_SAPPHIRE; }
				// Magic walls and walls run from WALL_MAGIC to WALL_1111.
				if (B == Entity.EMERALD_IN_WALL || B == Entity.SAPPHIRE_IN_WALL || (B >= Entity.WALL_MAGIC && B <= Entity.WALL_1111))
				{
					Back[X, Y] = Entity.SPACE;
					BackData[X, Y] = 0;
				}
				SetFront(X, Y, State);
				if (PlayerOccupies(X, Y)) { KillPlayer("You were caught in an explosion."); }
				bool Chained = X != CX || Y != CY;
				if (Chained && F == Entity.BOMB) { Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_BOMB); }
				if (Chained && (F == Entity.DYNAMITE_PLACING || F == Entity.DYNAMITE_LIT)) { Explode(X, Y, Entity.EXPLODE_TO_SPACE, Entity.EXPLODE_TO_SPACE, SoundEffects.EXPLOSION_DYNAMITE); }
			}
		}
	}

	private void SetFront(int X, int Y, int NewEntity)
	{
		Front[X, Y] = NewEntity;
		FrontData[X, Y] = 0;
		FrontDX[X, Y] = 0;
		FrontDY[X, Y] = 0;
		FrontRotation[X, Y] = 0;
	}

	private void StartMove(int X, int Y, int DX, int DY)
	{
		FrontDX[X, Y] = DX;
		FrontDY[X, Y] = DY;
		Reserved[X + DX, Y + DY] = true;
	}

	/// <summary>
	/// Space, passable ground and no one moving in or standing there.
	/// </summary>
	private bool IsFree(int X, int Y)
	{
		return Front[X, Y] == Entity.SPACE && IsOpenBack(Back[X, Y]) && !Reserved[X, Y] && !PlayerOccupies(X, Y);
	}

	/// <summary>
	/// A free cell, or one whose object falls away this cycle (already decided, being nearer the
	/// gravity side).
	/// </summary>
	private bool CanFallInto(int X, int Y)
	{
		return IsFree(X, Y) || (IsRoundObject(Front[X, Y]) && FrontDX[X, Y] == GX && FrontDY[X, Y] == GY
			&& IsOpenBack(Back[X, Y]) && !Reserved[X, Y] && !PlayerOccupies(X, Y));
	}

	private bool CanArrive(int X, int Y, int Mover)
	{
		// Morphing objects enter their magic wall; anything else needs passable ground, and none
		// may land where the player is going.
		return Front[X, Y] == Entity.SPACE && (IsOpenBack(Back[X, Y]) || Morphed(Mover) != Mover)
			&& !(Player.Alive && Player.X + Player.MoveX == X && Player.Y + Player.MoveY == Y);
	}

	private bool PlayerOccupies(int X, int Y)
	{
		// The cell the player is in and the one he is moving into.
		return Player.Alive && ((Player.X == X && Player.Y == Y) || (Player.X + Player.MoveX == X && Player.Y + Player.MoveY == Y));
	}

	private bool IsPlayerNextTo(int X, int Y)
	{
		// Orthogonally next to where the player is going, so a player moving away escapes.
		return Player.Alive && Math.Abs(Player.X + Player.MoveX - X) + Math.Abs(Player.Y + Player.MoveY - Y) == 1;
	}

	private static bool IsOpenBack(int B)
	{
		return B == Entity.SPACE || B == Entity.MUD || B == Entity.BEACON || B == Entity.GRAVITY_FLIP
			|| (B >= Entity.GRAVITY_TURN_CW && B <= Entity.GRAVITY_RIGHT);
	}

	private static bool IsAcid(int B)
	{
		return B >= Entity.ACID_UP && B <= Entity.ACID_RIGHT;
	}

	private static bool IsAmoeba(int F)
	{
		return F == Entity.AMOEBA || (F >= Entity.AMOEBA_GROWING_UP && F <= Entity.AMOEBA_GROWING_RIGHT);
	}

	private static bool IsRoundObject(int F)
	{
		return F == Entity.BOULDER || F == Entity.EMERALD || F == Entity.SAPPHIRE || F == Entity.BOMB || F == Entity.NUT;
	}

	private static bool IsCreature(int F)
	{
		return F == Entity.FIREFLY || F == Entity.BUTTERFLY || F == Entity.MONKEY || F == Entity.MONKEY_INACTIVE || F == Entity.GHOST;
	}

	private static bool IsMover(int F)
	{
		return IsRoundObject(F) || Morphed(F) != F || F == Entity.FIREFLY || F == Entity.BUTTERFLY || F == Entity.MONKEY || F == Entity.GHOST;
	}

	private static int Morphed(int F)
	{
		switch (F)
		{
			case Entity.BOULDER_MORPHING_TO_EMERALD: return Entity.EMERALD;
			case Entity.EMERALD_MORPHING_TO_SAPPHIRE: return Entity.SAPPHIRE;
			case Entity.SAPPHIRE_MORPHING_TO_BOULDER: return Entity.BOULDER;
			default: return F;
		}
	}
}
