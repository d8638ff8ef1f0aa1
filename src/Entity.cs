/*
 * Defines the integer codes for playfield tiles, with helpers that remap wall corner variants.
 * Many codes form runs in which a base value plus a small offset selects a variant: a color 0 to
 * 5, a direction, a character, or a four-bit corner mask. FlipHorizontal, FlipVertical and
 * RotateClockwise work on the last kind. They take a code and its family's base and return another
 * code in the same family of 16.
 */
using Godot;

public class Entity
{

	// Misc Constants
	public const int KEY_COLORS = 6;    // Amount of different colored keys

	// Corner bits used by the wall variants
	public const int CORNER_BIT_TOP_LEFT     = 1;
	/// <summary>
	/// Each corner owns one bit, so any set of the four corners is a sum from 0 to 15; for instance
	/// top-left plus bottom-right is 1 + 8 = 9.
	/// </summary>
	public const int CORNER_BIT_TOP_RIGHT    = 2;
	public const int CORNER_BIT_BOTTOM_LEFT  = 4;
	public const int CORNER_BIT_BOTTOM_RIGHT = 8;

	// Indestructible And Background Items
	public const int SPACE	= 0x0;
	public const int BORDER	= 0x1;
	public const int RESERVED	= 0x2;
	public const int ENTRY		= 0x3;
	public const int EXIT		= 0x4;
	public const int DIRT		= 0x5;
	public const int DIRT_TAKEN	= 0x6;
	public const int MUD		= 0x7;

	// Static Items - Chemistry And Entities
	public const int DIRT_VARIATIONS     = 64;
	/// <summary>
	/// This count and its two neighbours sit between MUD 0x7 and EXPLODE_TO_SPACE 0x8, which are
	/// consecutive codes, so their values are not part of that run.
	/// </summary>
	public const int MUD_VARIATIONS      = 64;
	public const int WALL_HOLE_VARIATIONS    = 4;

	// Static Items - Other
	public const int EXPLODE_TO_SPACE   = 0x8;
	public const int EXPLODE_TO_EMERALD	= 0x9;
	public const int EXPLODE_TO_SAPPHIRE	= 0xA;
	public const int BOULDER	= 0xB;
	public const int BOULDER_IN_MUD = 0xC;
	public const int BOULDER_MORPHING_TO_EMERALD = 0xD;
	public const int BOULDER_DISSOLVING = 0xE;
	public const int EMERALD	= 0xF;
	public const int EMERALD_TAKEN = 0x10;
	public const int EMERALD_IN_WALL = 0x11;
	public const int EMERALD_MORPHING_TO_SAPPHIRE = 0x12;
	public const int EMERALD_DISSOLVING = 0x13;
	public const int SAPPHIRE	= 0x14;
	public const int SAPPHIRE_TAKEN = 0x15;
	public const int SAPPHIRE_CRUSHING = 0x16;
	public const int SAPPHIRE_IN_WALL = 0x17;
	public const int SAPPHIRE_MORPHING_TO_BOULDER = 0x18;
	public const int SAPPHIRE_DISSOLVING = 0x19;
	public const int BOMB	= 0x1A;
	public const int BOMB_IN_MUD	= 0x1B;
	public const int NUT		= 0x1C;
	public const int NUT_CRACKING	= 0x1D;
	public const int DYNAMITE	= 0x1E;
	public const int DYNAMITE_TAKEN	= 0x1F;
	public const int DYNAMITE_PLACING	= 0x20;
	public const int DYNAMITE_LIT	= 0x21;

	/// <summary>
	/// Direction variants here and in the firefly, butterfly and growing-amoeba runs follow the
	/// order up, down, left, right, so ACID_UP + 2 is ACID_LEFT.
	/// </summary>
	public const int ACID_UP     	= 0x22;
	public const int ACID_DOWN     	= 0x23;
	public const int ACID_LEFT     	= 0x24;
	public const int ACID_RIGHT     = 0x25;

	public const int BEACON = 0x26;
	public const int BEACON_ACTIVE = 0x27;

	public const int GRAVITY_FLIP	= 0x28;

	/// <summary>
	/// From here to DOOR_REMOTE_CLOSED the codes are written in decimal; 46 is 0x2E. Every colored
	/// run has six members, matching KEY_COLORS, so color n of a run is its COLOR_0 code plus n,
	/// for example DOOR_REMOTE_OPEN_COLOR_0 + 3 = 55.
	/// </summary>
	public const int DOOR_REMOTE_BUTTON_COLOR_0 = 46;
	public const int DOOR_REMOTE_BUTTON_COLOR_1 = 47;
	public const int DOOR_REMOTE_BUTTON_COLOR_2 = 48;
	public const int DOOR_REMOTE_BUTTON_COLOR_3 = 49;
	public const int DOOR_REMOTE_BUTTON_COLOR_4 = 50;
	public const int DOOR_REMOTE_BUTTON_COLOR_5 = 51;

	public const int DOOR_REMOTE_OPEN_COLOR_0 = 52;
	public const int DOOR_REMOTE_OPEN_COLOR_1 = 53;
	public const int DOOR_REMOTE_OPEN_COLOR_2 = 54;
	public const int DOOR_REMOTE_OPEN_COLOR_3 = 55;
	public const int DOOR_REMOTE_OPEN_COLOR_4 = 56;
	public const int DOOR_REMOTE_OPEN_COLOR_5 = 57;

	public const int DOOR_REMOTE_CLOSED_COLOR_0 = 58;
	public const int DOOR_REMOTE_CLOSED_COLOR_1 = 59;
	public const int DOOR_REMOTE_CLOSED_COLOR_2 = 60;
	public const int DOOR_REMOTE_CLOSED_COLOR_3 = 61;
	public const int DOOR_REMOTE_CLOSED_COLOR_4 = 62;
	public const int DOOR_REMOTE_CLOSED_COLOR_5 = 63;

	/// <summary>
	/// KEY is 64, or 0x40, and its colored forms follow directly, so KEY_COLOR_n is KEY + 1 + n.
	/// </summary>
	public const int KEY = 64;
	public const int KEY_COLOR_0	= 65;
	public const int KEY_COLOR_1	= 66;
	public const int KEY_COLOR_2	= 67;
	public const int KEY_COLOR_3	= 68;
	public const int KEY_COLOR_4	= 69;
	public const int KEY_COLOR_5	= 70;
	public const int KEY_TAKEN	= 71;

	public const int DOOR_OPENING	= 72;
	public const int DOOR_OPENING_AUTOCLOSE = 73;
	public const int DOOR_OPEN		 = 74;

	public const int DOOR_OPEN_COLOR_0	= 75;
	public const int DOOR_OPEN_COLOR_1	= 76;
	public const int DOOR_OPEN_COLOR_2	= 77;
	public const int DOOR_OPEN_COLOR_3	= 78;
	public const int DOOR_OPEN_COLOR_4	= 79;
	public const int DOOR_OPEN_COLOR_5	= 80;

	public const int DOOR_OPEN_AUTOCLOSE	= 81;

	public const int DOOR_CLOSING	= 82;
	public const int DOOR_CLOSED	= 83;

	public const int DOOR_CLOSED_COLOR_0	= 84;
	public const int DOOR_CLOSED_COLOR_1 	= 85;
	public const int DOOR_CLOSED_COLOR_2 	= 86;
	public const int DOOR_CLOSED_COLOR_3 	= 87;
	public const int DOOR_CLOSED_COLOR_4 	= 88;
	public const int DOOR_CLOSED_COLOR_5 	= 89;

	public const int DOOR_REMOTE_BUTTON = 90;
	public const int DOOR_REMOTE_OPENING= 91;
	public const int DOOR_REMOTE_OPEN = 92;
	public const int DOOR_REMOTE_OPEN_AUTOCLOSE = 93;
	public const int DOOR_REMOTE_CLOSING = 94;
	public const int DOOR_REMOTE_CLOSED = 95;

	/// <summary>
	/// Hex numbering resumes here: 0x60 is 96, one past DOOR_REMOTE_CLOSED 95. FIREFLY and
	/// BUTTERFLY are each a base code followed by four direction codes at offsets 1 to 4.
	/// </summary>
	public const int FIREFLY	= 0x60;
	public const int FIREFLY_UP	= 0x61;
	public const int FIREFLY_DOWN	= 0x62;
	public const int FIREFLY_LEFT	= 0x63;
	public const int FIREFLY_RIGHT	= 0x64;

	public const int BUTTERFLY	= 0x65;
	public const int BUTTERFLY_UP	= 0x66;
	public const int BUTTERFLY_DOWN	= 0x67;
	public const int BUTTERFLY_LEFT	= 0x68;
	public const int BUTTERFLY_RIGHT	= 0x69;

	public const int AMOEBA	= 0x6A;
	public const int AMOEBA_GROWING_UP	= 0x6B;
	public const int AMOEBA_GROWING_DOWN	= 0x6C;
	public const int AMOEBA_GROWING_LEFT	= 0x6D;
	public const int AMOEBA_GROWING_RIGHT	= 0x6E;
	public const int AMOEBA_MORPHING_TO_BOULDER	= 0x6F;
	public const int AMOEBA_MORPHING_TO_EMERALD	= 0x70;

	public const int MONKEY  = 0x71;
	public const int MONKEY_INACTIVE  = 0x72;

	public const int GHOST	= 0x73;

	/// <summary>
	/// These are Entity's own codes; Bomb and Boulder compare Current.Gravity with Playfield's
	/// constants, not with these.
	/// </summary>
	public const int GRAVITY_TURN_CW = 0x7A;
	public const int GRAVITY_TURN_CCW = 0x7B;
	public const int GRAVITY_UP = 0x7C;
	public const int GRAVITY_DOWN = 0x7D;
	public const int GRAVITY_LEFT = 0x7E;
	public const int GRAVITY_RIGHT	= 0x7F;

	public const int FIRST_CHAR = 0x80;
	public const int LAST_CHAR = 0xB9;
	/// <summary>
	/// Worked out: 0xB9 - 0x80 + 1 = 185 - 128 + 1 = 58, which is 26 letters, 10 digits, 4 arrows
	/// and 18 punctuation codes. A character's position in the run is its code minus FIRST_CHAR,
	/// for example CHAR_C - FIRST_CHAR = 2.
	/// </summary>
	public const int CHAR_COUNT = LAST_CHAR - FIRST_CHAR + 1;
	public const int CHAR_A = 0x80;
	public const int CHAR_B = 0x81;
	public const int CHAR_C = 0x82;
	public const int CHAR_D = 0x83;
	public const int CHAR_E = 0x84;
	public const int CHAR_F = 0x85;
	public const int CHAR_G = 0x86;
	public const int CHAR_H = 0x87;
	public const int CHAR_I = 0x88;
	public const int CHAR_J = 0x89;
	public const int CHAR_K = 0x8A;
	public const int CHAR_L = 0x8B;
	public const int CHAR_M = 0x8C;
	public const int CHAR_N = 0x8D;
	public const int CHAR_O = 0x8E;
	public const int CHAR_P = 0x8F;
	public const int CHAR_Q = 0x90;
	public const int CHAR_R = 0x91;
	public const int CHAR_S = 0x92;
	public const int CHAR_T = 0x93;
	public const int CHAR_U = 0x94;
	public const int CHAR_V = 0x95;
	public const int CHAR_W = 0x96;
	public const int CHAR_X = 0x97;
	public const int CHAR_Y = 0x98;
	public const int CHAR_Z = 0x99;
	/// <summary>
	/// Digits are consecutive, so CHAR_0 + d is the code of digit d; CHAR_0 + 7 = 0xA1 = CHAR_7.
	/// </summary>
	public const int CHAR_0 = 0x9A;
	public const int CHAR_1 = 0x9B;
	public const int CHAR_2 = 0x9C;
	public const int CHAR_3 = 0x9D;
	public const int CHAR_4 = 0x9E;
	public const int CHAR_5 = 0x9F;
	public const int CHAR_6 = 0xA0;
	public const int CHAR_7 = 0xA1;
	public const int CHAR_8 = 0xA2;
	public const int CHAR_9 = 0xA3;
	public const int CHAR_ARROW_UP = 0xA4;
	public const int CHAR_ARROW_DOWN = 0xA5;
	public const int CHAR_ARROW_LEFT = 0xA6;
	public const int CHAR_ARROW_RIGHT = 0xA7;
	public const int CHAR_DOT = 0xA8;
	public const int CHAR_COMMA = 0xA9;
	public const int CHAR_COLON = 0xAA;
	public const int CHAR_QUESTION_MARK = 0xAB;
	public const int CHAR_EXCLAMATION_MARK = 0xAC;
	public const int CHAR_PLUS = 0xAD;
	public const int CHAR_MINUS = 0xAE;
	public const int CHAR_ASTERISK = 0xAF;
	public const int CHAR_SLASH = 0xB0;
	public const int CHAR_EQUALS = 0xB1;
	public const int CHAR_PARENTHESIS_LEFT = 0xB2;
	public const int CHAR_PARENTHESIS_RIGHT = 0xB3;
	public const int CHAR_HASH = 0xB4;
	public const int CHAR_AMPERSAND = 0xB5;
	public const int CHAR_DOLLAR_SIGN = 0xB6;
	public const int CHAR_AT = 0xB7;
	public const int CHAR_APOSTROPHE = 0xB8;
	public const int CHAR_QUOTE = 0xB9;

	public const int WALL_TITANIUM_GROWING_HORIZONTAL = 0xBE;
	public const int WALL_TITANIUM_GROWING_HORIZONTAL_LEFT = 0xBF;
	public const int WALL_TITANIUM_GROWING_HORIZONTAL_RIGHT = 0xC0;
	public const int WALL_TITANIUM_GROWING_VERTICAL = 0xC1;
	public const int WALL_TITANIUM_GROWING_VERTICAL_UP = 0xC2;
	public const int WALL_TITANIUM_GROWING_VERTICAL_DOWN = 0xC3;
	public const int WALL_TITANIUM_MAGIC = 0xC4;
	public const int WALL_TITANIUM_MAGIC_ACTIVE = 0xC5;
	public const int WALL_TITANIUM_MAGIC_FADING = 0xC6;
	/// <summary>
	/// The plain growing and magic walls repeat the titanium run above in the same order, nine
	/// codes later: 0xC7 minus 0xBE is 9.
	/// </summary>
	public const int WALL_GROWING_HORIZONTAL = 0xC7;
	public const int WALL_GROWING_HORIZONTAL_LEFT = 0xC8;
	public const int WALL_GROWING_HORIZONTAL_RIGHT = 0xC9;
	public const int WALL_GROWING_VERTICAL = 0xCA;
	public const int WALL_GROWING_VERTICAL_UP = 0xCB;
	public const int WALL_GROWING_VERTICAL_DOWN = 0xCC;
	public const int WALL_MAGIC = 0xCD;
	public const int WALL_MAGIC_ACTIVE = 0xCE;
	public const int WALL_MAGIC_FADING = 0xCF;

	/// <summary>
	/// Each wall family spans 16 codes from a base whose low hex digit is 0. The offset is the
	/// corner mask, and the four digits in a name are that mask in binary, highest bit first. So
	/// WALL_0101 is 0xD0 + 5, top-left plus bottom-left, and the acid and titanium families use
	/// 0xE0 and 0xF0 the same way.
	/// </summary>
	public const int WALL_0000 = 0xD0;
	public const int WALL_0001 = 0xD1;
	public const int WALL_0010 = 0xD2;
	public const int WALL_0011 = 0xD3;
	public const int WALL_0100 = 0xD4;
	public const int WALL_0101 = 0xD5;
	public const int WALL_0110 = 0xD6;
	public const int WALL_0111 = 0xD7;
	public const int WALL_1000 = 0xD8;
	public const int WALL_1001 = 0xD9;
	public const int WALL_1010 = 0xDA;
	public const int WALL_1011 = 0xDB;
	public const int WALL_1100 = 0xDC;
	public const int WALL_1101 = 0xDD;
	public const int WALL_1110 = 0xDE;
	public const int WALL_1111 = 0xDF;

	public const int WALL_ACID_0000 = 0xE0;
	public const int WALL_ACID_0001 = 0xE1;
	public const int WALL_ACID_0010 = 0xE2;
	public const int WALL_ACID_0011 = 0xE3;
	public const int WALL_ACID_0100 = 0xE4;
	public const int WALL_ACID_0101 = 0xE5;
	public const int WALL_ACID_0110 = 0xE6;
	public const int WALL_ACID_0111 = 0xE7;
	public const int WALL_ACID_1000 = 0xE8;
	public const int WALL_ACID_1001 = 0xE9;
	public const int WALL_ACID_1010 = 0xEA;
	public const int WALL_ACID_1011 = 0xEB;
	public const int WALL_ACID_1100 = 0xEC;
	public const int WALL_ACID_1101 = 0xED;
	public const int WALL_ACID_1110 = 0xEE;
	public const int WALL_ACID_1111 = 0xEF;

	public const int WALL_TITANIUM_0000 = 0xF0;
	public const int WALL_TITANIUM_0001 = 0xF1;
	public const int WALL_TITANIUM_0010 = 0xF2;
	public const int WALL_TITANIUM_0011 = 0xF3;
	public const int WALL_TITANIUM_0100 = 0xF4;
	public const int WALL_TITANIUM_0101 = 0xF5;
	public const int WALL_TITANIUM_0110 = 0xF6;
	public const int WALL_TITANIUM_0111 = 0xF7;
	public const int WALL_TITANIUM_1000 = 0xF8;
	public const int WALL_TITANIUM_1001 = 0xF9;
	public const int WALL_TITANIUM_1010 = 0xFA;
	public const int WALL_TITANIUM_1011 = 0xFB;
	public const int WALL_TITANIUM_1100 = 0xFC;
	public const int WALL_TITANIUM_1101 = 0xFD;
	public const int WALL_TITANIUM_1110 = 0xFE;
	public const int WALL_TITANIUM_1111 = 0xFF;

	// Functions

	// This function mirrors an entity horizontally
	public static int FlipHorizontal( int ThisEntity, int BaseEntity )
	{
		// Swaps left and right corners: top-left trades with top-right, and bottom-left with
		// bottom-right. Only the low four bits of ThisEntity - BaseEntity are read, so the result
		// always lies in BaseEntity to BaseEntity + 15. Example with BaseEntity WALL_0000:
		// WALL_0101 has offset 5, which becomes 2 + 8 = 10, giving WALL_1010.
		int RelativeValue = ThisEntity - BaseEntity;
		int Result = 0;

		// Check bit NW
		if( ( RelativeValue & CORNER_BIT_TOP_LEFT 		) > 0 )	Result += CORNER_BIT_TOP_RIGHT;
		// Check bit NE
		if( ( RelativeValue & CORNER_BIT_TOP_RIGHT 	) > 0 )	Result += CORNER_BIT_TOP_LEFT;
		// Check bit SW
		if( ( RelativeValue & CORNER_BIT_BOTTOM_LEFT	) > 0 )	Result += CORNER_BIT_BOTTOM_RIGHT;
		// Check bit SE
		if( ( RelativeValue & CORNER_BIT_BOTTOM_RIGHT) > 0 )	Result += CORNER_BIT_BOTTOM_LEFT;

		// For offsets 0 to 15, flipping twice returns the original code.
		return BaseEntity + Result;
	}

	// This function mirrors an entity vertically
	public static int FlipVertical( int ThisEntity, int BaseEntity )
	{
		// Swaps top and bottom corners, reading the offset from BaseEntity the same way. Example:
		// WALL_0011, top-left plus top-right, becomes bottom-left plus bottom-right, 4 + 8 = 12,
		// giving WALL_1100.
		int RelativeValue = ThisEntity - BaseEntity;
		int Result = 0;

		// Check bit NW
		if( ( RelativeValue & CORNER_BIT_TOP_LEFT 		) > 0 )	Result += CORNER_BIT_BOTTOM_LEFT;
		// Check bit NE
		if( ( RelativeValue & CORNER_BIT_TOP_RIGHT 	) > 0 )	Result += CORNER_BIT_BOTTOM_RIGHT;
		// Check bit SW
		if( ( RelativeValue & CORNER_BIT_BOTTOM_LEFT	) > 0 )	Result += CORNER_BIT_TOP_LEFT;
		// Check bit SE
		if( ( RelativeValue & CORNER_BIT_BOTTOM_RIGHT) > 0 )	Result += CORNER_BIT_TOP_RIGHT;

		return BaseEntity + Result;
	}

	// This function rotates an entity 90° clockwise
	public static int RotateClockwise( int Entity, int BaseEntity )
	{
		// Moves each corner a quarter turn clockwise: top-left to top-right, top-right to
		// bottom-right, bottom-right to bottom-left, and bottom-left to top-left. Example:
		// WALL_0011, the two top corners, becomes top-right plus bottom-right, 2 + 8 = 10, giving
		// WALL_1010.
		int RelativeValue = Entity - BaseEntity;
		int Result = 0;

		// Check bit NW
		if( ( RelativeValue & CORNER_BIT_TOP_LEFT 		) > 0 )	Result += CORNER_BIT_TOP_RIGHT;
		// Check bit NE
		if( ( RelativeValue & CORNER_BIT_TOP_RIGHT 	) > 0 )	Result += CORNER_BIT_BOTTOM_RIGHT;
		// Check bit SW
		if( ( RelativeValue & CORNER_BIT_BOTTOM_LEFT	) > 0 )	Result += CORNER_BIT_TOP_LEFT;
		// Check bit SE
		if( ( RelativeValue & CORNER_BIT_BOTTOM_RIGHT) > 0 )	Result += CORNER_BIT_BOTTOM_LEFT;

		// Four calls in a row bring an offset from 0 to 15 back to its start, and three calls give
		// a counter-clockwise quarter turn.
		return BaseEntity + Result;
	}

}
