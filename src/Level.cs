/*
 * Holds the level currently loaded: its metadata, its high scores and a tile grid kept in a
 * TileMap from the editor scene, where each cell holds an entity id. The Title, Public and
 * Modified setters emit a change signal only when the value actually changes. The box, fill,
 * corner and crop helpers write tiles through Draw, which clips to Width by Height, skips
 * unchanged cells and sets Modified. GetErrors validates the grid and returns readable messages,
 * and Clear resets the fields and emits LevelCleared.
 */
using Godot;
using System;
using System.Collections.Generic;

public class Level : Node {

	public const int CONTEXT_CREATED = 1;
	public const int CONTEXT_GENERATED = 2;
	public const int CONTEXT_EDITOR = 3;

	/// <summary>
	/// Upper bound of the grid; SetSize empties every cell outside the current size within this 400
	/// by 400 area.
	/// </summary>
	public const int MAX_WIDTH = 400;
	public const int MAX_HEIGHT = 400;

	public App App;

	public int LevelID;
	private string _Title;
	public int UserID;
	public string Username;
	public int Width;
	public int Height;
	public TileMap TileMap;
	public int TimeLimit;
	public int MagicWallTimeLimit;
	public int BeaconTimeLimit;
	public int GemsNeeded;
	public int Gravity;
	public string AddedOn;
	private bool _Public;
	public int Context;
	private bool _Modified;
	public int Version;
	/// <summary>
	/// One list per key colour, created in _Ready.
	/// </summary>
	public List<int>[] DoorRemotes;
	public List<HighScoreInfo> HighScoresEasy;
	public List<HighScoreInfo> HighScoresNormal;
	public List<HighScoreInfo> HighScoresHard;

	[Signal] private delegate void TitleChanged(string Title);
	[Signal] private delegate void PublicChanged(bool Public);
	[Signal] private delegate void ModifiedChanged(bool Modified);
	[Signal] private delegate void SizeChanged();
	[Signal] private delegate void HighScoresUpdated();
	[Signal] private delegate void LevelCleared();

	public string Title {
		get { return _Title; }
		set {
			// Assigning the current value again emits nothing, so listeners only hear about real
			// changes; Public and Modified follow the same rule.
			if(value != _Title) {
				_Title = value;
				EmitSignal("TitleChanged", _Title);
			}
		}
	}

	public bool Public {
		get { return _Public; }
		set {
			if(value != _Public) {
				_Public = value;
				EmitSignal("PublicChanged", _Public);
			}
		}
	}

	public bool Modified {
		get { return _Modified; }
		set {
			if(value != _Modified) {
				_Modified = value;
				EmitSignal("ModifiedChanged", _Modified);
			}
		}
	}

	public override void _Ready() {
		App = GetNode<App>("/root/App");
		// The grid lives in the editor's TileMap, so the editor scene must exist at
		// /root/App/Editor when this runs.
		TileMap = GetNode<Editor>("/root/App/Editor").FindNode("LevelTileMap", true, true) as TileMap;
		DoorRemotes = new List<int>[Entity.KEY_COLORS];
		for(int Index = 0; Index < Entity.KEY_COLORS; Index++) {
			DoorRemotes[Index] = new List<int>();
		}
		HighScoresEasy = new List<HighScoreInfo>();
		HighScoresNormal = new List<HighScoreInfo>();
		HighScoresHard = new List<HighScoreInfo>();
	}

	/// <summary>
	/// Width and Height are updated first because Draw clips against them. When either side grows,
	/// every newly exposed cell is set to SPACE: going from 10x10 to 12x8 fills x 10-11 for y 0-7.
	/// Then every cell outside the new size is emptied, which drops rows 8-9 in that example.
	/// </summary>
	public void SetSize(int NewWidth, int NewHeight) {

		if(Width == NewWidth && Height == NewHeight) return;

		int OldWidth = Width;
		int OldHeight = Height;

		Width = NewWidth;
		Height = NewHeight;

		if(Width > OldWidth || Height > OldHeight) {
			for(int Y = 0; Y < Height; Y++) {
				for(int X = 0; X < Width; X++) {
					if(X >= OldWidth || Y >= OldHeight) Draw(X, Y, Entity.SPACE);
				}
			}
		}

		// Scans all 160,000 cells of the maximum area on each resize.
		for(int Y = 0; Y < MAX_HEIGHT; Y++) {
			for(int X = 0; X < MAX_WIDTH; X++) {
				if(X >= Width || Y >= Height) RemoveTile(X, Y);
			}
		}

		Modified = true;
		EmitSignal("SizeChanged");

	}

	public void Clear() {

		// Width and Height are left as they are.
		TileMap.Clear();

		LevelID = 0;
		Title = "";
		UserID = 0;
		Username = "";
		TimeLimit = 0;
		MagicWallTimeLimit = 0;
		BeaconTimeLimit = 0;
		GemsNeeded = 0;
		Gravity = Playfield.GRAVITY_DOWN;
		AddedOn = "";
		Public = false;

		Modified = false;
		Version = 0;

		HighScoresEasy.Clear();
		HighScoresNormal.Clear();
		HighScoresHard.Clear();

		EmitSignal("LevelCleared");

	}

	/// <summary>
	/// Reads only the Normal entry, which must hold an array of dictionaries; Easy and Hard are
	/// cleared and stay empty. Each field is turned into a string and parsed, and AddedOn is cut to
	/// its first 10 characters.
	/// </summary>
	public void UpdateHighScores(Godot.Collections.Dictionary HighScores) {

		HighScoresEasy.Clear();
		HighScoresNormal.Clear();
		HighScoresHard.Clear();

		foreach(Godot.Collections.Dictionary HighScoreRaw in (Godot.Collections.Array)HighScores["Normal"]) {
			var NewHighScore = new HighScoreInfo();
			NewHighScore.Rank = HighScoreRaw["Rank"].ToString().ToInt();
			NewHighScore.UserID = HighScoreRaw["UserID"].ToString().ToInt();
			NewHighScore.Username = HighScoreRaw["Username"].ToString();
			NewHighScore.Gems = HighScoreRaw["Gems"].ToString().ToInt();
			NewHighScore.TimeElapsed = HighScoreRaw["TimeElapsed"].ToString();
			NewHighScore.AddedOn = HighScoreRaw["AddedOn"].ToString().Left(10);
			HighScoresNormal.Add(NewHighScore);
		}

		EmitSignal("HighScoresUpdated");

	}

	public void RemoveTile(int X, int Y) {
		// InvalidCell leaves the cell empty, unlike SPACE, which is a drawn tile.
		TileMap.SetCell(X, Y, TileMap.InvalidCell);
	}

	public int GetTile(int X, int Y) {
		return TileMap.GetCell(X, Y);
	}

	public void Draw(int X, int Y, int Entity) {

		// Out-of-grid coordinates are ignored and unchanged cells are skipped, so Modified turns
		// true only on a real change.
		if(X < 0 || Y < 0 || X > Width - 1 || Y > Height - 1) return;
		if(GetTile(X, Y) == Entity) return;

		TileMap.SetCell(X, Y, Entity);
		Modified = true;

	}

	/// <summary>
	/// Draws only the outline. A box at (2, 3) sized 4 by 3 covers rows 3 and 5 from x 2 to 5, and
	/// columns 2 and 5 from y 3 to 5. Corners are drawn twice, and the equality check in Draw makes
	/// the second write do nothing.
	/// </summary>
	public void DrawBox(int BoxX, int BoxY, int BoxWidth, int BoxHeight, int Entity) {
		for(int X = BoxX; X < BoxX + BoxWidth; X++) {
			Draw(X, BoxY, Entity);
			Draw(X, BoxY + BoxHeight - 1, Entity);
		}
		for(int Y = BoxY; Y < BoxY + BoxHeight; Y++) {
			Draw(BoxX, Y, Entity);
			Draw(BoxX + BoxWidth - 1, Y, Entity);
		}
	}

	public void DrawFilledBox(int BoxX, int BoxY, int BoxWidth, int BoxHeight, int Entity) {
		for(int Y = BoxY; Y < BoxY + BoxHeight; Y++) {
			for(int X = BoxX; X < BoxX + BoxWidth; X++) {
				Draw(X, Y, Entity);
			}
		}
	}

	/// <summary>
	/// Flood fill over the four neighbours, using two parallel stacks of x and y instead of
	/// recursion. The loop ends because each filled cell stops matching ReplacedTile. The early
	/// return when Entity already equals the target is therefore needed; without it, the fill would
	/// loop forever.
	/// </summary>
	public void Fill(int StartX, int StartY, int Entity) {

		var ReplacedTile = GetTile(StartX, StartY);
		if(ReplacedTile == Entity) return;

		var TileXStack = new Stack<int>();
		var TileYStack = new Stack<int>();
		TileXStack.Push(StartX);
		TileYStack.Push(StartY);

		while(TileXStack.Count > 0) {
			int TileX = TileXStack.Pop();
			int TileY = TileYStack.Pop();

			if(GetTile(TileX, TileY) == ReplacedTile) {
				Draw(TileX, TileY, Entity);
				// Neighbours are pushed only when they lie inside the grid, so every popped cell
				// is inside it.
				if(TileY > 0) {
					TileXStack.Push(TileX);
					TileYStack.Push(TileY - 1);
				}
				if(TileY < Height - 1) {
					TileXStack.Push(TileX);
					TileYStack.Push(TileY + 1);
				}
				if(TileX > 0) {
					TileXStack.Push(TileX - 1);
					TileYStack.Push(TileY);
				}
				if(TileX < Width - 1) {
					TileXStack.Push(TileX + 1);
					TileYStack.Push(TileY);
				}
			}

		}

	}

	/// <summary>
	/// A wall tile's offset from its family's first tile is treated as a bit set, and OR adds Bit:
	/// offset 2 with Bit 1 becomes offset 3. Tiles outside the three wall families are left alone.
	/// </summary>
	public void RoundCorner(int X, int Y, int Bit) {
		var Tile = GetTile(X, Y);
		if(Tile >= Entity.WALL_0000 && Tile <= Entity.WALL_1111) Draw(X, Y, Entity.WALL_0000 + ((Tile - Entity.WALL_0000) | Bit)); else
		if(Tile >= Entity.WALL_ACID_0000 && Tile <= Entity.WALL_ACID_1111) Draw(X, Y, Entity.WALL_ACID_0000 + ((Tile - Entity.WALL_ACID_0000) | Bit)); else
		if(Tile >= Entity.WALL_TITANIUM_0000 && Tile <= Entity.WALL_TITANIUM_1111) Draw(X, Y, Entity.WALL_TITANIUM_0000 + ((Tile - Entity.WALL_TITANIUM_0000) | Bit));
	}

	/// <summary>
	/// Clears Bit from the offset instead: offset 3 with Bit 2 becomes offset 1.
	/// </summary>
	public void SquareCorner(int X, int Y, int Bit) {
		var Tile = GetTile(X, Y);
		if(Tile >= Entity.WALL_0000 && Tile <= Entity.WALL_1111) Draw(X, Y, Entity.WALL_0000 + ((Tile - Entity.WALL_0000) & ~Bit)); else
		if(Tile >= Entity.WALL_ACID_0000 && Tile <= Entity.WALL_ACID_1111) Draw(X, Y, Entity.WALL_ACID_0000 + ((Tile - Entity.WALL_ACID_0000) & ~Bit)); else
		if(Tile >= Entity.WALL_TITANIUM_0000 && Tile <= Entity.WALL_TITANIUM_1111) Draw(X, Y, Entity.WALL_TITANIUM_0000 + ((Tile - Entity.WALL_TITANIUM_0000) & ~Bit));
	}

	/// <summary>
	/// True only for tiles in one of the three wall families that the corner methods change.
	/// </summary>
	public bool CornerModeValid(int X, int Y) {
		var Tile = GetTile(X, Y);
		if(Tile >= Entity.WALL_0000 && Tile <= Entity.WALL_1111) return true;
		if(Tile >= Entity.WALL_ACID_0000 && Tile <= Entity.WALL_ACID_1111) return true;
		if(Tile >= Entity.WALL_TITANIUM_0000 && Tile <= Entity.WALL_TITANIUM_1111) return true;
		return false;
	}

	/// <summary>
	/// Side is the direction along the acid surface and Down the direction of its bed. Both side
	/// neighbours must be the same acid tile or an acid wall, and the three cells one step in the
	/// Down direction, straight and both diagonals, must be acid walls. For ACID_UP (side 1,0, down
	/// 0,1), that means left and right, then the row below from x-1 to x+1.
	/// </summary>
	public bool IsAcidValid(int X, int Y, int SideDX, int SideDY, int DownDX, int DownDY) {

		// Edge cells fail at once, which also keeps every neighbour read inside the grid.
		if(X == 0 || Y == 0 || X == Width - 1 || Y == Height - 1) return false;

		var Center = GetTile(X, Y);
		var Tile = GetTile(X + SideDX, Y + SideDY);
		if(Tile != Center && (Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111)) return false;
		Tile = GetTile(X + SideDX * -1, Y + SideDY * -1);
		if(Tile != Center && (Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111)) return false;
		Tile = GetTile(X + DownDX, Y + DownDY);
		if(Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111) return false;
		Tile = GetTile(X + DownDX + SideDX, Y + DownDY + SideDY);
		if(Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111) return false;
		Tile = GetTile(X + DownDX + SideDX * -1, Y + DownDY + SideDY * -1);
		if(Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111) return false;

		return true;

	}

	/// <summary>
	/// Returns an empty list when the level passes every check. Acid errors are listed up to 20 and
	/// the rest only counted, so 25 bad tiles give 20 messages plus "(5 more acid errors)".
	/// </summary>
	public List<string> GetErrors() {

		var Errors = new List<string>();

		int ErrorCount = 0;
		int ErrorCountHidden = 0;
		int PlayerCount = 0;
		int ExitCount = 0;
		int ActiveBeaconCount = 0;

		for(int Y = 0; Y < Height; Y++) {
			for(int X = 0; X < Width; X++) {
				switch(GetTile(X, Y)) {
					case Entity.SPACE: break;
					case Entity.ENTRY: PlayerCount++; break;
					case Entity.EXIT: ExitCount++; break;
					case Entity.BEACON_ACTIVE: ActiveBeaconCount++; break;
					case Entity.ACID_UP: {
						if(!IsAcidValid(X, Y, 1, 0, 0, 1)) {
							if(ErrorCount < 20) {
								Errors.Add(string.Format("Acid is malformed at ({0}, {1}).", X, Y));
								ErrorCount++;
							}
							else {
								ErrorCountHidden++;
							}
						}
						break;
					} case Entity.ACID_DOWN: {
						if(!IsAcidValid(X, Y, 1, 0, 0, -1)) {
							if(ErrorCount < 20) {
								Errors.Add(string.Format("Acid is malformed at ({0}, {1}).", X, Y));
								ErrorCount++;
							}
							else {
								ErrorCountHidden++;
							}
						}
						break;
					} case Entity.ACID_LEFT: {
						if(!IsAcidValid(X, Y, 0, 1, 1, 0)) {
							if(ErrorCount < 20) {
								Errors.Add(string.Format("Acid is malformed at ({0}, {1}).", X, Y));
								ErrorCount++;
							}
							else {
								ErrorCountHidden++;
							}
						}
						break;
					} case Entity.ACID_RIGHT: {
						if(!IsAcidValid(X, Y, 0, 1, -1, 0)) {
							if(ErrorCount < 20) {
								Errors.Add(string.Format("Acid is malformed at ({0}, {1}).", X, Y));
								ErrorCount++;
							}
							else {
								ErrorCountHidden++;
							}
						}
						break;
					}
				}
			}
		}

		if(ErrorCountHidden > 0) Errors.Add(string.Format("({0} more acid errors)", ErrorCountHidden));
		// The count rules are checked after the scan, so their messages come after the acid
		// messages.
		if(PlayerCount != 1) Errors.Add("There must be exactly one entry (player).");
		if(ExitCount < 1) Errors.Add("There must be at least one exit.");
		if(ActiveBeaconCount > 1) Errors.Add("There can be only one active beacon.");

		return Errors;

	}

	/// <summary>
	/// Corners are inclusive, so (2, 3) to (5, 7) gives 4 by 5, and cropping to the whole level
	/// returns at once. Tiles are copied to a buffer first because SetSize empties cells outside
	/// the new size and the kept area then moves to the origin.
	/// </summary>
	public void Crop(int X1, int Y1, int X2, int Y2) {

		if(X1 == 0 && Y1 == 0 && X2 == Width - 1 && Y2 == Height - 1) return;

		int NewWidth = X2 - X1 + 1;
		int NewHeight = Y2 - Y1 + 1;

		int[,] LevelTiles = new int[NewWidth, NewHeight];

		for(int Y = 0; Y < NewHeight; Y++) {
			for(int X = 0; X < NewWidth; X++) {
				LevelTiles[X, Y] = GetTile(X1 + X, Y1 + Y);
			}
		}

		SetSize(NewWidth, NewHeight);

		for(int Y = 0; Y < Height; Y++) {
			for(int X = 0; X < Width; X++) {
				Draw(X, Y, LevelTiles[X, Y]);
			}
		}

	}

	public bool IsAcidWall(int X, int Y) {
		if(GetTile(X, Y) >= Entity.WALL_ACID_0000 && GetTile(X, Y) <= Entity.WALL_ACID_1111) return true;
		return false;
	}

}
