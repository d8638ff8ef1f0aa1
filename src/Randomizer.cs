using Godot;
using System;

/// <summary>
/// Builds a random 64x32 level: picks one of eight layouts, places start and exit in 5x5 dirt
/// areas, and sets the gems needed to exit.
/// </summary>
public class Randomizer : Node
{
	//Public node references
	public App App;
	public Level Level;
	
	//Public variables
	public bool ProtectExit;
	public int GemsNeededPercent;
	public int GemsNeededOverride;

	//Called when the node enters the scene tree for the first time
	public override void _Ready()
	{
		//Get node references
		App = this.GetNode<App>("/root/App");
		Level = this.GetNode<Level>("/root/App/Level");
	}

	//Generates a random level
	public void GenerateLevel()
	{
		//Clear the level and set its size
		Level.Clear();
		// Level size is fixed here regardless of the editor's current size.
		Level.SetSize(64, 32);
		
		//Initialize variables
		ProtectExit = false;
		GemsNeededPercent = 0;
		GemsNeededOverride = 0;

		//Draw indestructible borders
		Level.DrawBox(0, 0, Level.Width, Level.Height, Entity.WALL_TITANIUM_0000);
		
		//Level generation techniques
		int Technique = App.RandomIntRange(1, 8);
		// Technique is 1 to 8; case 1 falls to default.
		switch (Technique)
		{
			//Bug clusters and timebombs surrounding gems
			case 8:
				
				//Draw base of clustered dirt and diggable walls with no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 80);
				AddRandomWalls(Entity.WALL_TITANIUM_0000);
				
				//Add timebombs
				AddEntityPercent(Entity.FIREFLY, 1);
				AddEntityPercent(Entity.BUTTERFLY, 1);
				
				//Add rock monsters
				AddEntityPercent(Entity.DYNAMITE, 2);
				
				//Set gems needed percent
				GemsNeededPercent = 25;
				break;
			
			//Pulldowns and magic walls surrounding gems
			case 7:
				
				//Draw base of clustered dirt with no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 80);

				//Add fake walls and magic walls
				AddEntityPercent(Entity.BOULDER, 12);
				AddEntityPercent(Entity.FIREFLY, 0.5f);
				AddEntityPercent(Entity.BOMB, 0.5f);
				
				//Draw 1% magic walls of 5 length
				int MagicWallCount = Mathf.CeilToInt((Level.Width * Level.Height) / 100f);
				for (int i = 0; i < MagicWallCount; i++)
				{
					//Get a random location
					int X = App.RandomIntRange(4, Level.Width - 9);
					int Y = App.RandomIntRange(4, Level.Height - 5);
					
					//Draw 5 consecutive magic walls
					for (int X2 = X; X2 < X + 5; X2++)
					{
						Level.Draw(X2, Y, Entity.WALL_MAGIC);
					}
				}
				
				//Set magic wall time limit to 15
				Level.MagicWallTimeLimit = 15;
				
				//Calculate required gems as 10% of the pulldown count
				int GemCount = 0;
				// Counted after all drawing, so tiles overwritten by magic walls are excluded; the
				// start and exit areas drawn later are not taken into account.
				for (int Y = 0; Y < Level.Height; Y++)
				{
					for (int X = 0; X < Level.Width; X++)
					{
						if (Level.GetTile(X, Y) == Entity.BOULDER) GemCount++;
					}
				}
				// Integer division truncates: 245 tiles gives 24 needed; fewer than 10 gives 0,
				// which then falls back to the percent rule below.
				GemsNeededOverride = GemCount * 10 / 100;
				break;
			
			//Beacons and walls surrounding gems
			case 6:
				
				//Draw base of clustered dirt with few walls and no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 50);
				AddRandomWalls();
				
				//Add beacons
				AddEntityPercent(Entity.GHOST, 8);
				
				//Add gem entities
				AddEntityPercent(Entity.EMERALD, 2);
				AddEntityPercent(Entity.SAPPHIRE, 1);
				AddEntityPercent(Entity.BEACON, 1);
				
				//Set beacon time limit to 10
				Level.BeaconTimeLimit = 10;
				
				//Set gems needed percent
				GemsNeededPercent = 66;
				break;
			
			//Gas traps and diggable walls guarding entities
			case 5:
				
				//Draw base of clustered dirt
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 50);
				AddRandomWalls(Entity.WALL_TITANIUM_0000);
				
				//Add gas traps
				AddEntityPercent(Entity.WALL_0000, 9);
				
				//Add entities
				AddEntityPercent(Entity.EMERALD_IN_WALL, 4);
				AddEntityPercent(Entity.SAPPHIRE_IN_WALL, 2);
				AddEntityPercent(Entity.FIREFLY, 2);
				AddEntityPercent(Entity.DYNAMITE, 3);
				
				//Set gems needed percent
				GemsNeededPercent = 25;
				break;
			
			//Fake walls and bombs surrounding gems
			case 4:
				
				//Draw base of clustered dirt and diggable walls with no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 70);
				
				//Add fake walls
				AddEntityPercent(Entity.BOULDER, 12);
				
				//Add gems
				AddEntityPercent(Entity.NUT, 2);

				//Add timebombs
				AddEntityPercent(Entity.FIREFLY, 1);
				
				//Add bombs
				AddEntityPercent(Entity.WALL_GROWING_HORIZONTAL, 1);
				AddEntityPercent(Entity.WALL_GROWING_VERTICAL, 1);
				
				//Set gems needed percent
				GemsNeededPercent = 25;
				break;
			
			//Locks and rock monsters surrounding keys
			case 3:
				
				//Draw base of dirt
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 40);
				
				//Add locks
				AddEntityPercent(Entity.AMOEBA, 3);
				
				//Add timebombs
				AddEntityPercent(Entity.BUTTERFLY, 2);
				
				//Add rock monsters
				AddEntityPercent(Entity.DYNAMITE, 2);
				
				//Set gems needed percent
				GemsNeededPercent = 10;
				break;
			
			//Pulldowns and impenetrable walls guarding gems
			case 2:
				
				//Draw base of dirt with few walls and no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 65);
				AddRandomWalls();
				
				//Add fake walls
				AddEntityPercent(Entity.BOULDER, 12);
				
				//Add gem entities
				AddEntityPercent(Entity.BOMB, 5);
				AddEntityPercent(Entity.EMERALD, 3);
				AddEntityPercent(Entity.SAPPHIRE, 1);
				AddEntityPercent(Entity.GHOST, 1);
				
				//Set gems needed percent
				GemsNeededPercent = 25;
				
				//Protect the exit from pulldowns, etc.
				ProtectExit = true;
				break;
			
			//Basic bug clusters
			default:
				
				//Draw base of clustered dirt with few walls and no enemies
				DrawFilledBoxWithDensity(1, 1, Level.Width - 2, Level.Height - 2, Entity.DIRT, Entity.SPACE, 80);
				AddRandomWalls();
				
				//Draw bugs
				AddEntityPercent(Entity.BOULDER, 18);
				
				//Draw gem entities
				AddEntityPercent(Entity.EMERALD, 4);
				AddEntityPercent(Entity.FIREFLY, 1);
				
				//Set gems needed percent
				GemsNeededPercent = 75;
				break;
		}

		//Get starting position
		int StartX = -1;
		int StartY = -1;
		// Up to 100 tries; the last try is kept even if blocked, which the check below catches.
		for (int i = 0; i < 100; i++)
		{
			//Select a random location which is not blocked by an outside wall
			StartX = App.RandomIntRange(1, Level.Width - 6);
			StartY = App.RandomIntRange(1, Level.Height - 6);
			if (!AreaBlockedByWall(StartX, StartY, 5, 5)) break;
		}
		
		//If no suitable starting position was found, use the top left corner
		if (AreaBlockedByWall(StartX, StartY, 5, 5))
		{
			StartX = 1;
			StartY = 1;
		}

		//Get ending position
		int EndX = -1;
		int EndY = -1;
		bool EndFound = false;
		for (int i = 0; i < 100; i++)
		{
			//Select a random location which is not blocked by an outside wall
			EndX = App.RandomIntRange(1, Level.Width - 6);
			EndY = App.RandomIntRange(1, Level.Height - 6);
			// The two areas must be at least 5 apart on one axis, so the 5x5 squares do not
			// overlap.
			if (Mathf.Abs(StartX - EndX) >= 5 || Mathf.Abs(StartY - EndY) >= 5)
			{
				if (!AreaBlockedByWall(EndX, EndY, 5, 5))
				{
					EndFound = true;
					break;
				}
			}
		}
		
		//If no suitable ending position was found, use the top left and bottom right corners
		if (!EndFound)
		{
			StartX = 1;
			StartY = 1;
			EndX = Level.Width - 6;
			EndY = Level.Height - 6;
		}

		//Draw dirt around the start
		Level.DrawFilledBox(StartX, StartY, 5, 5, Entity.DIRT);
		
		//Move player
		Level.Draw(StartX + 2, StartY + 2, Entity.ENTRY);

		//Draw dirt around the exit
		Level.DrawFilledBox(EndX, EndY, 5, 5, Entity.DIRT);
		
		//Draw exit
		Level.Draw(EndX + 2, EndY + 2, Entity.EXIT);

		//If the exit is being protected
		if (ProtectExit)
		{
			//Draw entrance behind the exit
			Level.Draw(EndX + 1, EndY + 1, Entity.WALL_TITANIUM_0101);
			Level.Draw(EndX + 2, EndY + 1, Entity.WALL_TITANIUM_0000);
			Level.Draw(EndX + 3, EndY + 1, Entity.WALL_TITANIUM_1010);
		}
		
		//Set gems needed
		if (GemsNeededOverride > 0)
		{
			//If override is set, use it
			Level.GemsNeeded = GemsNeededOverride;
		}
		else
		{
			//Otherwise, base it on number of gems present
			Level.GemsNeeded = GetGemCount() * GemsNeededPercent / 100;
		}
	}

	//Returns the number of gems present on the level
	public int GetGemCount()
	{
		int GemCount = 0;
		for (int Y = 1; Y < Level.Height - 1; Y++)
		{
			for (int X = 1; X < Level.Width - 1; X++)
			{
				switch (Level.GetTile(X, Y))
				{
					//Red, green or blue gem
					case Entity.EMERALD:
					case Entity.EMERALD_IN_WALL:
					case Entity.NUT:
						GemCount += 1;
						break;
					
					//Single rainbow gem
					case Entity.SAPPHIRE:
					case Entity.SAPPHIRE_IN_WALL:
						GemCount += 3;
						break;
					
					//Multi rainbow gem
					case Entity.BUTTERFLY_UP:
					case Entity.BUTTERFLY_DOWN:
					case Entity.BUTTERFLY_LEFT:
					case Entity.BUTTERFLY_RIGHT:
						GemCount += 11;
						break;
				}
			}
		}
		return GemCount;
	}

	//Draws a filled rectangle with the specified entities used with the specified density
	public void DrawFilledBoxWithDensity(int BoxX, int BoxY, int BoxWidth, int BoxHeight,
			int PrimaryEntity, int SecondaryEntity, float Percent)
	{
		for (int Y = BoxY; Y < BoxY + BoxHeight; Y++)
		{
			for (int X = BoxX; X < BoxX + BoxWidth; X++)
			{
				// Each tile independently gets PrimaryEntity with about Percent% probability, else
				// SecondaryEntity.
				Level.Draw(X, Y, (App.RandomFloatRange(0, 100) <= Percent) ? PrimaryEntity : SecondaryEntity);
			}
		}
	}

	//Draws walls randomly in one of the preset configurations
	public void AddRandomWalls(int ThisEntity = -1)
	{
		//If no entity was specified, it can be either diggable or indestructible
		if (ThisEntity == -1)
		{
			if (App.RandomIntRange(1, 2) == 1) ThisEntity = Entity.WALL_0000;
			else ThisEntity = Entity.WALL_TITANIUM_0000;
		}
		
		//Select a configuration
		int Configuration = App.RandomIntRange(1, 9);
		switch (Configuration)
		{
			//Extremely wide spaced
			case 9:
				
				//Vertical walls
				VerticalWall(ThisEntity, 1, 2, 25, 75);
				VerticalWall(ThisEntity, 2, 2, 25, 75);
				break;
			
			//Very wide spaced
			case 8:
				
				//Vertical walls
				VerticalWall(ThisEntity, 1, 2, 0, 33);
				VerticalWall(ThisEntity, 1, 2, 67, 100);
				VerticalWall(ThisEntity, 2, 2, 0, 33);
				VerticalWall(ThisEntity, 2, 2, 67, 100);
				break;
			
			//Wide spaced right
			case 7:
				
				//Vertical walls
				VerticalWall(ThisEntity, 1, 2, 25, 100);
				VerticalWall(ThisEntity, 2, 2, 0, 75);
				break;
				
			//Wide spaced left
			case 6:
				
				//Vertical walls
				VerticalWall(ThisEntity, 1, 2, 0, 75);
				VerticalWall(ThisEntity, 2, 2, 25, 100);
				break;
			
			//Extremely close spaced
			case 5:
				
				//Horizontal walls
				HorizontalWall(ThisEntity, 1, 2, 25, 75);
				HorizontalWall(ThisEntity, 2, 2, 25, 75);
				break;
			
			//Very close spaced
			case 4:
				
				//Horizontal walls
				HorizontalWall(ThisEntity, 1, 2, 0, 33);
				HorizontalWall(ThisEntity, 1, 2, 67, 100);
				HorizontalWall(ThisEntity, 2, 2, 0, 33);
				HorizontalWall(ThisEntity, 2, 2, 67, 100);
				break;
			
			//Close spaced bottom
			case 3:
				
				//Horizontal walls
				HorizontalWall(ThisEntity, 1, 2, 25, 100);
				HorizontalWall(ThisEntity, 2, 2, 0, 75);
				break;
				
			//Close spaced top
			case 2:
				
				//Horizontal walls
				HorizontalWall(ThisEntity, 1, 2, 0, 75);
				HorizontalWall(ThisEntity, 2, 2, 25, 100);
				break;
			
			//No walls
			default:
				break;
		}
	}

	//Places a horizontal wall of entities
	public void HorizontalWall(int ThisEntity, int Num, int Count, int StartPercent, int EndPercent)
	{
		//Calculate X positions
		int X1 = Mathf.FloorToInt((Level.Width - 1) * StartPercent / 100f);
		int X2 = Mathf.CeilToInt((Level.Width - 1) * EndPercent / 100f);
		
		//Calculate Y position
		int Y = ((Level.Height - 2 - Count) / (Count + 1) + 1) * Num;
		
		//Create wall
		for (int X = X1; X <= X2; X++)
		{
			// Tiles already holding titanium wall, including the border, are left unchanged.
			if (Level.GetTile(X, Y) != Entity.WALL_TITANIUM_0000) Level.Draw(X, Y, ThisEntity);
		}
	}

	//Places a vertical wall of entities
	public void VerticalWall(int ThisEntity, int Num, int Count, int StartPercent, int EndPercent)
	{
		//Calculate Y positions
		int Y1 = Mathf.FloorToInt((Level.Height - 1) * StartPercent / 100f);
		int Y2 = Mathf.CeilToInt((Level.Height - 1) * EndPercent / 100f);
		
		//Calculate X position
		int X = ((Level.Width - 2 - Count) / (Count + 1) + 1) * Num;
		
		//Create wall
		for (int Y = Y1; Y <= Y2; Y++)
		{
			if (Level.GetTile(X, Y) != Entity.WALL_TITANIUM_0000) Level.Draw(X, Y, ThisEntity);
		}
	}

	//Draws a percent of the specified entity onto the level
	public void AddEntityPercent(int ThisEntity, float Percent)
	{
		//Add new entities
		int Count = Mathf.CeilToInt((Level.Width - 2) * (Level.Height - 2) * Percent / 100f);
		for (int i = 0; i < Count; i++)
		{
			//Get a random empty location
			int X = -1;
			int Y = -1;
			// After 100 tries the last location is used even if it holds a wall, which is
			// overwritten.
			for (int j = 0; j < 100; j++)
			{
				X = App.RandomIntRange(1, Level.Width - 2);
				Y = App.RandomIntRange(1, Level.Height - 2);
				int Tile = Level.GetTile(X, Y);
				if (Tile != Entity.WALL_MAGIC && (Tile < Entity.WALL_0000 || Tile > Entity.WALL_1111) && (Tile < Entity.WALL_ACID_0000 || Tile > Entity.WALL_ACID_1111) && (Tile < Entity.WALL_TITANIUM_0000 || Tile > Entity.WALL_TITANIUM_1111)) break;
			}
			
			//Draw the entity
			if (ThisEntity == Entity.FIREFLY)
			{
				//Blue bomb
				Level.Draw(X, Y, App.RandomIntRange(Entity.FIREFLY_UP, Entity.FIREFLY_RIGHT));
			}
			else if (ThisEntity == Entity.BUTTERFLY)
			{
				//Rainbow gem
				Level.Draw(X, Y, App.RandomIntRange(Entity.BUTTERFLY_UP, Entity.BUTTERFLY_RIGHT));
			}
			else
			{
				//Draw entity
				Level.Draw(X, Y, ThisEntity);
			}
		}
	}

	//Returns true if any part of the area is blocked by an indestructible wall
	public bool AreaBlockedByWall(int X1, int Y1, int Width, int Height)
	{
		//Check for walls in this area
		for (int Y = Y1; Y < Y1 + Height; Y++)
		{
			for (int X = X1; X < X1 + Width; X++)
			{
				//Check this location for a wall
				int Tile = Level.GetTile(X, Y);
				// Only plain and titanium walls count as blocking here; acid walls do not.
				if ((Tile >= Entity.WALL_0000 && Tile <= Entity.WALL_1111) || (Tile >= Entity.WALL_TITANIUM_0000 && Tile <= Entity.WALL_TITANIUM_1111)) return true;
			}
		}
		
		//If none of these coordinates are blocked, return false
		return false;
	}
}
