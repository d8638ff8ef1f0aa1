/*
 * Divides the control's rectangle into a three-by-three grid of hover zones and recolours its nine
 * border rectangles to show which zone is under a point. The caller passes a position to
 * UpdateHotspot, which stores the zone from GetHotspot in Hotspot and then repaints through
 * UpdateBorder. GetHotspot compares the point against RectPosition and RectSize, so the point must
 * be in the same coordinate space as RectPosition. The outer bands are HOTSPOT_SIZE pixels wide
 * and the middle band takes the rest.
 */
using Godot;

public class Selection : Control
{
	//Constants
	private const int HOTSPOT_SIZE = 16;
	/// <summary>
	/// Pieces next to the current zone get ACTIVE_COLOR and the others get PASSIVE_COLOR.
	/// MAIN_COLOR fills the centre rectangle and is only set in _Ready, so UpdateBorder never
	/// changes it.
	/// </summary>
	public readonly Color ACTIVE_COLOR = new Color(1, 1, 1, 0.33f);
	public readonly Color MAIN_COLOR = new Color(0, 0, 1, 0.5f);
	public readonly Color PASSIVE_COLOR = new Color(0, 0, 1, 0.75f);
	/// <summary>
	/// GetHotspot only returns OUTSIDE or one of the nine zone codes, never NEW. UpdateBorder
	/// treats NEW like CENTER and lights every border piece.
	/// </summary>
	public const int HOTSPOT_OUTSIDE = 0;
	public const int HOTSPOT_NEW = 1;
	public const int HOTSPOT_TOP_LEFT = 2;
	public const int HOTSPOT_TOP = 3;
	public const int HOTSPOT_TOP_RIGHT = 4;
	public const int HOTSPOT_LEFT = 5;
	public const int HOTSPOT_CENTER = 6;
	public const int HOTSPOT_RIGHT = 7;
	public const int HOTSPOT_BOTTOM_LEFT = 8;
	public const int HOTSPOT_BOTTOM = 9;
	public const int HOTSPOT_BOTTOM_RIGHT = 10;
	
	//Public node references
	public ColorRect TopLeftColorRect;
	public ColorRect TopColorRect;
	public ColorRect TopRightColorRect;
	public ColorRect LeftColorRect;
	public ColorRect CenterColorRect;
	public ColorRect RightColorRect;
	public ColorRect BottomLeftColorRect;
	public ColorRect BottomColorRect;
	public ColorRect BottomRightColorRect;
	
	//Public variables
	public int Hotspot;
	public Vector2 OriginTile;

	//Called when the node enters the scene tree for the first time
	public override void _Ready()
	{
		//Get node references
		TopLeftColorRect = FindNode("TopLeftColorRect", true, true) as ColorRect;
		TopColorRect = FindNode("TopColorRect", true, true) as ColorRect;
		TopRightColorRect = FindNode("TopRightColorRect", true, true) as ColorRect;
		LeftColorRect = FindNode("LeftColorRect", true, true) as ColorRect;
		CenterColorRect = FindNode("CenterColorRect", true, true) as ColorRect;
		RightColorRect = FindNode("RightColorRect", true, true) as ColorRect;
		BottomLeftColorRect = FindNode("BottomLeftColorRect", true, true) as ColorRect;
		BottomColorRect = FindNode("BottomColorRect", true, true) as ColorRect;
		BottomRightColorRect = FindNode("BottomRightColorRect", true, true) as ColorRect;
		
		//Set initial values
		CenterColorRect.Color = MAIN_COLOR;
	}

	//Updates the current hotspot
	public void UpdateHotspot(Vector2 Coords)
	{
		//Get new hotspot
		Hotspot = GetHotspot(Coords);
		
		//Update border color
		UpdateBorder();
	}

	//Returns the hotspot an object is on
	public int GetHotspot(Vector2 Coords)
	{
		//If selection is not visible, return no hotspot
		if (!Visible) return HOTSPOT_OUTSIDE;
		
		//Get boundaries
		int Y1 = (int)RectPosition.y;
		// X2 and Y2 are the last pixel inside the rectangle, not one past it. For example, x 100
		// and width 64 give X2 = 163.
		int Y2 = (int)RectPosition.y + (int)RectSize.y - 1;
		int X1 = (int)RectPosition.x;
		int X2 = (int)RectPosition.x + (int)RectSize.x - 1;
		
		//Calculate X position
		int XPosition = 0;
		// With X1 = 100 and X2 = 163, the left band is 100–115, the middle band is 116–147 and the
		// right band is 148–163. If the width is under 32, the middle band is empty and the left
		// test, which runs first, takes any overlap. Points outside all bands keep 0.
		if (Coords.x >= X1 && Coords.x < X1 + HOTSPOT_SIZE)
		{
			XPosition = 1;
		}
		else if (Coords.x >= X1 + HOTSPOT_SIZE && Coords.x <= (X2 - HOTSPOT_SIZE))
		{
			XPosition = 2;
		}
		else if (Coords.x > (X2 - HOTSPOT_SIZE) && Coords.x <= X2)
		{
			XPosition = 3;
		}
		
		//Calculate Y position
		int YPosition = 0;
		// The vertical bands follow the same rules, using Y1 and Y2.
		if (Coords.y >= Y1 && Coords.y < Y1 + HOTSPOT_SIZE)
		{
			YPosition = 1;
		}
		else if (Coords.y >= Y1 + HOTSPOT_SIZE && Coords.y <= (Y2 - HOTSPOT_SIZE))
		{
			YPosition = 2;
		}
		else if (Coords.y > (Y2 - HOTSPOT_SIZE) && Coords.y <= Y2)
		{
			YPosition = 3;
		}
		
		//Return hotpost based on position
		switch (YPosition * 10 + XPosition)
		{
			//Y X
			case 11: return HOTSPOT_TOP_LEFT;
			// The switch key is YPosition * 10 + XPosition. A point in the bottom band and the
			// left band gives 31, which is BOTTOM_LEFT. Any key with a zero digit matches no case
			// and falls through to HOTSPOT_OUTSIDE.
			case 12: return HOTSPOT_TOP;
			case 13: return HOTSPOT_TOP_RIGHT;
			case 21: return HOTSPOT_LEFT;
			case 22: return HOTSPOT_CENTER;
			case 23: return HOTSPOT_RIGHT;
			case 31: return HOTSPOT_BOTTOM_LEFT;
			case 32: return HOTSPOT_BOTTOM;
			case 33: return HOTSPOT_BOTTOM_RIGHT;
		}
		
		//Outside selection's bounds
		return HOTSPOT_OUTSIDE;
	}

	//Updates the border based on current hotspot
	public void UpdateBorder()
	{
		//Update color rectangles
		TopLeftColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_BOTTOM_LEFT ||
				Hotspot == HOTSPOT_LEFT || Hotspot == HOTSPOT_TOP_LEFT || Hotspot == HOTSPOT_TOP ||
				Hotspot == HOTSPOT_TOP_RIGHT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		// An edge piece is lit only when the zone lies on its side. For example, the top piece is
		// lit for TOP_LEFT, TOP and TOP_RIGHT.
		TopColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_TOP_LEFT ||
				Hotspot == HOTSPOT_TOP || Hotspot == HOTSPOT_TOP_RIGHT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		// A corner piece is lit when the zone lies on either of the two sides it joins, so the
		// top-right piece covers all three top zones and all three right zones.
		TopRightColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_TOP_LEFT ||
				Hotspot == HOTSPOT_TOP || Hotspot == HOTSPOT_TOP_RIGHT || Hotspot == HOTSPOT_RIGHT ||
				Hotspot == HOTSPOT_BOTTOM_RIGHT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		LeftColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_BOTTOM_LEFT ||
				Hotspot == HOTSPOT_LEFT || Hotspot == HOTSPOT_TOP_LEFT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		RightColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_TOP_RIGHT ||
				Hotspot == HOTSPOT_RIGHT || Hotspot == HOTSPOT_BOTTOM_RIGHT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		BottomLeftColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_BOTTOM_RIGHT ||
				Hotspot == HOTSPOT_BOTTOM || Hotspot == HOTSPOT_BOTTOM_LEFT || Hotspot == HOTSPOT_LEFT ||
				Hotspot == HOTSPOT_TOP_LEFT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		BottomColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_BOTTOM_RIGHT ||
				Hotspot == HOTSPOT_BOTTOM || Hotspot == HOTSPOT_BOTTOM_LEFT) ? ACTIVE_COLOR : PASSIVE_COLOR;
		// For example, HOTSPOT_RIGHT lights only the top-right, right and bottom-right pieces, and
		// every other piece gets PASSIVE_COLOR.
		BottomRightColorRect.Color =
				(Hotspot == HOTSPOT_NEW || Hotspot == HOTSPOT_CENTER || Hotspot == HOTSPOT_TOP_RIGHT ||
				Hotspot == HOTSPOT_RIGHT || Hotspot == HOTSPOT_BOTTOM_RIGHT || Hotspot == HOTSPOT_BOTTOM ||
				Hotspot == HOTSPOT_BOTTOM_LEFT) ? ACTIVE_COLOR : PASSIVE_COLOR;
	}
}
