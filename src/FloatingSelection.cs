/*
 * Holds a block of tiles in a child TileMap, drawn as a colored rectangle with a shadow border,
 * and mirrors or rotates that block in place. Each tile spans 48 pixels, so the grid size is
 * recovered from RectSize rather than stored separately. Every transform first reads the whole
 * grid into an array, then writes the transformed tiles back, swapping directional tiles and
 * remapping wall-connection tiles through Entity helpers. SetSize needs the shadow rect that
 * _Ready looks up, so it only works after _Ready has run.
 */
using Godot;
using static Godot.GD;

public class FloatingSelection : ColorRect
{
  /// <summary>
  /// Pixels the shadow extends past each edge of the selection.
  /// </summary>
  public const int SHADOW_SIZE = 16;

  public TileMap TileMap;
  public ColorRect ShadowColorRect;

  public Vector2 OriginTile;

  public override void _Ready()
  {
    TileMap = FindNode("TileMap", true, true) as TileMap;
    ShadowColorRect = FindNode("ShadowColorRect", true, true) as ColorRect;
  }

  public void SetSize(int Width, int Height)
  {
    // Sizes are given in tiles. The rect is 48 pixels per tile, and the shadow is shifted up and
    // left by SHADOW_SIZE and grows by twice that. For example, a 2 by 3 selection is 96 by 144
    // pixels, with a shadow of 128 by 176 at (-16, -16).
    RectSize = new Vector2(Width, Height) * new Vector2(48, 48);
    ShadowColorRect.RectPosition = new Vector2(-SHADOW_SIZE, -SHADOW_SIZE);
    ShadowColorRect.RectSize = RectSize + 2 * new Vector2(SHADOW_SIZE, SHADOW_SIZE);
  }

  public void FlipHorizontal()
  {
    // A hidden selection holds no block to transform, so the call does nothing.
    if (!Visible) { return; }

    // Tile counts are derived from the pixel size; the float is truncated before the division by
    // 48.
    int Width = (int)RectSize.x / 48;
    int Height = (int)RectSize.y / 48;

    // The grid is copied first because writing mirrored cells in place would overwrite cells that
    // have not been read yet. The TileMap is read starting from cell (0,0).
    int[,] Tiles = new int[Width, Height];
    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++) { Tiles[x, y] = TileMap.GetCell(x, y); }
    }

    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++)
      {
        // Cell x takes its tile from the mirrored column, so with Width 4 column 0 takes column 3.
        // Left-facing tiles become right-facing and the other way round.
        int TileIndex = Tiles[Width - 1 - x, y];
        switch (TileIndex)
        {
          case Entity.FIREFLY_LEFT: TileIndex = Entity.FIREFLY_RIGHT; break;
          case Entity.FIREFLY_RIGHT: TileIndex = Entity.FIREFLY_LEFT; break;

          case Entity.BUTTERFLY_LEFT: TileIndex = Entity.BUTTERFLY_RIGHT; break;
          case Entity.BUTTERFLY_RIGHT: TileIndex = Entity.BUTTERFLY_LEFT; break;

          case Entity.ACID_LEFT: TileIndex = Entity.ACID_RIGHT; break;
          case Entity.ACID_RIGHT: TileIndex = Entity.ACID_LEFT; break;

          case Entity.CHAR_ARROW_LEFT: TileIndex = Entity.CHAR_ARROW_RIGHT; break;
          case Entity.CHAR_ARROW_RIGHT: TileIndex = Entity.CHAR_ARROW_LEFT; break;

          default:
            // Each 16-tile wall block is flipped relative to its own base, so the
            // result stays inside the block.
            if (TileIndex >= Entity.WALL_0000 && TileIndex <= Entity.WALL_1111) { TileIndex = Entity.FlipHorizontal(TileIndex, Entity.WALL_0000); }
            else if (TileIndex >= Entity.WALL_ACID_0000 && TileIndex <= Entity.WALL_ACID_1111) { TileIndex = Entity.FlipHorizontal(TileIndex, Entity.WALL_ACID_0000); }
            else if (TileIndex >= Entity.WALL_TITANIUM_0000 && TileIndex <= Entity.WALL_TITANIUM_1111) { TileIndex = Entity.FlipHorizontal(TileIndex, Entity.WALL_TITANIUM_0000); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }

  public void FlipVertical()
  {
    if (!Visible) { return; }

    int Width = (int)RectSize.x / 48;
    int Height = (int)RectSize.y / 48;

    int[,] Tiles = new int[Width, Height];
    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++) { Tiles[x, y] = TileMap.GetCell(x, y); }
    }

    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++)
      {
        // Row y takes its tile from row Height-1-y, and only the up and down variants are swapped.
        // Wall blocks are remapped by Entity.FlipVertical relative to their block base.
        int TileIndex = Tiles[x, Height - 1 - y];
        switch (TileIndex)
        {
          case Entity.FIREFLY_UP: TileIndex = Entity.FIREFLY_DOWN; break;
          case Entity.FIREFLY_DOWN: TileIndex = Entity.FIREFLY_UP; break;

          case Entity.BUTTERFLY_UP: TileIndex = Entity.BUTTERFLY_DOWN; break;
          case Entity.BUTTERFLY_DOWN: TileIndex = Entity.BUTTERFLY_UP; break;

          case Entity.ACID_UP: TileIndex = Entity.ACID_DOWN; break;
          case Entity.ACID_DOWN: TileIndex = Entity.ACID_UP; break;

          case Entity.CHAR_ARROW_UP: TileIndex = Entity.CHAR_ARROW_DOWN; break;
          case Entity.CHAR_ARROW_DOWN: TileIndex = Entity.CHAR_ARROW_UP; break;

          default:
            if (TileIndex >= Entity.WALL_0000 && TileIndex <= Entity.WALL_1111) { TileIndex = Entity.FlipVertical(TileIndex, Entity.WALL_0000); }
            else if (TileIndex >= Entity.WALL_ACID_0000 && TileIndex <= Entity.WALL_ACID_1111) { TileIndex = Entity.FlipVertical(TileIndex, Entity.WALL_ACID_0000); }
            else if (TileIndex >= Entity.WALL_TITANIUM_0000 && TileIndex <= Entity.WALL_TITANIUM_1111) { TileIndex = Entity.FlipVertical(TileIndex, Entity.WALL_TITANIUM_0000); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }

  public void RotateClockwise()
  {
    if (!Visible) { return; }

    int Width = (int)RectSize.x / 48;
    int Height = (int)RectSize.y / 48;

    int[,] Tiles = new int[Width, Height];
    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++) { Tiles[x, y] = TileMap.GetCell(x, y); }
    }

    // Rotating swaps the dimensions, so a block 3 wide and 2 high becomes 2 wide and 3 high.
    int NewWidth = Height;
    int NewHeight = Width;

    // The selection is resized to the new shape and the TileMap is emptied. Without this, cells
    // outside the new shape, such as old column 2 in that example, would remain.
    SetSize(NewWidth, NewHeight);
    TileMap.Clear();

    for (int y = 0; y < NewHeight; y++)
    {
      for (int x = 0; x < NewWidth; x++)
      {
        // New cell (x, y) takes old column y, row Height-1-x. With old Height 2, new (0,0) takes
        // old (0,1), so the bottom-left tile moves to the top-left, as a clockwise turn requires.
        int TileIndex = Tiles[y, Height - 1 - x];
        switch (TileIndex)
        {
          // Growing walls swap orientation, and each directional entity steps one quarter-turn
          // clockwise: down to left, left to up, up to right, right to down.
          case Entity.WALL_GROWING_HORIZONTAL: TileIndex = Entity.WALL_GROWING_VERTICAL; break;
          case Entity.WALL_GROWING_VERTICAL: TileIndex = Entity.WALL_GROWING_HORIZONTAL; break;

          case Entity.FIREFLY_DOWN: TileIndex = Entity.FIREFLY_LEFT; break;
          case Entity.FIREFLY_LEFT: TileIndex = Entity.FIREFLY_UP; break;
          case Entity.FIREFLY_UP: TileIndex = Entity.FIREFLY_RIGHT; break;
          case Entity.FIREFLY_RIGHT: TileIndex = Entity.FIREFLY_DOWN; break;

          case Entity.BUTTERFLY_DOWN: TileIndex = Entity.BUTTERFLY_LEFT; break;
          case Entity.BUTTERFLY_LEFT: TileIndex = Entity.BUTTERFLY_UP; break;
          case Entity.BUTTERFLY_UP: TileIndex = Entity.BUTTERFLY_RIGHT; break;
          case Entity.BUTTERFLY_RIGHT: TileIndex = Entity.BUTTERFLY_DOWN; break;

          case Entity.ACID_DOWN: TileIndex = Entity.ACID_LEFT; break;
          case Entity.ACID_LEFT: TileIndex = Entity.ACID_UP; break;
          case Entity.ACID_UP: TileIndex = Entity.ACID_RIGHT; break;
          case Entity.ACID_RIGHT: TileIndex = Entity.ACID_DOWN; break;

          case Entity.CHAR_ARROW_DOWN: TileIndex = Entity.CHAR_ARROW_LEFT; break;
          case Entity.CHAR_ARROW_LEFT: TileIndex = Entity.CHAR_ARROW_UP; break;
          case Entity.CHAR_ARROW_UP: TileIndex = Entity.CHAR_ARROW_RIGHT; break;
          case Entity.CHAR_ARROW_RIGHT: TileIndex = Entity.CHAR_ARROW_DOWN; break;

          default:
            if (TileIndex >= Entity.WALL_0000 && TileIndex <= Entity.WALL_1111) { TileIndex = Entity.RotateClockwise(TileIndex, Entity.WALL_0000); }
            else if (TileIndex >= Entity.WALL_ACID_0000 && TileIndex <= Entity.WALL_ACID_1111) { TileIndex = Entity.RotateClockwise(TileIndex, Entity.WALL_ACID_0000); }
            else if (TileIndex >= Entity.WALL_TITANIUM_0000 && TileIndex <= Entity.WALL_TITANIUM_1111) { TileIndex = Entity.RotateClockwise(TileIndex, Entity.WALL_TITANIUM_0000); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }
}
