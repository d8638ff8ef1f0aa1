using Xunit;

/// <summary>
/// The corner-bit rules of the wall families, which the editor's floating selection and corner
/// mode rest on.
/// </summary>
public class EntityTests
{
	[Fact]
	public void CornerFlipsAndRotationMoveEachCornerBit()
	{
		// WALL_0001 has only the top-left corner rounded.
		Assert.Equal(Entity.WALL_0010, Entity.FlipHorizontal(Entity.WALL_0001, Entity.WALL_0000));
		Assert.Equal(Entity.WALL_0100, Entity.FlipVertical(Entity.WALL_0001, Entity.WALL_0000));
		// Both top corners turn into both right corners, and four turns give the tile back.
		Assert.Equal(Entity.WALL_ACID_1010, Entity.RotateClockwise(Entity.WALL_ACID_0011, Entity.WALL_ACID_0000));
		int Tile = Entity.WALL_TITANIUM_0111;
		for (int Turn = 0; Turn < 4; Turn++) { Tile = Entity.RotateClockwise(Tile, Entity.WALL_TITANIUM_0000); }
		Assert.Equal(Entity.WALL_TITANIUM_0111, Tile);
	}
}
