/*
 * Plays the game's rules on tiny levels and checks what follows, one rule per test. Each test
 * passes Play a level as rows of characters, where the row index is Y and the character index is
 * X. It then drives the level with Hold for player input and Cycles for bare game cycles.
 * Afterwards it reads the front and back layers, the sounds played and the death reason. Front and
 * Back take level coordinates, but the playfield arrays, Player.X and the beacon position count
 * one higher: level cell (2,1) is FrontData[3,2].
 */
using Xunit;

/// <summary>
/// The player's rules and the falling objects', on small levels played through Gameplay.
/// </summary>
public class PlayerAndFallingRuleTests
{
	[Fact]
	public void PlayerDigsDirtAndMoves()
	{
		using (var Game = new GameHarness())
		{
			// The player starts at level column 1, which is Player.X 2, with dirt at column 2.
			// After the second hold he stands at X 3. One cycle with no input still carries him to
			// X 4, where he goes idle.
			Game.Play(new[] { "#####", "#P. #", "#####" });
			Game.Hold("right");
			Assert.Equal(Entity.DIRT_TAKEN, Game.Front(2, 1));
			Assert.True(Game.Played(SoundEffects.PLAYER_DIG));
			Game.Hold("right");
			Assert.Equal((3, Entity.SPACE), (Game.App.Current.Player.X, Game.Front(2, 1)));
			Assert.True(Game.Played(SoundEffects.PLAYER_MOVE));
			Game.Cycles(1);
			Assert.Equal(4, Game.App.Current.Player.X);
			Assert.Equal(Player.ANIMATION_IDLE, Game.App.Current.Player.Animation);
		}
	}

	[Fact]
	public void NudgeTakesWithoutMoving()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#PS #", "#####" });
			// Nudge is held through the step to the right, so the player takes the sapphire beside
			// him and Player.X stays 2. One sapphire counts as 3 gems.
			Godot.Input.ActionPress("nudge");
			Game.Hold("right");
			Godot.Input.ActionRelease("nudge");
			Game.Cycles(1);
			Assert.Equal((2, 3), (Game.App.Current.Player.X, Game.App.Current.Player.Gems));
			Assert.Equal(Entity.SPACE, Game.Front(2, 1));
		}
	}

	[Fact]
	public void PlayerPushesSidewaysIntoAFreeCellOnly()
	{
		using (var Game = new GameHarness())
		{
			// The first step pushes the boulder into the free column 3. The second finds another
			// boulder at column 4 behind it, so nothing moves and the player stays at X 3, level
			// column 2.
			Game.Play(new[] { "#######", "#Po o #", "#######" });
			Game.Hold("right", 2);
			Assert.Equal((Entity.BOULDER, 3), (Game.Front(3, 1), Game.App.Current.Player.X));
			// Two boulders in a row are too heavy.
			Assert.Equal(Player.ANIMATION_BLOCKED_RIGHT, Game.App.Current.Player.Animation);
			Game.Hold("right");
			Assert.Equal((Entity.BOULDER, Entity.BOULDER, 3), (Game.Front(3, 1), Game.Front(4, 1), Game.App.Current.Player.X));
		}
	}

	[Fact]
	public void ObjectsFallLandAndRollOffRoundThings()
	{
		using (var Game = new GameHarness())
		{
			// The emerald at (3,1) has space below it. The boulders at (5,1) and (8,1) rest on a
			// boulder and on the wall w, each with space to its right. In the arrays these cells
			// are [4,2], [6,2] and [9,2].
			Game.Play(new[] { "###########", "#P#*#o #o #", "### #o #w #", "###### ## #", "###########" });
			var Current = Game.App.Current;
			Game.Cycles(1);
			// The emerald falls; the boulders on a boulder and on a rounded wall roll off.
			Assert.Equal((1, 1, 1), (Current.FrontDY[4, 2], Current.FrontDX[6, 2], Current.FrontDX[9, 2]));
			Game.Cycles(1);
			Assert.Equal(Entity.EMERALD, Game.Front(3, 2));
			// It lands 2 across and 1 down from the player, sqrt(5) tiles away: sqrt(5) / 32 * -10 dB.
			var Sounds = Game.App.SoundEffects;
			Assert.Equal(-0.70, System.Array.Find(Sounds.Channels, C => C.Playing && C.Stream == Sounds.Sounds[SoundEffects.GEM_LANDING]).VolumeDb, 2);
			Assert.True(Game.Played(SoundEffects.GEM_LANDING));
			// Two more cycles bring both rolled boulders down to row 3.
			Game.Cycles(2);
			Assert.Equal((Entity.BOULDER, Entity.BOULDER), (Game.Front(6, 3), Game.Front(9, 3)));
			Assert.True(Game.Played(SoundEffects.BOULDER_LANDING));
		}
	}

	[Fact]
	public void GravityTilesTurnTheGravity()
	{
		using (var Game = new GameHarness())
		{
			// Two steps right put the player on U at (2,1). With gravity up, the boulder at (4,2)
			// rises into (4,1) and leaves its old cell empty.
			Game.Play(new[] { "######", "#PU  #", "#   o#", "######" });
			Game.Hold("right", 2);
			Assert.Equal(Playfield.GRAVITY_UP, Game.App.Current.Gravity);
			Game.Cycles(3);
			Assert.Equal(Entity.BOULDER, Game.Front(4, 1));
			Assert.Equal(Entity.SPACE, Game.Front(4, 2));
		}
	}
}

/// <summary>
/// Bombs, dynamite, explosions and creatures.
/// </summary>
public class ExplosionAndCreatureRuleTests
{
	[Fact]
	public void BombExplodesWhenItLandsOrIsHit()
	{
		using (var Game = new GameHarness())
		{
			// The bomb at (3,1) falls into (3,2) and explodes on the wall below it, while the
			// titanium at (2,2) beside it survives. The boulder at (5,1) falls onto the bomb at
			// (5,3) and sets it off.
			Game.Play(new[] { "#########", "#P#B#o  #", "### #   #", "### #B  #", "#########" });
			Game.Cycles(3);
			Assert.Equal(Entity.EXPLODE_TO_SPACE, Game.Front(3, 2));
			Assert.Equal(Entity.WALL_TITANIUM_0000, Game.Back(2, 2));
			Assert.True(Game.Played(SoundEffects.EXPLOSION_BOMB));
			Assert.Equal(Entity.EXPLODE_TO_SPACE, Game.Front(5, 3));
			Game.Cycles(4);
			Assert.Equal(Entity.SPACE, Game.Front(3, 2));
		}
	}

	[Fact]
	public void FallingBombWaitsOverACellAnotherMoverClaimed()
	{
		using (var Game = new GameHarness())
		{
			// The two nudges act on (5,4) without moving the player. Afterwards the boulder at
			// (6,3) is moving left into (5,3), the cell below the bomb's path from (5,1).
			Game.Play(new[] { "##########", "#####B####", "##### ####", "##### o###", "####P.o###", "##########", "##########" });
			Godot.Input.ActionPress("nudge");
			Game.Hold("right", 2);
			Godot.Input.ActionRelease("nudge");
			// The boulder rolls into the cell under the bomb; the bomb does not land on nothing.
			Assert.Equal((Entity.BOMB, -1), (Game.Front(5, 2), Game.App.Current.FrontDX[7, 4]));
			Assert.False(Game.Played(SoundEffects.EXPLOSION_BOMB));
			// It falls on behind the boulder and lands on it.
			Game.Cycles(2);
			Assert.Equal(Entity.EXPLODE_TO_SPACE, Game.Front(5, 3));
			Assert.True(Game.Played(SoundEffects.EXPLOSION_BOMB));
		}
	}

	[Fact]
	public void DynamiteIsTakenPlacedLitAndExplodes()
	{
		using (var Game = new GameHarness())
		{
			// The player steps onto the dynamite at (2,1), places it there and walks back to
			// (1,1). The level also holds lit dynamite at (5,2) beside the wall W at (4,2).
			Game.Play(new[] { "#######", "#PD..##", "####WL#", "#######" });
			Game.Hold("right");
			Assert.Equal(Entity.DYNAMITE_TAKEN, Game.Front(2, 1));
			Assert.Equal(1, Game.App.Current.Player.Dynamite);
			Game.Cycles(1);
			Game.Hold("dynamite");
			Assert.Equal(Entity.DYNAMITE_PLACING, Game.Front(2, 1));
			Assert.True(Game.Played(SoundEffects.DYNAMITE_PLACE));
			Game.Hold("left");
			Game.Cycles(1);
			Assert.Equal(Entity.DYNAMITE_LIT, Game.Front(2, 1));
			Assert.Equal(1, Game.App.Current.FrontData[3, 2]);
			// The lit dynamite drawn in the level goes first and breaks the wall beside it; the
			// placed one catches the player.
			Game.Cycles(5);
			Assert.Equal(Entity.SPACE, Game.Back(4, 2));
			Assert.True(Game.App.Current.Player.Alive);
			Game.Cycles(3);
			Assert.False(Game.App.Current.Player.Alive);
			Assert.Equal("You were caught in an explosion.", Game.Find<Godot.Label>("DeathMenu/ReasonLabel").Text);
		}
	}

	[Fact]
	public void ExplosionsChainFreeGemsAndSpareTitanium()
	{
		using (var Game = new GameHarness())
		{
			// The lit dynamite at (3,1) sets off the bomb at (4,2), whose blast turns the emerald
			// at (5,2) into an explosion that leaves an emerald. The player at (1,1) lives, with
			// the titanium at (2,1) between.
			Game.Play(new[] { "#######", "#P#L  #", "### Be#", "#######" });
			Game.Cycles(9);
			Assert.Equal(Entity.EXPLODE_TO_EMERALD, Game.Front(5, 2));
			Assert.Equal(Entity.WALL_TITANIUM_0000, Game.Back(2, 1));
			Assert.True(Game.App.Current.Player.Alive);
			Game.Cycles(4);
			Assert.Equal(Entity.EMERALD, Game.Front(5, 2));
		}
	}

	[Fact]
	public void BouldersCrackNutsAndCrushSapphires()
	{
		using (var Game = new GameHarness())
		{
			// Boulders at (3,1) and (5,1) fall onto a nut at (3,3) and a sapphire at (5,3). One
			// cycle later the nut is an emerald and the sapphire is gone.
			Game.Play(new[] { "#######", "#P#o o#", "### # #", "###N#S#", "#######" });
			Game.Cycles(2);
			Assert.Equal(Entity.NUT_CRACKING, Game.Front(3, 3));
			Assert.Equal(Entity.SAPPHIRE_CRUSHING, Game.Front(5, 3));
			Assert.True(Game.Played(SoundEffects.NUT_CRACKING));
			Game.Cycles(1);
			Assert.Equal((Entity.EMERALD, Entity.SPACE), (Game.Front(3, 3), Game.Front(5, 3)));
		}
	}

	[Fact]
	public void FireflyFollowsItsWallAndTurnsInPlace()
	{
		using (var Game = new GameHarness())
		{
			// The firefly moves left from (5,1) one cell a cycle, until the wall at (2,1) stops it
			// at (3,1), which is FrontRotation[4,2].
			Game.Play(new[] { "#######", "#P#  F#", "#######" });
			Game.Cycles(1);
			Assert.Equal(Entity.FIREFLY, Game.Front(4, 1));
			Game.Cycles(1);
			Assert.Equal(Entity.FIREFLY, Game.Front(3, 1));
			// Blocked ahead with walls on both sides, it turns in place.
			Assert.NotEqual(0, Game.App.Current.FrontRotation[4, 2]);
			Game.Cycles(1);
			Assert.Equal(Entity.FIREFLY, Game.Front(3, 1));
		}
	}

	[Fact]
	public void ButterflyHitByABoulderExplodesIntoElevenGems()
	{
		using (var Game = new GameHarness())
		{
			// The boulder at (5,1) falls onto the butterfly at (5,3). Its 3x3 blast from (4,2) to
			// (6,4) leaves a sapphire in the centre and emeralds in the eight cells round it,
			// which at 3 gems a sapphire makes 3 + 8 = 11. The scan covers columns 3 to 7 and rows
			// 1 to 4, wider than the blast, so any stray gem cell would show in the counts.
			Game.Play(new[] { "#########", "#P#..o..#", "###.. ..#", "###..Y..#", "###.....#", "#########" });
			Game.Cycles(2);
			int Sapphires = 0, Emeralds = 0;
			for (int Y = 1; Y <= 4; Y++)
			{
				for (int X = 3; X <= 7; X++)
				{
					if (Game.Front(X, Y) == Entity.EXPLODE_TO_SAPPHIRE) { Sapphires++; }
					if (Game.Front(X, Y) == Entity.EXPLODE_TO_EMERALD) { Emeralds++; }
				}
			}
			Assert.Equal((1, 8), (Sapphires, Emeralds));
			Assert.Equal(Entity.EXPLODE_TO_SAPPHIRE, Game.Front(5, 3));
			Assert.True(Game.Played(SoundEffects.EXPLOSION_BUTTERFLY));
		}
	}

	[Fact]
	public void CreatureTouchingThePlayerExplodesAndKillsHim()
	{
		using (var Game = new GameHarness())
		{
			// Two steps right bring the player to (3,1), beside the creature at (4,1), which
			// explodes into a sapphire.
			Game.Play(new[] { "#######", "#P  Y##", "#######" });
			Game.Hold("right", 2);
			Assert.False(Game.App.Current.Player.Alive);
			Assert.Equal("You were caught by a creature.", Game.Find<Godot.Label>("DeathMenu/ReasonLabel").Text);
			Assert.Equal(Entity.EXPLODE_TO_SAPPHIRE, Game.Front(4, 1));
		}
	}

	[Fact]
	public void MonkeyWakesNextToThePlayerAndFollowsHim()
	{
		using (var Game = new GameHarness())
		{
			// One step right puts the player beside the monkey at (3,1) and wakes it. When he
			// walks back left, it follows with FrontDX[4,2] at -1.
			Game.Play(new[] { "######", "#P M #", "######" });
			Assert.Equal(Entity.MONKEY_INACTIVE, Game.Front(3, 1));
			Game.Hold("right");
			Assert.Equal(Entity.MONKEY, Game.Front(3, 1));
			Game.Hold("left", 2);
			Assert.Equal(-1, Game.App.Current.FrontDX[4, 2]);
			Assert.True(Game.Played(SoundEffects.MONKEY_FOLLOW));
			Game.Cycles(1);
			Assert.False(Game.App.Current.Player.Alive);
			Assert.Equal("You were caught by a creature.", Game.Find<Godot.Label>("DeathMenu/ReasonLabel").Text);
		}
	}

	[Fact]
	public void GhostMovesTowardThePlayerAndCatchesHim()
	{
		using (var Game = new GameHarness())
		{
			// The ghost starts at (6,1) and is one cell closer after two cycles.
			Game.Play(new[] { "########", "#P    G#", "########" });
			Game.Cycles(2);
			Assert.Equal(Entity.GHOST, Game.Front(5, 1));
			Game.Cycles(8);
			Assert.False(Game.App.Current.Player.Alive);
			Assert.Equal("You were caught by a creature.", Game.Find<Godot.Label>("DeathMenu/ReasonLabel").Text);
		}
	}
}

/// <summary>
/// Acid, magic and growing walls, amoeba, mud, doors, remote doors and the beacon.
/// </summary>
public class FixtureRuleTests
{
	[Fact]
	public void AcidDissolvesWhatFallsInAndKillsThePlayer()
	{
		using (var Game = new GameHarness())
		{
			// The boulder at (4,1) stands over the acid at (4,2) and dissolves with one splash.
			// The player then walks from (1,1) to (4,1) and steps down into the acid.
			Game.Play(new[] { "#######", "#P  o #", "#aaaA #", "#aaaaa#", "#######" });
			Game.Cycles(1);
			Assert.Equal(Entity.BOULDER_DISSOLVING, Game.Front(4, 1));
			Assert.Single(Game.App.Current.AcidSplashes);
			Assert.True(Game.Played(SoundEffects.ACID));
			Game.Cycles(1);
			Assert.Equal(Entity.SPACE, Game.Front(4, 1));
			Game.Hold("right", 3);
			Game.Hold("down");
			Assert.Equal("You fell into acid.", Game.Find<Godot.Label>("DeathMenu/ReasonLabel").Text);
		}
	}

	[Fact]
	public void MagicWallTurnsBouldersIntoEmeraldsUntilItFades()
	{
		using (var Game = new GameHarness())
		{
			// The boulder falls from (2,1) onto the magic wall at (2,3) and comes out as an
			// emerald at (2,4). With a time limit of 1, the wall is plain wall four cycles later.
			Game.Play(new[] { "#####", "#Po #", "##  #", "##m #", "##  #", "#####" }, MagicWallTimeLimit: 1);
			Game.Cycles(3);
			Assert.Equal(Entity.WALL_MAGIC_ACTIVE, Game.Back(2, 3));
			Game.Cycles(3);
			Assert.Equal(Entity.EMERALD, Game.Front(2, 4));
			Game.Cycles(4);
			Assert.Equal(Entity.WALL_0000, Game.Back(2, 3));
		}
	}

	[Fact]
	public void GrowingWallGrowsAlongItsAxis()
	{
		using (var Game = new GameHarness())
		{
			// The wall at (3,2) grows right through (4,2) to (6,2), while the cells above it stay
			// space.
			Game.Play(new[] { "########", "#P#   .#", "###h   #", "########" });
			Game.Cycles(1);
			Assert.Equal((Entity.WALL_GROWING_HORIZONTAL_RIGHT, Entity.SPACE), (Game.Front(4, 2), Game.Front(3, 1)));
			Game.Cycles(2);
			Assert.Equal(Entity.WALL_GROWING_HORIZONTAL, Game.Front(4, 2));
			Game.Cycles(6);
			Assert.Equal(Entity.WALL_GROWING_HORIZONTAL, Game.Front(6, 2));
			Assert.Equal(Entity.SPACE, Game.Front(4, 1));
		}
	}

	[Fact]
	public void AmoebaGrowsIntoSpaceAndDirt()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#P#.#", "## b#", "#####" });
			// It grows one cycle in 16 on average, toward a random side.
			for (int Cycle = 0; Cycle < 1500 && (Game.Front(2, 2) == Entity.SPACE || Game.Front(3, 1) == Entity.DIRT); Cycle++) { Game.Cycles(1); }
			Assert.NotEqual(Entity.SPACE, Game.Front(2, 2));
			Assert.NotEqual(Entity.DIRT, Game.Front(3, 1));
		}
	}

	[Fact]
	public void ShutInAmoebaTurnsToEmeralds()
	{
		using (var Game = new GameHarness())
		{
			// Walled in on every side, the amoeba at (3,1) morphs into an emerald over two cycles.
			Game.Play(new[] { "#####", "#P#b#", "#####" });
			Game.Cycles(1);
			Assert.Equal(Entity.AMOEBA_MORPHING_TO_EMERALD, Game.Front(3, 1));
			Game.Cycles(1);
			Assert.Equal(Entity.EMERALD, Game.Front(3, 1));
		}
	}

	[Fact]
	public void LargeAmoebaTurnsToBoulders()
	{
		using (var Game = new GameHarness())
		{
			// 200 cells of amoeba turn to boulders.
			var Rows = new string[13];
			Rows[0] = Rows[12] = new string('#', 22);
			Rows[1] = "#P" + new string('#', 20);
			// Ten rows of 20 amoeba give the 200 cells. (5,5) is one of them.
			for (int Y = 2; Y < 12; Y++) { Rows[Y] = "#" + new string('b', 20) + "#"; }
			Game.Play(Rows);
			Game.Cycles(1);
			Assert.Equal(Entity.AMOEBA_MORPHING_TO_BOULDER, Game.Front(5, 5));
			Game.Cycles(1);
			Assert.Equal(Entity.BOULDER, Game.Front(5, 5));
		}
	}

	[Fact]
	public void MudHoldsWhatLiesInIt()
	{
		using (var Game = new GameHarness())
		{
			// The boulder at (2,1) stays on its mud even though (2,2) below is space, while the
			// boulder at (3,2) falls into (3,3).
			Game.Play(new[] { "#####", "#PO #", "## o#", "##  #", "#####" });
			Game.Cycles(4);
			Assert.Equal(Entity.BOULDER, Game.Front(2, 1));
			Assert.Equal(Entity.MUD, Game.Back(2, 1));
			Assert.Equal(Entity.BOULDER, Game.Front(3, 3));
		}
	}

	[Fact]
	public void KeyedDoorOpensForThePlayerWithTheKeyAndClosesBehindHim()
	{
		using (var Game = new GameHarness())
		{
			// The first step takes the key at (2,1), which sets Keys[0] and starts opening the
			// door at (3,1). The door has closed by the time the player reaches X 5.
			Game.Play(new[] { "#######", "#PKC  #", "#######" });
			Game.Hold("right", 2);
			Assert.True(Game.App.Current.Player.Keys[0]);
			Assert.Equal(Entity.DOOR_OPENING, Game.Back(3, 1));
			Game.Hold("right");
			Assert.Equal(4, Game.App.Current.Player.X);
			Game.Cycles(1);
			Assert.Equal(Entity.DOOR_CLOSING, Game.Back(3, 1));
			Game.Cycles(1);
			Assert.Equal(Entity.DOOR_CLOSED, Game.Back(3, 1));
			Assert.Equal(5, Game.App.Current.Player.X);
		}
	}

	[Fact]
	public void LockedDoorBlocksThePlayerWithoutTheKey()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "######", "#PC  #", "######" });
			// Without the key, the player stays at X 2, level column 1.
			Game.Hold("right", 2);
			Assert.Equal((2, Entity.DOOR_CLOSED), (Game.App.Current.Player.X, Game.Back(2, 1)));
		}
	}

	[Fact]
	public void RemoteButtonOpensAndClosesTheDoorsOfItsColour()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "######", "#RP r#", "######" });
			// Stepping left into the button at (1,1) leaves the player at X 3 and opens the door
			// at (4,1). A second press closes it.
			Game.Hold("left");
			Assert.Equal(Entity.DOOR_REMOTE_OPENING, Game.Back(4, 1));
			Game.Cycles(1);
			Assert.Equal((Entity.DOOR_REMOTE_OPEN, 3), (Game.Back(4, 1), Game.App.Current.Player.X));
			Game.Hold("left");
			Game.Cycles(1);
			Assert.Equal(Entity.DOOR_REMOTE_CLOSED, Game.Back(4, 1));
		}
	}

	[Fact]
	public void BeaconShinesForItsTimeLimit()
	{
		using (var Game = new GameHarness())
		{
			Game.Play(new[] { "#####", "#Pc #", "#####" }, BeaconTimeLimit: 1);
			// Walking onto the beacon at (2,1) activates it, and it is reported at (3,2) in array
			// coordinates. With a time limit of 1, it is off five cycles later.
			Game.Hold("right", 2);
			var Current = Game.App.Current;
			Assert.True(Current.IsBeaconActive(3, 2));
			Assert.Equal((3, 2), (Current.BeaconX, Current.BeaconY));
			Game.Cycles(5);
			Assert.False(Current.IsBeaconActive(3, 2));
		}
	}
}
