// Stand-in for the Godot 3 engine (C# API), written from the game's calls: images in RGBA8,
// textures, PNG loading (StbImageSharp) and GD.Load of res:// files. Not the engine itself.
using System;
using System.Collections.Generic;
using System.IO;

namespace Godot
{
    public class Image : Resource
    {
        public enum Format { L8, La8, R8, Rg8, Rgb8, Rgba8 }

        int Width, Height;
        byte[] Data = new byte[0];
        Format ImageFormat = Format.Rgba8;

        public void Create(int Width, int Height, bool UseMipmaps, Format Format)
        {
            this.Width = Width;
            this.Height = Height;
            ImageFormat = Format;
            // Four bytes per pixel whatever the format, and UseMipmaps is ignored; Godot sizes the
            // data by format and builds mipmaps when asked.
            Data = new byte[Width * Height * 4];
        }

        internal void CreateFromRgba(int Width, int Height, byte[] Rgba)
        {
            Create(Width, Height, false, Format.Rgba8);
            Array.Copy(Rgba, Data, Data.Length);
        }

        internal Image Copy()
        {
            var Result = new Image();
            Result.CreateFromRgba(Width, Height, Data);
            Result.ImageFormat = ImageFormat;
            return Result;
        }

        public int GetWidth() { return Width; }
        public int GetHeight() { return Height; }
        public Format GetFormat() { return ImageFormat; }
        /// <summary>
        /// Both do nothing in this stub, so pixel access works on an unlocked image; Godot 3
        /// reports an error for that.
        /// </summary>
        public void Lock() { }
        public void Unlock() { }
        /// <summary>
        /// Only the format tag changes and the bytes stay RGBA8, whereas Godot converts the pixel
        /// data.
        /// </summary>
        public void Convert(Format NewFormat) { ImageFormat = NewFormat; }

        public Color GetPixel(int X, int Y)
        {
            int i = (Y * Width + X) * 4;
            return new Color(Data[i] / 255f, Data[i + 1] / 255f, Data[i + 2] / 255f, Data[i + 3] / 255f);
        }

        public void SetPixel(int X, int Y, Color Color)
        {
            int i = (Y * Width + X) * 4;
            Data[i] = ToByte(Color.r);
            Data[i + 1] = ToByte(Color.g);
            Data[i + 2] = ToByte(Color.b);
            Data[i + 3] = ToByte(Color.a);
        }

        static byte ToByte(float Value) { return (byte)Math.Round(Math.Clamp(Value, 0f, 1f) * 255f); }

        public void FlipX()
        {
            var Old = Copy();
            for (int Y = 0; Y < Height; Y++)
                for (int X = 0; X < Width; X++) SetPixel(X, Y, Old.GetPixel(Width - 1 - X, Y));
        }

        public void FlipY()
        {
            var Old = Copy();
            for (int Y = 0; Y < Height; Y++)
                for (int X = 0; X < Width; X++) SetPixel(X, Y, Old.GetPixel(X, Height - 1 - Y));
        }

        /// <summary>
        /// Copies the source rectangle to Dst, replacing pixels; parts outside either image are
        /// skipped.
        /// </summary>
        public void BlitRect(Image Src, Rect2 SrcRect, Vector2 Dst) { CopyRect(Src, SrcRect, Dst, false); }

        /// <summary>
        /// Alpha-blends the source rectangle over this image at Dst.
        /// </summary>
        public void BlendRect(Image Src, Rect2 SrcRect, Vector2 Dst) { CopyRect(Src, SrcRect, Dst, true); }

        void CopyRect(Image Src, Rect2 SrcRect, Vector2 Dst, bool Blend)
        {
            int SX = (int)SrcRect.Position.x, SY = (int)SrcRect.Position.y;
            int W = (int)SrcRect.Size.x, H = (int)SrcRect.Size.y;
            int DX = (int)Dst.x, DY = (int)Dst.y;
            for (int Y = 0; Y < H; Y++)
            {
                for (int X = 0; X < W; X++)
                {
                    int FromX = SX + X, FromY = SY + Y, ToX = DX + X, ToY = DY + Y;
                    if (FromX < 0 || FromY < 0 || FromX >= Src.Width || FromY >= Src.Height) continue;
                    if (ToX < 0 || ToY < 0 || ToX >= Width || ToY >= Height) continue;
                    var Color = Src.GetPixel(FromX, FromY);
                    if (Blend) Color = GetPixel(ToX, ToY).Blend(Color);
                    SetPixel(ToX, ToY, Color);
                }
            }
        }

        public Error Load(string Path)
        {
            string File = GD.GlobalizePath(Path);
            if (!System.IO.File.Exists(File)) return Error.Failed;
            using (var Stream = System.IO.File.OpenRead(File))
            {
                var Result = StbImageSharp.ImageResult.FromStream(Stream, StbImageSharp.ColorComponents.RedGreenBlueAlpha);
                CreateFromRgba(Result.Width, Result.Height, Result.Data);
            }
            return Error.Ok;
        }
    }

    public class Texture : Resource
    {
        public virtual Image GetData() { return null; }
    }

    public class ImageTexture : Texture
    {
        Image Image;

        /// <summary>
        /// Flags are ignored in this stub; Godot applies them to the texture.
        /// </summary>
        public void CreateFromImage(Image Image, uint Flags = 7) { this.Image = Image.Copy(); }

        /// <summary>
        /// Returns a copy, as reading a texture back from the engine does.
        /// </summary>
        public override Image GetData() { return Image?.Copy(); }
    }

    public static partial class GD
    {
        static readonly Dictionary<string, Resource> Cache = new Dictionary<string, Resource>();

        /// <summary>
        /// The folder res:// points at: the nearest folder above the program holding Graphics/.
        /// </summary>
        public static string ResourceRoot = FindResourceRoot();

        static string FindResourceRoot()
        {
            for (var Dir = new DirectoryInfo(AppContext.BaseDirectory); Dir != null; Dir = Dir.Parent)
                if (Directory.Exists(System.IO.Path.Combine(Dir.FullName, "Graphics"))) return Dir.FullName;
            return Directory.GetCurrentDirectory();
        }

        internal static string GlobalizePath(string Path)
        {
            if (Path.StartsWith("res://")) return System.IO.Path.Combine(ResourceRoot, Path.Substring(6));
            if (Path.StartsWith("user://")) return System.IO.Path.Combine(OS.GetUserDataDir(), Path.Substring(7));
            return Path;
        }

        public static Resource Load(string Path) { return Load<Resource>(Path); }

        /// <summary>
        /// Loads .png as a texture or image, .mp3/.ogg as an audio stream and .tres as a theme;
        /// a missing file gives null and an error print.
        /// </summary>
        public static T Load<T>(string Path) where T : class
        {
            // The key holds the requested type as well as the path, so one file loaded as Image
            // and as a texture gives two objects; Godot caches by path alone.
            string Key = typeof(T).Name + ":" + Path;
            if (Cache.TryGetValue(Key, out var Cached)) return Cached as T;
            string File = GlobalizePath(Path);
            if (!System.IO.File.Exists(File))
            {
                PrintErr("Cannot load resource: " + Path);
                return null;
            }
            Resource Result;
            // The result depends only on the extension: audio files and .tres files become empty
            // objects here, where Godot parses their contents.
            string Extension = System.IO.Path.GetExtension(File).ToLowerInvariant();
            if (Extension == ".png")
            {
                var Image = new Image();
                Image.Load(Path);
                if (typeof(T) == typeof(Image)) Result = Image;
                else
                {
                    var Texture = new ImageTexture();
                    Texture.CreateFromImage(Image);
                    Result = Texture;
                }
            }
            else if (Extension == ".mp3" || Extension == ".ogg" || Extension == ".wav") Result = new AudioStream();
            else if (Extension == ".tres") Result = new Theme();
            else Result = new Resource();
            Cache[Key] = Result;
            return Result as T;
        }
    }
}
