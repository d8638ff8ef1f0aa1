using Godot;
using static Godot.GD;

/// <summary>
/// A resizable overlay holding a copied block of tiles in its own TileMap, with cells addressed
/// from (0,0) and each tile 48 pixels square.
/// </summary>
public class FloatingSelection : ColorRect
{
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
    // Size is in pixels: a 3x2 selection becomes 144x96.
    RectSize = new Vector2(Width, Height) * new Vector2(48, 48);
    // The shadow starts SHADOW_SIZE pixels above and left of the selection and is 32 pixels wider
    // and taller, so it shows a 16-pixel border on every side.
    ShadowColorRect.RectPosition = new Vector2(-(SHADOW_SIZE), -(SHADOW_SIZE));
    ShadowColorRect.RectSize = RectSize + 2 * new Vector2(16, 16);
  }

  /// <summary>
  /// Mirrors the selection left to right, swapping paired tiles that face left or right so they
  /// keep pointing the mirrored way.
  /// </summary>
  public void FlipHorizontal()
  {
    // A hidden selection holds nothing to transform.
    if (!Visible) { return; }

    // The grid size comes back from the pixel size set by SetSize, so RectSize must always be a
    // multiple of 48.
    int Width = (int)RectSize.x / 48;
    int Height = (int)RectSize.y / 48;

    // Cells are copied out first because the loop below overwrites the same TileMap it reads from.
    int[,] Tiles = new int[Width, Height];
    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++) { Tiles[x, y] = TileMap.GetCell(x, y); }
    }

    for (int y = 0; y < Height; y++)
    {
      for (int x = 0; x < Width; x++)
      {
        // Reads the mirrored source column: with Width 5, x = 0 takes column 4.
        int TileIndex = Tiles[Width - 1 - x, y];
        switch (TileIndex)
        {
          case  99: TileIndex = 100; break;
          case 100: TileIndex =  99; break;

          case 104: TileIndex = 105; break;
          case 105: TileIndex = 104; break;

          case  36: TileIndex =  37; break;
          case  37: TileIndex =  36; break;

          case 166: TileIndex = 167; break;
          case 167: TileIndex = 166; break;

          default:
            // Each 16-tile block from 208 to 255 is flipped relative to its own base, so the
            // result stays inside the block.
            if (TileIndex >= 208 && TileIndex <= 223) { TileIndex = Entity.FlipHorizontal(TileIndex, 208); }
            else if (TileIndex >= 224 && TileIndex <= 239) { TileIndex = Entity.FlipHorizontal(TileIndex, 224); }
            else if (TileIndex >= 240 && TileIndex <= 255) { TileIndex = Entity.FlipHorizontal(TileIndex, 240); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }

  /// <summary>
  /// Mirrors the selection top to bottom, swapping paired tiles that face up or down.
  /// </summary>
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
        // Reads the mirrored source row: with Height 4, y = 0 takes row 3.
        int TileIndex = Tiles[x, Height - 1 - y];
        switch (TileIndex)
        {
          case  97: TileIndex =  98; break;
          case  98: TileIndex =  97; break;

          case 102: TileIndex = 103; break;
          case 103: TileIndex = 102; break;

          case  34: TileIndex =  35; break;
          case  35: TileIndex =  34; break;

          case 164: TileIndex = 165; break;
          case 165: TileIndex = 164; break;

          default:
            if (TileIndex >= 208 && TileIndex <= 223) { TileIndex = Entity.FlipVertical(TileIndex, 208); }
            else if (TileIndex >= 224 && TileIndex <= 239) { TileIndex = Entity.FlipVertical(TileIndex, 224); }
            else if (TileIndex >= 240 && TileIndex <= 255) { TileIndex = Entity.FlipVertical(TileIndex, 240); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }

  /// <summary>
  /// Turns the selection a quarter turn clockwise, swapping width and height and cycling each
  /// four-way tile set one step.
  /// </summary>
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

    // A 3 wide by 2 high selection becomes 2 wide by 3 high.
    int NewWidth = Height;
    int NewHeight = Width;

    SetSize(NewWidth, NewHeight);
    // Cells from the old shape would remain outside the new bounds if the map were not cleared.
    TileMap.Clear();

    for (int y = 0; y < NewHeight; y++)
    {
      for (int x = 0; x < NewWidth; x++)
      {
        // New cell (x, y) takes old cell (y, Height - 1 - x); with old Height 2, new (0,0) takes
        // old (0,1), the bottom-left corner.
        int TileIndex = Tiles[y, Height - 1 - x];
        switch (TileIndex)
        {
          // This pair has two orientations, so a quarter turn just swaps them.
          case 199: TileIndex = 202; break;
          case 202: TileIndex = 199; break;

          // Each group of four cycles one step per rotation, so four rotations return the original
          // tile.
          case  98: TileIndex =  99; break;
          case  99: TileIndex =  97; break;
          case  97: TileIndex = 100; break;
          case 100: TileIndex =  98; break;

          case 103: TileIndex = 104; break;
          case 104: TileIndex = 102; break;
          case 102: TileIndex = 105; break;
          case 105: TileIndex = 103; break;

          case  35: TileIndex =  36; break;
          case  36: TileIndex =  34; break;
          case  34: TileIndex =  37; break;
          case  37: TileIndex =  35; break;

          case 165: TileIndex = 166; break;
          case 166: TileIndex = 164; break;
          case 164: TileIndex = 167; break;
          case 167: TileIndex = 165; break;

          default:
            if (TileIndex >= 208 && TileIndex <= 223) { TileIndex = Entity.RotateClockwise(TileIndex, 208); }
            else if (TileIndex >= 224 && TileIndex <= 239) { TileIndex = Entity.RotateClockwise(TileIndex, 224); }
            else if (TileIndex >= 240 && TileIndex <= 255) { TileIndex = Entity.RotateClockwise(TileIndex, 240); }
            break;
        }
        TileMap.SetCell(x, y, TileIndex);
      }
    }
  }
}
