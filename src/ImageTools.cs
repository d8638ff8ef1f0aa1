/*
 * Builds and transforms sprite textures: it loads numbered animation frames from the entity
 * graphics folder, makes flipped, rotated and alpha-converted versions of one texture or a whole
 * array, and renders twelve-frame transition strips. Each transform reads the source's image data,
 * changes the image and wraps the result in a new ImageTexture. MakeTransition chains the viewport
 * helpers in order. SetUpViewport adds an offscreen 2D viewport under this node, and sprites are
 * placed in 64-pixel slots. After one rendered frame is awaited, GetViewportScreenshot and
 * GetFrameFromScreenshot cut the strip back into 48-pixel textures, and FreeViewport releases the
 * viewport.
 */
using Godot;

public class ImageTools : Node {

	/// <summary>
	/// Gap in pixels around and between the 48-pixel frames of a transition strip, so each frame
	/// slot starts 64 pixels after the previous one.
	/// </summary>
	public const int VIEWPORT_MARGIN = 16;

	/// <summary>
	/// Bit flags combined with | for MakeTransition's effect arguments. When opposing flags are
	/// both set, the one tested later (fade out, zoom out, rotate right) wins because its
	/// assignment comes last.
	/// </summary>
	public const int TRANSITION_FADE_IN       =  1;
	public const int TRANSITION_FADE_OUT      =  2;
	public const int TRANSITION_ZOOM_IN       =  4;
	public const int TRANSITION_ZOOM_OUT      =  8;
	public const int TRANSITION_ROTATE_LEFT   = 16;
	public const int TRANSITION_ROTATE_RIGHT  = 32;

	/// <summary>
	/// A single frame loads Name.png. More frames load two-digit numbered files starting at 01:
	/// Name "Rock" with 3 frames gives "Rock 01.png" to "Rock 03.png". Zero frames gives an empty
	/// array.
	/// </summary>
	public Texture[] LoadFrames(string Name, int Frames) {
		var Result = new Texture[Frames];
		if(Frames == 1) {
			Result[0] = (Texture)GD.Load("res://Graphics/Entity/" + Name + ".png");
		}
		else {
			for(var Index = 0; Index < Frames; Index++) {
				Result[Index] = (Texture)GD.Load(string.Format("res://Graphics/Entity/{0} {1:00}.png", Name, Index + 1));
			}
		}
		return Result;
	}

	public Texture FlipHorizontally(Texture Source) {
		var Image = Source.GetData();
		Image.FlipX();
		var Texture = new ImageTexture();
		Texture.CreateFromImage(Image);
		return Texture;
	}

	/// <summary>
	/// Applies the single-texture overload to each element and returns a new array of the same
	/// length; the other array overloads below work the same way.
	/// </summary>
	public Texture[] FlipHorizontally(Texture[] Sources) {
		var Result = new Texture[Sources.Length];
		for(var Index = 0; Index < Sources.Length; Index++) {
			Result[Index] = FlipHorizontally(Sources[Index]);
		}
		return Result;
	}

	public Texture FlipVertically(Texture Source) {
		var Image = Source.GetData();
		Image.FlipY();
		var Texture = new ImageTexture();
		Texture.CreateFromImage(Image);
		return Texture;
	}

	public Texture[] FlipVertically(Texture[] Sources) {
		var Result = new Texture[Sources.Length];
		for(var Index = 0; Index < Sources.Length; Index++) {
			Result[Index] = FlipVertically(Sources[Index]);
		}
		return Result;
	}

	public Texture RotateClockwise(Texture Source) {
		var Image0 = Source.GetData();
		// In Godot 3 an image must be locked before GetPixel and SetPixel; both images are
		// unlocked once copying ends.
		Image0.Lock();
		var Image1 = new Image();
		// Width and height swap for a quarter turn.
		Image1.Create(Image0.GetHeight(), Image0.GetWidth(), false, Image0.GetFormat());
		Image1.Lock();
		for(var Y = 0; Y < Image0.GetHeight(); Y++) {
			for(var X = 0; X < Image0.GetWidth(); X++) {
				// Source pixel (X, Y) lands at (H - Y - 1, X), where H is the source height. In a
				// 2-wide, 3-tall image, the top-left pixel (0, 0) goes to (2, 0), the top-right of
				// the 3-wide result, which makes this a clockwise turn.
				Image1.SetPixel(Image0.GetHeight() - Y - 1, X, Image0.GetPixel(X, Y));
			}
		}
		Image1.Unlock();
		Image0.Unlock();
		var Texture = new ImageTexture();
		Texture.CreateFromImage(Image1);
		return Texture;
	}

	public Texture[] RotateClockwise(Texture[] Sources) {
		var Result = new Texture[Sources.Length];
		for(var Index = 0; Index < Sources.Length; Index++) {
			Result[Index] = RotateClockwise(Sources[Index]);
		}
		return Result;
	}

	/// <summary>
	/// Three clockwise quarter turns make one counter-clockwise turn, at three times the pixel-copy
	/// cost.
	/// </summary>
	public Texture RotateCounterClockwise(Texture Source) {
		var Result = RotateClockwise(Source);
		Result = RotateClockwise(Result);
		Result = RotateClockwise(Result);
		return Result;
	}

	public Texture[] RotateCounterClockwise(Texture[] Sources) {
		var Result = RotateClockwise(Sources);
		Result = RotateClockwise(Result);
		Result = RotateClockwise(Result);
		return Result;
	}

	/// <summary>
	/// Sizes the viewport for Frames 48-pixel frames with a margin on every side and between
	/// frames: 12 frames give 12*48 + 13*16 = 784 by 48 + 32 = 80 pixels. It becomes this node's
	/// child so it is in the scene tree and renders, and VFlip keeps the read-back image upright.
	/// </summary>
	public Viewport SetUpViewport(int Frames) {

		var Viewport = new Viewport() {
			Size = new Vector2(Frames * 48 + (Frames + 1) * VIEWPORT_MARGIN, 48 + VIEWPORT_MARGIN * 2),
			Usage = Godot.Viewport.UsageEnum.Usage2d,
			RenderTargetUpdateMode = Godot.Viewport.UpdateMode.Always,
			TransparentBg = true,
			RenderTargetVFlip = true
		};
		AddChild(Viewport);
		return Viewport;
	}

	public Texture GetViewportScreenshot(Viewport Viewport) {
		var Image = Viewport.GetTexture().GetData();
		var Texture = new ImageTexture();
		Texture.CreateFromImage(Image);
		return Texture;
	}

	/// <summary>
	/// Cuts frame number Frame out of the strip at x = 16 + 64 * Frame, y = 16, so frame 2 starts
	/// at x = 144. This matches the slot layout used in MakeTransition.
	/// </summary>
	public Texture GetFrameFromScreenshot(int Frame, Texture Screenshot) {
		var Image = new Image();
		Image.Create(48, 48, false, Image.Format.Rgba8);
		Image.BlitRect(Screenshot.GetData(), new Rect2(VIEWPORT_MARGIN + 64 * Frame, VIEWPORT_MARGIN, 48, 48), new Vector2(0, 0));
		var Texture = new ImageTexture();
		Texture.CreateFromImage(Image);
		return Texture;
	}

	/// <summary>
	/// Queues each child and then the viewport itself for deletion at the end of the current frame.
	/// </summary>
	public void FreeViewport(Viewport Viewport) {
		foreach(var Child in Viewport.GetChildren()) {
			((Node)Child).QueueFree();
		}
		Viewport.QueueFree();
	}

	/// <summary>
	/// Draws FromTexture, and ToTexture when it is not null, in twelve slots with effects scaled by
	/// frame, waits for the rendered frame, then slices it into twelve textures. The rotate flags
	/// are read only from FromEffects. The node must be in the scene tree so the viewport draws and
	/// the awaited signal fires.
	/// </summary>
	public async System.Threading.Tasks.Task<Texture[]> MakeTransition(Texture FromTexture, Texture ToTexture, int FromEffects, int ToEffects = 0) {
		var Viewport = SetUpViewport(12);
		// Per-frame rotation targets that rise to 45 degrees in the middle; each one is scaled
		// again by Frame / 12 below.
		var LeftRotations = new float[] { -10, -20, -29, -37, -42, -45, -45, -42, -37, -29, -20, -10 };
		var RightRotations = new float[] { 10, 20, 29, 37, 42, 45, 45, 42, 37, 29, 20, 10 };
		for(int Frame = 0; Frame < 12; Frame++) {
			// Progress runs 0 to 11/12 and Remaining runs 1 down to 1/12; neither reaches the far
			// end, so a fade out never reaches full transparency.
			var Progress = (float)Frame / 12;
			var Remaining = 1.0f - (float)Frame / 12;
			// Sprites are centred on their position, so x = slot start + 24 and y = 16 + 24 = 40
			// put each 48-pixel sprite in the middle of its slot.
			var FromSprite = new Sprite() {
				Texture = FromTexture,
				Position = new Vector2(VIEWPORT_MARGIN + 64 * Frame + 24, 40)
			};
			// Frame 0 gives Progress 0, so a fade in starts fully transparent and a zoom in starts
			// at scale 0.
			if((FromEffects & TRANSITION_FADE_IN) > 0) FromSprite.Modulate = new Color(1, 1, 1, Progress);
			if((FromEffects & TRANSITION_FADE_OUT) > 0) FromSprite.Modulate = new Color(1, 1, 1, Remaining);
			if((FromEffects & TRANSITION_ZOOM_IN) > 0) FromSprite.Scale = new Vector2(Progress, Progress);
			if((FromEffects & TRANSITION_ZOOM_OUT) > 0) FromSprite.Scale = new Vector2(Remaining, Remaining);
			// At frame 6, a left rotation is 6/12 * -45 = -22.5 degrees.
			if((FromEffects & TRANSITION_ROTATE_LEFT) > 0) FromSprite.RotationDegrees = ((float)Frame / 12) * LeftRotations[Frame];
			if((FromEffects & TRANSITION_ROTATE_RIGHT) > 0) FromSprite.RotationDegrees = ((float)Frame / 12) * RightRotations[Frame];
			Viewport.AddChild(FromSprite);
			if(ToTexture != null) {
				var ToSprite = new Sprite() {
					Texture = ToTexture,
					Position = new Vector2(VIEWPORT_MARGIN + 64 * Frame + 24, 40)
				};
				if((ToEffects & TRANSITION_FADE_IN) > 0) ToSprite.Modulate = new Color(1, 1, 1, Progress);
				if((ToEffects & TRANSITION_FADE_OUT) > 0) ToSprite.Modulate = new Color(1, 1, 1, Remaining);
				if((ToEffects & TRANSITION_ZOOM_IN) > 0) ToSprite.Scale = new Vector2(Progress, Progress);
				if((ToEffects & TRANSITION_ZOOM_OUT) > 0) ToSprite.Scale = new Vector2(Remaining, Remaining);
				Viewport.AddChild(ToSprite);
			}
		}
		// Waits until the visual server has finished drawing, so the viewport texture holds the
		// sprites added above before it is read.
		await ToSignal(VisualServer.Singleton, "frame_post_draw");
		var FullScreenshot = GetViewportScreenshot(Viewport);
		var Results = new Texture[12];
		for(int Index = 0; Index < 12; Index++) {
			Results[Index] = GetFrameFromScreenshot(Index, FullScreenshot);
		}
		FreeViewport(Viewport);
		return Results;
	}

	/// <summary>
	/// Converts to 8-bit RGBA so the result has an alpha channel whatever the source format.
	/// </summary>
	public Texture AddAlphaChannel(Texture Texture) {
		var Image = Texture.GetData();
		Image.Convert(Image.Format.Rgba8);
		var Result = new ImageTexture();
		Result.CreateFromImage(Image);
		return Result;
	}

	public Texture[] AddAlphaChannel(Texture[] Textures) {
		var Result = new Texture[Textures.Length];
		for(int Index = 0; Index < Textures.Length; Index++) {
			Result[Index] = AddAlphaChannel(Textures[Index]);
		}
		return Result;
	}
}
