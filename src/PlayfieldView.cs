/*
 * Draws the visible part of a tile playfield as a Godot Control, on a 48-pixel grid that keeps the
 * player centred until the view would run past the field's edge. _Ready looks up three shared
 * nodes under /root/App: the current Playfield, the EntityImage texture store and the Level. _Draw
 * needs all three set before it runs. _Draw works out the camera once and then paints in fixed
 * layers: the Back grid, the Front grid, the player, a second look at both grids for things that
 * must cover the player, and last the acid splashes. The helper methods add dirt and amoeba edge
 * overlays and fill the rounded corners of walls with dirt or acid quarters, each at the cell's
 * screen position passed in by _Draw. Animation comes from the playfield's Frame, CyclesElapsed
 * and Gravity values, which are read afresh on every draw.
 */
using Godot;
using System;

/// <summary>
/// Keeps no drawing state between calls; each draw recomputes the whole layout from the three
/// referenced nodes.
/// </summary>
public class PlayfieldView : Control
{
    /// <summary>
    /// Playfield that every draw reads. _Draw uses it and its Player directly, so it must be
    /// assigned before the first redraw.
    /// </summary>
    public Playfield Current;
    /// <summary>
    /// Texture store. Its arrays are indexed by entity data, Gravity and Frame, so they must be
    /// large enough for every index that _Draw builds.
    /// </summary>
    public EntityImage EntityImage;
    /// <summary>
    /// Read only for GemsNeeded, which decides whether an exit is drawn open or closed.
    /// </summary>
    public Level Level;

    /// <summary>
    /// Resolves the three nodes by absolute path, so the scene must hold them under /root/App with
    /// these names; a node of another type makes the casts throw.
    /// </summary>
    public override void _Ready()
    {
        Current = GetNode<Playfield>("/root/App/Current");
        EntityImage = (EntityImage)GetNode("/root/App/EntityImage");
        Level = (Level)GetNode("/root/App/Level");
    }

    /// <summary>
    /// Paints one frame in whole pixels: tiles are 48 wide, half a tile is 24, and movement is
    /// shown as 4 pixels per Frame step. Frame is read as a step through a 12-step move. The
    /// 12-image strips indexed by data * 12 + Frame, the fades at Frame / 12 and the closing doors
    /// at 11 - Frame all stay inside their ranges only for Frame 0 to 11.
    /// </summary>
    public override void _Draw()
    {
        Playfield Playfield = Current;

        // The viewport size is cut to whole pixels, so all later screen arithmetic is integer.
        int ScreenWidth = (int)GetViewportRect().Size.x;
        int ScreenHeight = (int)GetViewportRect().Size.y;

        // Tiles needed to cover the screen, rounded up to count a partly shown last tile. A
        // 1000-pixel-wide viewport gives ceil(20.83) = 21.
        int TilesX = (int)Math.Ceiling(ScreenWidth / 48.0f);
        int TilesY = (int)Math.Ceiling(ScreenHeight / 48.0f);

        // Top-left pixel that centres one tile on the screen, for example 1000 / 2 - 24 = 476. The
        // camera clamping below may move it.
        int PlayerScreenX = ScreenWidth / 2 - 48 / 2;
        int PlayerScreenY = ScreenHeight / 2 - 48 / 2;

        // OffsetX/OffsetY is how far the player has travelled toward its next cell: the move
        // direction (-1, 0 or 1) times Frame times 4 pixels. Moving right at Frame 6 gives 24,
        // half a tile. Every cell position below subtracts this offset, so a centred player stays
        // still while the field slides past.
        int OffsetX = 0;
        int OffsetY = 0;
        // A dead player leaves both offsets at zero, so the field is drawn at rest.
        if (Playfield.Player.Alive)
        {
            OffsetX = Playfield.Player.MoveX * Playfield.Frame * 4;
            OffsetY = Playfield.Player.MoveY * Playfield.Frame * 4;
        }

        // Horizontal camera. If the field minus one outer column on each side is wider than the
        // screen, the view scrolls but is held so that column 0 and column Width-1 stay off
        // screen. Otherwise the whole field is centred.
        if ((Playfield.Width - 2) * 48 > ScreenWidth)
        {
            // Column 0's left edge would sit at PlayerScreenX - OffsetX - Player.X * 48. Above
            // -48, part of it would show, so PlayerScreenX moves until column 1 starts at pixel 0.
            // Example: on a 1000-pixel screen with Player.X 3 and no offset, column 0 would be at
            // 332. PlayerScreenX drops by 380 to 96, and column 1 lands at 0. The else branch
            // likewise makes column Width-2 start at ScreenWidth - 48 whenever column Width-1
            // would show.
            if (PlayerScreenX - OffsetX + (0 - Playfield.Player.X) * 48 > -48)
                PlayerScreenX -= PlayerScreenX - OffsetX + (1 - Playfield.Player.X) * 48;
            else if (PlayerScreenX - OffsetX + (Playfield.Width - 1 - Playfield.Player.X) * 48 < ScreenWidth)
                PlayerScreenX += ScreenWidth - 48 - (PlayerScreenX - OffsetX + (Playfield.Width - 2 - Playfield.Player.X) * 48);
        }
        else
        {
            // Centring gives PlayerScreenX = ScreenWidth / 2 - Width * 24 + Player.X * 48 +
            // OffsetX. Column 0 then sits at ScreenWidth / 2 - Width * 24 whatever the player
            // does, and only the player sprite moves. Example: Width 20 on 1000 pixels puts column
            // 0 at 20, and Player.X 5 moving right at Frame 6 gives PlayerScreenX 284.
            PlayerScreenX -= Playfield.Width * 48 / 2 - Playfield.Player.X * 48 - 48 / 2 - OffsetX;
        }

        // Vertical camera, following the same rules as the horizontal one but with rows, Height
        // and ScreenHeight.
        if ((Playfield.Height - 2) * 48 > ScreenHeight)
        {
            // Keeps row 0 above the top edge by making row 1 start at pixel 0. Otherwise it keeps
            // row Height-1 below the bottom edge by making row Height-2 start at ScreenHeight -
            // 48, using the same arithmetic as the column case.
            if (PlayerScreenY - OffsetY + (0 - Playfield.Player.Y) * 48 > -48)
                PlayerScreenY -= PlayerScreenY - OffsetY + (1 - Playfield.Player.Y) * 48;
            else if (PlayerScreenY - OffsetY + (Playfield.Height - 1 - Playfield.Player.Y) * 48 < ScreenHeight)
                PlayerScreenY += ScreenHeight - 48 - (PlayerScreenY - OffsetY + (Playfield.Height - 2 - Playfield.Player.Y) * 48);
        }
        else
        {
            // Centres the field vertically, so row 0 lands at ScreenHeight / 2 - Height * 24 and
            // the player sprite carries OffsetY.
            PlayerScreenY -= Playfield.Height * 48 / 2 - Playfield.Player.Y * 48 - 48 / 2 - OffsetY;
        }

        // Field column and row at the screen's top-left, using integer division. PlayerScreenX 476
        // with Player.X 10 gives 10 - 476 / 48 = 10 - 9 = 1. The loops below scan from a few cells
        // before this to one past the last visible cell, which takes in tiles cut by the screen
        // edges.
        int FirstTileX = Playfield.Player.X - PlayerScreenX / 48;
        int FirstTileY = Playfield.Player.Y - PlayerScreenY / 48;

        // Alphas for the morph cross-fades. At Frame 0 only the old image shows, at Frame 6 both
        // are at 0.5, and the new image gains 1/12 of opacity per step.
        Color NewImageFade = new Color(1.0f, 1.0f, 1.0f, Playfield.Frame / 12.0f);
        Color OldImageFade = new Color(1.0f, 1.0f, 1.0f, 1.0f - Playfield.Frame / 12.0f);

        // First pass paints the Back layer before anything else, so Front objects and the player
        // cover it.
        for (int Y = FirstTileY - 2; Y <= FirstTileY + TilesY + 1; ++Y)
        {
            // Columns start three before FirstTileX and rows two before FirstTileY. The range
            // check below drops cells outside the field, so the margins do no harm at the edges.
            for (int X = FirstTileX - 3; X <= FirstTileX + TilesX + 1; ++X)
            {
                // Skips cells outside 0..Width-1 and 0..Height-1, which the loop margins and the
                // camera clamping can produce.
                if (X >= 0 && X <= Playfield.Width - 1 && Y >= 0 && Y <= Playfield.Height - 1)
                {
                    // A cell's position counts from the player's cell in steps of 48 pixels, minus
                    // the movement offset. The later passes and the splash code repeat this
                    // formula, and all copies must stay identical for the layers to line up.
                    int ScreenX = PlayerScreenX - OffsetX + (X - Playfield.Player.X) * 48;
                    int ScreenY = PlayerScreenY - OffsetY + (Y - Playfield.Player.Y) * 48;

                    // For the kinds that have several images, BackData picks the variant.
                    switch (Playfield.Back[X, Y])
                    {
                        case Entity.DIRT:
                            // Dirt is drawn before its edge overlays, so the edges lie on top of
                            // the dirt texture.
                            DrawTexture(EntityImage.Dirt[Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY));
                            ApplyDirtEdge(Playfield, X, Y, ScreenX, ScreenY);
                            break;
                        case Entity.MUD:
                            // Mud is drawn opaque here and again at partial alpha in the overlay
                            // pass above the player.
                            DrawTexture(EntityImage.Mud[Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.EMERALD_IN_WALL:
                            DrawTexture(EntityImage.EmeraldInWall[Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.SAPPHIRE_IN_WALL:
                            // Sapphire images come in one set per gravity direction. Gravity
                            // selects the set and BackData the image within it.
                            DrawTexture(EntityImage.SapphireInWall[Playfield.Gravity][Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_MAGIC:
                            DrawTexture(EntityImage.WallMagic, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_MAGIC_ACTIVE:
                            // Active and fading magic walls animate on Frame alone, so their
                            // animation restarts with every cycle.
                            DrawTexture(EntityImage.WallMagicActive[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_MAGIC_FADING:
                            DrawTexture(EntityImage.WallMagicFading[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_MAGIC:
                            DrawTexture(EntityImage.WallTitaniumMagic, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_MAGIC_ACTIVE:
                            DrawTexture(EntityImage.WallTitaniumMagicActive[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_MAGIC_FADING:
                            DrawTexture(EntityImage.WallTitaniumMagicFading[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.EXIT:
                            // An exit shows as open once the player's Gems reach GemsNeeded. The
                            // open image switches every two cycles: CyclesElapsed 0 and 1 give
                            // image 0, and 2 and 3 give image 1.
                            if (Playfield.Player.Gems >= Level.GemsNeeded)
                                DrawTexture(EntityImage.ExitOpen[Playfield.CyclesElapsed / 2 % 2], new Vector2(ScreenX, ScreenY));
                            else
                                DrawTexture(EntityImage.ExitClosed, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.BEACON:
                            // Only the cell at BeaconX/BeaconY can show as active, and only if
                            // IsBeaconActive agrees. The active animation spans two cycles: odd
                            // cycles add 12 and the halving shows each image for two frames, so an
                            // odd cycle at Frame 7 picks (12 + 7) / 2 = 9.
                            if (X == Playfield.BeaconX && Y == Playfield.BeaconY && Playfield.IsBeaconActive(X, Y))
                                DrawTexture(EntityImage.BeaconActive[(Playfield.CyclesElapsed % 2 * 12 + Playfield.Frame) / 2], new Vector2(ScreenX, ScreenY));
                            else
                                DrawTexture(EntityImage.BeaconInactive, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_FLIP:
                            // The gravity tiles have one fixed image each, whatever the current
                            // gravity.
                            DrawTexture(EntityImage.GravityFlip, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_TURN_CW:
                            DrawTexture(EntityImage.GravityTurnCW, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_TURN_CCW:
                            DrawTexture(EntityImage.GravityTurnCCW, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_UP:
                            DrawTexture(EntityImage.GravityUp, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_DOWN:
                            DrawTexture(EntityImage.GravityDown, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_LEFT:
                            DrawTexture(EntityImage.GravityLeft, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.GRAVITY_RIGHT:
                            DrawTexture(EntityImage.GravityRight, new Vector2(ScreenX, ScreenY));
                            break;
                        // A Back value that matches no case and none of the ranges below draws
                        // nothing on this layer.
                        default:
                            // Wall kinds are ranges of 16 consecutive values, and the offset from
                            // the base value picks the variant image. A value of Entity.WALL_0000 + 5,
                            // for example, draws Wall[5].
                            if (Playfield.Back[X, Y] >= Entity.WALL_TITANIUM_0000 && Playfield.Back[X, Y] <= Entity.WALL_TITANIUM_1111)
                            {
                                // Titanium and plain walls first fill their rounded corners with
                                // dirt quarters where dirt lies next to them, so the wall image
                                // drawn next shows against that dirt.
                                DrawDirtBackground(Playfield, X, Y, ScreenX, ScreenY);
                                DrawTexture(EntityImage.WallTitanium[Playfield.Back[X, Y] - Entity.WALL_TITANIUM_0000], new Vector2(ScreenX, ScreenY));
                            }
                            else if (Playfield.Back[X, Y] >= Entity.WALL_0000 && Playfield.Back[X, Y] <= Entity.WALL_1111)
                            {
                                DrawDirtBackground(Playfield, X, Y, ScreenX, ScreenY);
                                DrawTexture(EntityImage.Wall[Playfield.Back[X, Y] - Entity.WALL_0000], new Vector2(ScreenX, ScreenY));
                            }
                            else if (Playfield.Back[X, Y] >= Entity.WALL_ACID_0000 && Playfield.Back[X, Y] <= Entity.WALL_ACID_1111)
                            {
                                // Acid walls use an acid quarter in a rounded corner when acid is
                                // next to it, and otherwise fall back to the dirt rule.
                                DrawDirtOrAcidBackground(Playfield, X, Y, ScreenX, ScreenY);
                                DrawTexture(EntityImage.WallAcid[Playfield.Back[X, Y] - Entity.WALL_ACID_0000], new Vector2(ScreenX, ScreenY));
                            }
                            else if (Playfield.Back[X, Y] >= Entity.FIRST_CHAR && Playfield.Back[X, Y] <= Entity.LAST_CHAR)
                            {
                                // Character tiles index Char by their offset from FIRST_CHAR.
                                DrawTexture(EntityImage.Char[Playfield.Back[X, Y] - Entity.FIRST_CHAR], new Vector2(ScreenX, ScreenY));
                            }
                            break;
                    }
                }
            }
        }

        // Second pass paints the Front layer of objects and creatures over the Back layer and
        // under the player.
        for (int Y = FirstTileY - 2; Y <= FirstTileY + TilesY + 1; ++Y)
        {
            for (int X = FirstTileX - 3; X <= FirstTileX + TilesX + 1; ++X)
            {
                if (X >= 0 && X <= Playfield.Width - 1 && Y >= 0 && Y <= Playfield.Height - 1)
                {
                    int ScreenX = PlayerScreenX - OffsetX + (X - Playfield.Player.X) * 48;
                    int ScreenY = PlayerScreenY - OffsetY + (Y - Playfield.Player.Y) * 48;

                    int AdjustedScreenX = ScreenX;
                    int AdjustedScreenY = ScreenY;
                    // Non-rotating objects are drawn moved by FrontTDX/FrontTDY whole tiles plus
                    // FrontDX/FrontDY times Frame times 4 pixels. With FrontTDX -1, FrontDX 1 and
                    // Frame 6, the object is drawn -48 + 24 = 24 pixels left of its cell. Objects
                    // with FrontRotation -1 or 1 stay on their cell while turning.
                    if (Playfield.FrontRotation[X, Y] == 0)
                    {
                        AdjustedScreenX += Playfield.FrontTDX[X, Y] * 48 + Playfield.FrontDX[X, Y] * Playfield.Frame * 4;
                        AdjustedScreenY += Playfield.FrontTDY[X, Y] * 48 + Playfield.FrontDY[X, Y] * Playfield.Frame * 4;
                    }

                    // The cases that pass ScreenX/ScreenY (dirt, growing walls, resting keys,
                    // amoeba) ignore the motion offsets; the others use the adjusted position.
                    switch (Playfield.Front[X, Y])
                    {
                        case Entity.DIRT:
                            // Dirt on the Front layer also gets ApplyAdjacentDirtEdge, which adds
                            // partial edges while the player digs through a cell next to it.
                            DrawTexture(EntityImage.Dirt[Playfield.FrontData[X, Y]], new Vector2(ScreenX, ScreenY));
                            ApplyDirtEdge(Playfield, X, Y, ScreenX, ScreenY);
                            ApplyAdjacentDirtEdge(Playfield, X, Y, ScreenX, ScreenY);
                            break;
                        // DIRT_TAKEN still draws as dirt with its edges. A dig animation is added
                        // when the player's move or nudge targets this cell. The checks run up,
                        // down, left, right, and only the first match draws.
                        case Entity.DIRT_TAKEN:
                            DrawTexture(EntityImage.Dirt[Playfield.FrontData[X, Y]], new Vector2(ScreenX, ScreenY));
                            ApplyDirtEdge(Playfield, X, Y, ScreenX, ScreenY);
                            if ((Playfield.Player.MoveY == -1 && Playfield.Player.X == X && Playfield.Player.Y + Playfield.Player.MoveY == Y) || (Playfield.Player.NudgeY == -1 && Playfield.Player.X == X && Playfield.Player.Y + Playfield.Player.NudgeY == Y))
                            {
                                DrawTexture(EntityImage.DigUp[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            }
                            else if ((Playfield.Player.MoveY == 1 && Playfield.Player.X == X && Playfield.Player.Y + Playfield.Player.MoveY == Y) || (Playfield.Player.NudgeY == 1 && Playfield.Player.X == X && Playfield.Player.Y + Playfield.Player.NudgeY == Y))
                            {
                                DrawTexture(EntityImage.DigDown[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            }
                            else if ((Playfield.Player.MoveX == -1 && Playfield.Player.X + Playfield.Player.MoveX == X && Playfield.Player.Y == Y) || (Playfield.Player.NudgeX == -1 && Playfield.Player.X + Playfield.Player.NudgeX == X && Playfield.Player.Y == Y))
                            {
                                DrawTexture(EntityImage.DigLeft[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            }
                            else if ((Playfield.Player.MoveX == 1 && Playfield.Player.X + Playfield.Player.MoveX == X && Playfield.Player.Y == Y) || (Playfield.Player.NudgeX == 1 && Playfield.Player.X + Playfield.Player.NudgeX == X && Playfield.Player.Y == Y))
                            {
                                DrawTexture(EntityImage.DigRight[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            }
                            break;
                        case Entity.BOULDER:
                            // Boulders, emeralds, sapphires, bombs and nuts pass the cell to their
                            // own GetImage to pick the image, then draw it at the adjusted
                            // position.
                            DrawTexture(Boulder.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EMERALD:
                            DrawTexture(Emerald.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EMERALD_TAKEN:
                            // Emerald pickup animates on Frame alone; the sapphire, key and
                            // dynamite pickup animations below also depend on Gravity.
                            DrawTexture(EntityImage.EmeraldTaken[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.SAPPHIRE:
                            DrawTexture(Sapphire.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.SAPPHIRE_TAKEN:
                            // The taken, crushing and cracking animations are indexed by Gravity
                            // first and then by Frame.
                            DrawTexture(EntityImage.SapphireTaken[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.SAPPHIRE_CRUSHING:
                            DrawTexture(EntityImage.SapphireCrushing[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.BOMB:
                            DrawTexture(Bomb.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.NUT:
                            DrawTexture(Nut.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.NUT_CRACKING:
                            DrawTexture(EntityImage.NutCracking[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EXPLODE_TO_SPACE:
                            // Explosions play in stages of 12 images, with FrontData as the stage:
                            // stage 1 at Frame 4 draws image 16. Explosions that leave a gem use
                            // the same layout.
                            DrawTexture(EntityImage.Explosion[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EXPLODE_TO_EMERALD:
                            DrawTexture(EntityImage.ExplodeToEmerald[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EXPLODE_TO_SAPPHIRE:
                            DrawTexture(EntityImage.ExplodeToSapphire[Playfield.Gravity][Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.WALL_GROWING_HORIZONTAL:
                            // Growing walls stay on their cell. The directional kinds use the same
                            // stage * 12 + Frame indexing as explosions, while the plain
                            // horizontal and vertical kinds have one image each.
                            DrawTexture(EntityImage.WallGrowingHorizontal, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_GROWING_HORIZONTAL_LEFT:
                            DrawTexture(EntityImage.WallGrowingHorizontalLeft[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_GROWING_HORIZONTAL_RIGHT:
                            DrawTexture(EntityImage.WallGrowingHorizontalRight[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_GROWING_VERTICAL:
                            DrawTexture(EntityImage.WallGrowingVertical, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_GROWING_VERTICAL_UP:
                            DrawTexture(EntityImage.WallGrowingVerticalUp[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_GROWING_VERTICAL_DOWN:
                            DrawTexture(EntityImage.WallGrowingVerticalDown[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_HORIZONTAL:
                            // The titanium growing walls mirror the plain ones, with their own
                            // images.
                            DrawTexture(EntityImage.WallTitaniumGrowingHorizontal, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_HORIZONTAL_LEFT:
                            DrawTexture(EntityImage.WallTitaniumGrowingHorizontalLeft[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_HORIZONTAL_RIGHT:
                            DrawTexture(EntityImage.WallTitaniumGrowingHorizontalRight[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_VERTICAL:
                            DrawTexture(EntityImage.WallTitaniumGrowingVertical, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_VERTICAL_UP:
                            DrawTexture(EntityImage.WallTitaniumGrowingVerticalUp[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.WALL_TITANIUM_GROWING_VERTICAL_DOWN:
                            DrawTexture(EntityImage.WallTitaniumGrowingVerticalDown[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.FIREFLY:
                            // A rotating creature uses one strip of turning images. Rotation 1
                            // counts up from a start index set by its facing (up 1, right 13, down
                            // 25, left 37). Rotation -1 counts down (up 47, down 23, left 35,
                            // right 11). Facing right at Frame 5 draws image 18 with rotation 1
                            // and image 6 with rotation -1. A direction pair that is not one of
                            // the four unit steps draws nothing.
                            if (Playfield.FrontRotation[X, Y] == -1)
                            {
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.FireflyRotating[47 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.FireflyRotating[23 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyRotating[35 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyRotating[11 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            else if (Playfield.FrontRotation[X, Y] == 1)
                            {
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.FireflyRotating[1 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.FireflyRotating[25 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyRotating[37 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyRotating[13 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            else
                            {
                                // A creature that is not rotating uses one strip per facing,
                                // indexed by Frame.
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.FireflyUp[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.FireflyDown[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyLeft[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.FireflyRight[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            break;
                        case Entity.BUTTERFLY:
                            // Butterflies use the same rotation indexing as fireflies, with their
                            // own strips.
                            if (Playfield.FrontRotation[X, Y] == -1)
                            {
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.ButterflyRotating[47 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.ButterflyRotating[23 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyRotating[35 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyRotating[11 - Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            else if (Playfield.FrontRotation[X, Y] == 1)
                            {
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.ButterflyRotating[1 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.ButterflyRotating[25 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyRotating[37 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyRotating[13 + Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            else
                            {
                                if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == -1)
                                    DrawTexture(EntityImage.ButterflyUp[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 0 && Playfield.FrontDY[X, Y] == 1)
                                    DrawTexture(EntityImage.ButterflyDown[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == -1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyLeft[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                                else if (Playfield.FrontDX[X, Y] == 1 && Playfield.FrontDY[X, Y] == 0)
                                    DrawTexture(EntityImage.ButterflyRight[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            }
                            break;
                        case Entity.KEY:
                            // A resting key ignores motion offsets. Gravity picks the image set
                            // and FrontData the key within it. The taken animation adds Frame as a
                            // second index and follows the adjusted position.
                            DrawTexture(EntityImage.Key[Playfield.Gravity][Playfield.FrontData[X, Y]], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.KEY_TAKEN:
                            DrawTexture(EntityImage.KeyTaken[Playfield.Gravity][Playfield.FrontData[X, Y], Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.AMOEBA:
                            // Amoeba cycles through 64 images, one step every 6 frames of total
                            // time (CyclesElapsed * 12 + Frame), and FrontData shifts each cell's
                            // phase. Example: cycle 10, Frame 3, FrontData 5 gives 123 / 6 + 5 =
                            // 25. Its edges are drawn right after it.
                            DrawTexture(EntityImage.Amoeba[(((Playfield.CyclesElapsed * 12 + Playfield.Frame) / 6) + Playfield.FrontData[X, Y]) % 64], new Vector2(ScreenX, ScreenY));
                            ApplyAmoebaEdge(Playfield, X, Y, ScreenX, ScreenY);
                            break;
                        case Entity.AMOEBA_GROWING_UP:
                            // Growing amoeba uses FrontData as a 12-image stage, as the explosions
                            // do, and stays on its cell.
                            DrawTexture(EntityImage.AmoebaGrowingUp[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.AMOEBA_GROWING_DOWN:
                            DrawTexture(EntityImage.AmoebaGrowingDown[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.AMOEBA_GROWING_LEFT:
                            DrawTexture(EntityImage.AmoebaGrowingLeft[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.AMOEBA_GROWING_RIGHT:
                            DrawTexture(EntityImage.AmoebaGrowingRight[Playfield.FrontData[X, Y] * 12 + Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.AMOEBA_MORPHING_TO_BOULDER:
                            // Amoeba turning into a boulder depends on gravity; turning into an
                            // emerald does not.
                            DrawTexture(EntityImage.AmoebaMorphingToBoulder[Playfield.Gravity][Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.AMOEBA_MORPHING_TO_EMERALD:
                            DrawTexture(EntityImage.AmoebaMorphingToEmerald[Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.BOULDER_MORPHING_TO_EMERALD:
                            // Morphs cross-fade: the old object's first image for the current
                            // gravity is drawn with OldImageFade, then the new object's over it
                            // with NewImageFade. A Gravity value outside the four constants draws
                            // nothing.
                            switch (Playfield.Gravity)
                            {
                                case Playfield.GRAVITY_UP:
                                    DrawTexture(Boulder.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Emerald.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_DOWN:
                                    DrawTexture(Boulder.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Emerald.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_LEFT:
                                    DrawTexture(Boulder.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Emerald.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_RIGHT:
                                    DrawTexture(Boulder.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Emerald.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                            }
                            break;
                        case Entity.EMERALD_MORPHING_TO_SAPPHIRE:
                            // The same cross-fade, from emerald to sapphire.
                            switch (Playfield.Gravity)
                            {
                                case Playfield.GRAVITY_UP:
                                    DrawTexture(Emerald.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Sapphire.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_DOWN:
                                    DrawTexture(Emerald.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Sapphire.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_LEFT:
                                    DrawTexture(Emerald.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Sapphire.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_RIGHT:
                                    DrawTexture(Emerald.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Sapphire.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                            }
                            break;
                        case Entity.SAPPHIRE_MORPHING_TO_BOULDER:
                            // The same cross-fade, from sapphire to boulder.
                            switch (Playfield.Gravity)
                            {
                                case Playfield.GRAVITY_UP:
                                    DrawTexture(Sapphire.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Boulder.UpFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_DOWN:
                                    DrawTexture(Sapphire.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Boulder.DownFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_LEFT:
                                    DrawTexture(Sapphire.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Boulder.LeftFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                                case Playfield.GRAVITY_RIGHT:
                                    DrawTexture(Sapphire.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), OldImageFade);
                                    DrawTexture(Boulder.RightFrames[0][0], new Vector2(AdjustedScreenX, AdjustedScreenY), NewImageFade);
                                    break;
                            }
                            break;
                        case Entity.BOULDER_DISSOLVING:
                            // Dissolving boulders and sapphires have one sequence per gravity
                            // direction; dissolving emeralds have a single sequence.
                            DrawTexture(EntityImage.BoulderDissolving[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.EMERALD_DISSOLVING:
                            DrawTexture(EntityImage.EmeraldDissolving[Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.SAPPHIRE_DISSOLVING:
                            DrawTexture(EntityImage.SapphireDissolving[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.DYNAMITE:
                            // Resting dynamite has one image per gravity direction and no
                            // animation.
                            DrawTexture(EntityImage.Dynamite[Playfield.Gravity], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.DYNAMITE_TAKEN:
                            DrawTexture(EntityImage.DynamiteTaken[Playfield.Gravity][Playfield.Frame], new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.MONKEY:
                        // Active and inactive monkeys share one lookup, with both passing the cell
                        // to Monkey.GetImage.
                        case Entity.MONKEY_INACTIVE:
                            DrawTexture(Monkey.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                        case Entity.GHOST:
                            DrawTexture(Ghost.GetImage(X, Y), new Vector2(AdjustedScreenX, AdjustedScreenY));
                            break;
                    }
                }
            }
        }

        // PlayerScreenX/Y already holds the camera result: it stays centred while the view
        // scrolls, and carries OffsetX/OffsetY when the field is held at an edge or centred.
        if (Playfield.Player.Alive)
            DrawTexture(Playfield.Player.GetImage(), new Vector2(PlayerScreenX, PlayerScreenY));

        // Third pass draws what must appear over the player: dynamite being placed or lit from the
        // Front layer, and doors, acid and mud from the Back layer. It uses plain cell positions
        // with no motion offset.
        for (int Y = FirstTileY - 2; Y <= FirstTileY + TilesY + 1; ++Y)
        {
            for (int X = FirstTileX - 3; X <= FirstTileX + TilesX + 1; ++X)
            {
                if (X >= 0 && X <= Playfield.Width - 1 && Y >= 0 && Y <= Playfield.Height - 1)
                {
                    int ScreenX = PlayerScreenX - OffsetX + (X - Playfield.Player.X) * 48;
                    int ScreenY = PlayerScreenY - OffsetY + (Y - Playfield.Player.Y) * 48;

                    switch (Playfield.Front[X, Y])
                    {
                        case Entity.DYNAMITE_PLACING:
                            DrawTexture(EntityImage.DynamitePlacing[Playfield.Gravity][Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DYNAMITE_LIT:
                            // Lit dynamite shows four images per stage, advancing every 3 frames.
                            // FrontData 2 at Frame 7 draws 2 * 4 + 7 / 3 = 10.
                            DrawTexture(EntityImage.DynamiteLit[Playfield.Gravity][Playfield.FrontData[X, Y] * 4 + Playfield.Frame / 3], new Vector2(ScreenX, ScreenY));
                            break;
                    }

                    // Door rows are chosen by BackData and columns by animation step: 0 is closed,
                    // 12 is open, Frame + 1 while opening (1..12) and 11 - Frame while closing
                    // (11..0). The auto-close states share the images of their plain states.
                    switch (Playfield.Back[X, Y])
                    {
                        case Entity.DOOR_CLOSED:
                            DrawTexture(EntityImage.Door[Playfield.BackData[X, Y], 0], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_OPENING:
                        case Entity.DOOR_OPENING_AUTOCLOSE:
                            DrawTexture(EntityImage.Door[Playfield.BackData[X, Y], Playfield.Frame + 1], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_CLOSING:
                            DrawTexture(EntityImage.Door[Playfield.BackData[X, Y], 11 - Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_OPEN:
                        case Entity.DOOR_OPEN_AUTOCLOSE:
                            DrawTexture(EntityImage.Door[Playfield.BackData[X, Y], 12], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_REMOTE_CLOSED:
                            // Remote doors use the same column steps on their own image grid; the
                            // button's image is picked by BackData alone.
                            DrawTexture(EntityImage.DoorRemote[Playfield.BackData[X, Y], 0], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_REMOTE_OPENING:
                            DrawTexture(EntityImage.DoorRemote[Playfield.BackData[X, Y], Playfield.Frame + 1], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_REMOTE_CLOSING:
                            DrawTexture(EntityImage.DoorRemote[Playfield.BackData[X, Y], 11 - Playfield.Frame], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_REMOTE_OPEN:
                        case Entity.DOOR_REMOTE_OPEN_AUTOCLOSE:
                            DrawTexture(EntityImage.DoorRemote[Playfield.BackData[X, Y], 12], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.DOOR_REMOTE_BUTTON:
                            DrawTexture(EntityImage.DoorRemoteButton[Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.ACID_UP:
                            // Acid is drawn over the player, so anything entering it appears to
                            // sink under the surface image.
                            DrawTexture(EntityImage.AcidUp, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.ACID_DOWN:
                            DrawTexture(EntityImage.AcidDown, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.ACID_LEFT:
                            DrawTexture(EntityImage.AcidLeft, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.ACID_RIGHT:
                            DrawTexture(EntityImage.AcidRight, new Vector2(ScreenX, ScreenY));
                            break;
                        case Entity.MUD:
                            // Mud is drawn a second time here at alpha 0.66. The player and
                            // objects show through it, while the first pass already painted it
                            // opaque beneath them.
                            DrawTexture(EntityImage.Mud[Playfield.BackData[X, Y]], new Vector2(ScreenX, ScreenY), new Color(1.0f, 1.0f, 1.0f, 0.66f));
                            break;
                    }
                }
            }
        }

        // Last come the splashes. Each entry in AcidSplashes is an index that Playfield turns back
        // into a cell.
        foreach (int Index in Playfield.AcidSplashes)
        {
            int SplashX = Playfield.IndexToX(Index);
            int SplashY = Playfield.IndexToY(Index);
            // The visibility window reaches one cell further on every side than the tile loops.
            if (SplashX >= FirstTileX - 4 && SplashX <= FirstTileX + TilesX + 2 && SplashY >= FirstTileY - 3 && SplashY <= FirstTileY + TilesY + 2)
            {
                // Vertical splashes are placed from one cell to the left and horizontal ones from
                // one cell above, shifted 5 pixels, so each image spans neighbouring cells. An
                // object moving down (FrontDY > 0) uses the AcidSplashUp images, and the other
                // directions pair up the same way.
                int ScreenX = PlayerScreenX - OffsetX + (SplashX - Playfield.Player.X) * 48;
                int ScreenY = PlayerScreenY - OffsetY + (SplashY - Playfield.Player.Y) * 48;

                // The splash direction comes from the entering object's motion, or from the
                // player's when the player is on that cell. Vertical motion is checked before
                // horizontal.
                if (Playfield.FrontDY[SplashX, SplashY] > 0 || (Playfield.Player.X == SplashX && Playfield.Player.Y == SplashY && Playfield.Player.MoveY > 0))
                    DrawTexture(EntityImage.AcidSplashUp[Playfield.Frame], new Vector2(ScreenX - 48, ScreenY + 5));
                else if (Playfield.FrontDY[SplashX, SplashY] < 0 || (Playfield.Player.X == SplashX && Playfield.Player.Y == SplashY && Playfield.Player.MoveY < 0))
                    DrawTexture(EntityImage.AcidSplashDown[Playfield.Frame], new Vector2(ScreenX - 48, ScreenY - 5));
                else if (Playfield.FrontDX[SplashX, SplashY] > 0 || (Playfield.Player.X == SplashX && Playfield.Player.Y == SplashY && Playfield.Player.MoveX > 0))
                    DrawTexture(EntityImage.AcidSplashLeft[Playfield.Frame], new Vector2(ScreenX + 5, ScreenY - 48));
                else if (Playfield.FrontDX[SplashX, SplashY] < 0 || (Playfield.Player.X == SplashX && Playfield.Player.Y == SplashY && Playfield.Player.MoveX < 0))
                    DrawTexture(EntityImage.AcidSplashRight[Playfield.Frame], new Vector2(ScreenX - 5, ScreenY - 48));
            }
        }
    }
        
    /// <summary>
    /// Draws an amoeba edge overlay on this cell for each neighbour that CausesAmoebaEdge reports,
    /// passing the neighbour as a (dx, dy) offset. Several edges can stack on one cell.
    /// </summary>
    public void ApplyAmoebaEdge(Playfield Playfield, int X, int Y, int OrigX, int OrigY)
    {
        if (Playfield.CausesAmoebaEdge(X, Y, 0, -1))
            DrawTexture(EntityImage.AmoebaEdgeUp, new Vector2(OrigX, OrigY));
        if (Playfield.CausesAmoebaEdge(X, Y, 0, 1))
            DrawTexture(EntityImage.AmoebaEdgeDown, new Vector2(OrigX, OrigY));
        if (Playfield.CausesAmoebaEdge(X, Y, -1, 0))
            DrawTexture(EntityImage.AmoebaEdgeLeft, new Vector2(OrigX, OrigY));
        if (Playfield.CausesAmoebaEdge(X, Y, 1, 0))
            DrawTexture(EntityImage.AmoebaEdgeRight, new Vector2(OrigX, OrigY));
    }
    
    /// <summary>
    /// Same pattern for dirt, except that CausesDirtEdge receives the neighbour's own coordinates
    /// instead of an offset. Up, down, left and right edges can all stack.
    /// </summary>
    public void ApplyDirtEdge(Playfield Playfield, int X, int Y, int OrigX, int OrigY)
    {
        if (Playfield.CausesDirtEdge(X, Y - 1))
            DrawTexture(EntityImage.DirtEdgeUp, new Vector2(OrigX, OrigY));
        if (Playfield.CausesDirtEdge(X, Y + 1))
            DrawTexture(EntityImage.DirtEdgeDown, new Vector2(OrigX, OrigY));
        if (Playfield.CausesDirtEdge(X - 1, Y))
            DrawTexture(EntityImage.DirtEdgeLeft, new Vector2(OrigX, OrigY));
        if (Playfield.CausesDirtEdge(X + 1, Y))
            DrawTexture(EntityImage.DirtEdgeRight, new Vector2(OrigX, OrigY));
    }
    
    /// <summary>
    /// Fills the four 24-pixel quarters of a wall cell with dirt where needed. Each quarter decides
    /// for itself, so a wall can show dirt in some corners only.
    /// </summary>
    public void DrawDirtBackground(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        DrawDirtBackgroundTopLeft(Playfield, X, Y, ScreenX, ScreenY);
        DrawDirtBackgroundTopRight(Playfield, X, Y, ScreenX, ScreenY);
        DrawDirtBackgroundBottomLeft(Playfield, X, Y, ScreenX, ScreenY);
        DrawDirtBackgroundBottomRight(Playfield, X, Y, ScreenX, ScreenY);
    }
    
    /// <summary>
    /// Copies the top-left 24×24 quarter of Dirt[0] into the same quarter of the cell. It does so
    /// only when that wall corner is rounded and the Front cell to the left or above is DIRT. The X
    /// &gt; 0 and Y &gt; 0 tests keep those lookups inside the array.
    /// </summary>
    public void DrawDirtBackgroundTopLeft(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        if (Playfield.IsTopLeftRounded(X, Y))
        {
            if ((X > 0 && Playfield.Front[X - 1, Y] == Entity.DIRT) || (Y > 0 && Playfield.Front[X, Y - 1] == Entity.DIRT))
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(EntityImage.Dirt[0], new Rect2(ScreenX, ScreenY, QuarterSize, QuarterSize), new Rect2(0, 0, QuarterSize, QuarterSize));
            }
        }
    }
    
    /// <summary>
    /// Top-right quarter: checks the neighbours to the right and above, with X &lt; Width - 1
    /// keeping the right lookup in range.
    /// </summary>
    public void DrawDirtBackgroundTopRight(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        if (Playfield.IsTopRightRounded(X, Y))
        {
            if ((X < Playfield.Width - 1 && Playfield.Front[X + 1, Y] == Entity.DIRT) || (Y > 0 && Playfield.Front[X, Y - 1] == Entity.DIRT))
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(EntityImage.Dirt[0], new Rect2(ScreenX + QuarterSize, ScreenY, QuarterSize, QuarterSize), new Rect2(QuarterSize, 0, QuarterSize, QuarterSize));
            }
        }
    }
    
    /// <summary>
    /// Bottom-left quarter: checks the neighbours to the left and below, with Y &lt; Height - 1
    /// keeping the lower lookup in range.
    /// </summary>
    public void DrawDirtBackgroundBottomLeft(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        if (Playfield.IsBottomLeftRounded(X, Y))
        {
            if ((X > 0 && Playfield.Front[X - 1, Y] == Entity.DIRT) || (Y < Playfield.Height - 1 && Playfield.Front[X, Y + 1] == Entity.DIRT))
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(EntityImage.Dirt[0], new Rect2(ScreenX, ScreenY + QuarterSize, QuarterSize, QuarterSize), new Rect2(0, QuarterSize, QuarterSize, QuarterSize));
            }
        }
    }
    
    /// <summary>
    /// Bottom-right quarter: checks the neighbours to the right and below, with both upper bounds
    /// tested before indexing.
    /// </summary>
    public void DrawDirtBackgroundBottomRight(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        if (Playfield.IsBottomRightRounded(X, Y))
        {
            if ((X < Playfield.Width - 1 && Playfield.Front[X + 1, Y] == Entity.DIRT) || (Y < Playfield.Height - 1 && Playfield.Front[X, Y + 1] == Entity.DIRT))
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(EntityImage.Dirt[0], new Rect2(ScreenX + QuarterSize, ScreenY + QuarterSize, QuarterSize, QuarterSize), new Rect2(QuarterSize, QuarterSize, QuarterSize, QuarterSize));
            }
        }
    }
    
    /// <summary>
    /// Maps an acid entity to its texture; any other value gets Char[43].
    /// </summary>
    public Texture GetAcidImage(int Acid)
    {
        switch (Acid)
        {
            case Entity.ACID_UP: return EntityImage.AcidUp;
            case Entity.ACID_DOWN: return EntityImage.AcidDown;
            case Entity.ACID_LEFT: return EntityImage.AcidLeft;
            case Entity.ACID_RIGHT: return EntityImage.AcidRight;
            default: return EntityImage.Char[43];
        }
    }
    
    /// <summary>
    /// Handles each rounded corner in turn. A corner takes the matching quarter of the neighbouring
    /// acid image when GetAdjacentAcid for that corner returns a value above zero, and otherwise
    /// goes through the dirt-quarter rule. Corners that are not rounded draw nothing.
    /// </summary>
    public void DrawDirtOrAcidBackground(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        if (Playfield.IsTopLeftRounded(X, Y))
        {
            int AdjacentAcidEntity = Playfield.GetAdjacentAcidTopLeft(X, Y);
            // Zero or below means there is no acid on that side, so the dirt rule applies.
            if (AdjacentAcidEntity > 0)
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(GetAcidImage(AdjacentAcidEntity), new Rect2(ScreenX, ScreenY, QuarterSize, QuarterSize), new Rect2(0, 0, QuarterSize, QuarterSize));
            }
            else
            {
                DrawDirtBackgroundTopLeft(Playfield, X, Y, ScreenX, ScreenY);
            }
        }
        
        if (Playfield.IsTopRightRounded(X, Y))
        {
            int AdjacentAcidEntity = Playfield.GetAdjacentAcidTopRight(X, Y);
            if (AdjacentAcidEntity > 0)
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(GetAcidImage(AdjacentAcidEntity), new Rect2(ScreenX + QuarterSize, ScreenY, QuarterSize, QuarterSize), new Rect2(QuarterSize, 0, QuarterSize, QuarterSize));
            }
            else
            {
                DrawDirtBackgroundTopRight(Playfield, X, Y, ScreenX, ScreenY);
            }
        }
        
        if (Playfield.IsBottomLeftRounded(X, Y))
        {
            int AdjacentAcidEntity = Playfield.GetAdjacentAcidBottomLeft(X, Y);
            if (AdjacentAcidEntity > 0)
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(GetAcidImage(AdjacentAcidEntity), new Rect2(ScreenX, ScreenY + QuarterSize, QuarterSize, QuarterSize), new Rect2(0, QuarterSize, QuarterSize, QuarterSize));
            }
            else
            {
                DrawDirtBackgroundBottomLeft(Playfield, X, Y, ScreenX, ScreenY);
            }
        }
        
        if (Playfield.IsBottomRightRounded(X, Y))
        {
            int AdjacentAcidEntity = Playfield.GetAdjacentAcidBottomRight(X, Y);
            if (AdjacentAcidEntity > 0)
            {
                int QuarterSize = 24;
                DrawTextureRectRegion(GetAcidImage(AdjacentAcidEntity), new Rect2(ScreenX + QuarterSize, ScreenY + QuarterSize, QuarterSize, QuarterSize), new Rect2(QuarterSize, QuarterSize, QuarterSize, QuarterSize));
            }
            else
            {
                DrawDirtBackgroundBottomRight(Playfield, X, Y, ScreenX, ScreenY);
            }
        }
    }
    
    /// <summary>
    /// Draws a growing strip of a dirt edge while the player digs sideways through the cell next to
    /// this dirt cell. LedgeWidth grows 4 pixels per Frame. Moving right reveals the strip from the
    /// left, and moving left reveals it from the right. Example: with a DIRT_TAKEN cell above and
    /// the player moving right at Frame 6, the left 24 pixels of DirtEdgeUp are drawn.
    /// </summary>
    public void ApplyAdjacentDirtEdge(Playfield Playfield, int X, int Y, int ScreenX, int ScreenY)
    {
        int LedgeWidth = Playfield.Frame * 4;
        int TileSize = 48;

        // The source and target rectangles match, so only part of the edge image shows, in its
        // usual place. At Frame 0 the strip is zero wide and nothing is visible.
        if (Playfield.Front[X, Y - 1] == Entity.DIRT_TAKEN)
        {
            if (Playfield.Player.MoveX == 1 || Playfield.Player.NudgeX == 1)
                DrawTextureRectRegion(EntityImage.DirtEdgeUp, new Rect2(ScreenX, ScreenY, LedgeWidth, TileSize), new Rect2(0, 0, LedgeWidth, TileSize));
            else if (Playfield.Player.MoveX == -1 || Playfield.Player.NudgeX == -1)
                DrawTextureRectRegion(EntityImage.DirtEdgeUp, new Rect2(ScreenX + TileSize - LedgeWidth, ScreenY, LedgeWidth, TileSize), new Rect2(TileSize - LedgeWidth, 0, LedgeWidth, TileSize));
        }
        // The cell below gets the same treatment with DirtEdgeDown.
        if (Playfield.Front[X, Y + 1] == Entity.DIRT_TAKEN)
        {
            if (Playfield.Player.MoveX == 1 || Playfield.Player.NudgeX == 1)
                DrawTextureRectRegion(EntityImage.DirtEdgeDown, new Rect2(ScreenX, ScreenY, LedgeWidth, TileSize), new Rect2(0, 0, LedgeWidth, TileSize));
            else if (Playfield.Player.MoveX == -1 || Playfield.Player.NudgeX == -1)
                DrawTextureRectRegion(EntityImage.DirtEdgeDown, new Rect2(ScreenX + TileSize - LedgeWidth, ScreenY, LedgeWidth, TileSize), new Rect2(TileSize - LedgeWidth, 0, LedgeWidth, TileSize));
        }
        // For left and right neighbours the strip is a full-width band LedgeWidth tall. It grows
        // down from the top while the player moves down and up from the bottom while the player
        // moves up.
        if (Playfield.Front[X - 1, Y] == Entity.DIRT_TAKEN)
        {
            if (Playfield.Player.MoveY == 1 || Playfield.Player.NudgeY == 1)
                DrawTextureRectRegion(EntityImage.DirtEdgeLeft, new Rect2(ScreenX, ScreenY, TileSize, LedgeWidth), new Rect2(0, 0, TileSize, LedgeWidth));
            else if (Playfield.Player.MoveY == -1 || Playfield.Player.NudgeY == -1)
                DrawTextureRectRegion(EntityImage.DirtEdgeLeft, new Rect2(ScreenX, ScreenY + TileSize - LedgeWidth, TileSize, LedgeWidth), new Rect2(0, TileSize - LedgeWidth, TileSize, LedgeWidth));
        }
        if (Playfield.Front[X + 1, Y] == Entity.DIRT_TAKEN)
        {
            if (Playfield.Player.MoveY == 1 || Playfield.Player.NudgeY == 1)
                DrawTextureRectRegion(EntityImage.DirtEdgeRight, new Rect2(ScreenX, ScreenY, TileSize, LedgeWidth), new Rect2(0, 0, TileSize, LedgeWidth));
            else if (Playfield.Player.MoveY == -1 || Playfield.Player.NudgeY == -1)
                DrawTextureRectRegion(EntityImage.DirtEdgeRight, new Rect2(ScreenX, ScreenY + TileSize - LedgeWidth, TileSize, LedgeWidth), new Rect2(0, TileSize - LedgeWidth, TileSize, LedgeWidth));
        }
    }
}
