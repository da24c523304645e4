// Stand-in for the Unity engine: only the members that src/BugReport.cs calls. The values a game
// or a device decides are settable statics with plain defaults; the renderer is not rebuilt, so a
// frame read back is blank. Texture2D keeps a real pixel array and encodes it to PNG for real,
// through the StbImageWriteSharp package.
using System;
using System.IO;
using StbImageWriteSharp;

namespace UnityEngine
{
	public static class Debug
	{
		public static void							Log(object message)
		{
			Console.WriteLine(message);
		}

		public static void							LogWarning(object message)
		{
			Console.WriteLine("Warning: " + message);
		}

		public static void							LogError(object message)
		{
			Console.WriteLine("Error: " + message);
		}
	}

	public enum RuntimePlatform
	{
		LinuxPlayer,
		IPhonePlayer
	}

	public static class Application
	{
		public static string						temporaryCachePath { get; set; } = Path.GetTempPath();
		public static string						productName { get; set; } = "Game";
		public static RuntimePlatform				platform { get; set; } = RuntimePlatform.LinuxPlayer;
	}

	public static class Screen
	{
		public static int							width { get; set; } = 640;
		public static int							height { get; set; } = 480;
	}

	public static class SystemInfo
	{
		public static bool							graphicsUVStartsAtTop { get; set; } = true;
	}

	public class WaitForEndOfFrame
	{
	}

	public struct Rect
	{
		public float								x, y, width, height;

		public										Rect(float x, float y, float width, float height)
		{
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}
	}

	public struct Color
	{
		public float								r, g, b, a;

		public										Color(float r, float g, float b, float a)
		{
			this.r = r;
			this.g = g;
			this.b = b;
			this.a = a;
		}
	}

	public enum TextureFormat
	{
		RGB24
	}

	public class Object
	{
		public static void							Destroy(Object obj)
		{
		}
	}

	public class GameObject : Object
	{
	}

	public class Texture : Object
	{
	}

	public class RenderTexture : Texture
	{
		public static RenderTexture					active { get; set; }

		public static RenderTexture					GetTemporary(int width, int height, int depthBuffer)
		{
			return new RenderTexture();
		}

		public static void							ReleaseTemporary(RenderTexture temp)
		{
		}
	}

	public static class Graphics
	{
		// No renderer here: the target stays blank.
		public static void							Blit(Texture source, RenderTexture dest)
		{
		}
	}

	public class Texture2D : Texture
	{
		private Color[,]							pixels;

		public										Texture2D(int width, int height, TextureFormat format, bool mipChain)
		{
			pixels = new Color[width, height];
		}

		// The frame read back is blank: the rectangle becomes opaque black.
		public void									ReadPixels(Rect source, int destX, int destY)
		{
			for (int y = 0; y < (int)source.height; y++)
			{
				for (int x = 0; x < (int)source.width; x++)
				{
					SetPixel(destX + x, destY + y, new Color(0f, 0f, 0f, 1f));
				}
			}
		}

		public Color								GetPixel(int x, int y)
		{
			return pixels[x, y];
		}

		public void									SetPixel(int x, int y, Color color)
		{
			pixels[x, y] = color;
		}

		public void									Apply()
		{
		}

		// y = 0 is the bottom row, as in Unity, and a PNG starts at the top.
		public byte[]								EncodeToPNG()
		{
			int width = pixels.GetLength(0);
			int height = pixels.GetLength(1);
			byte[] rgb = new byte[width * height * 3];
			int i = 0;
			for (int y = height - 1; y >= 0; y--)
			{
				for (int x = 0; x < width; x++)
				{
					rgb[i++] = (byte)(pixels[x, y].r * 255);
					rgb[i++] = (byte)(pixels[x, y].g * 255);
					rgb[i++] = (byte)(pixels[x, y].b * 255);
				}
			}
			var png = new MemoryStream();
			new ImageWriter().WritePng(rgb, width, height, ColorComponents.RedGreenBlue, png);
			return png.ToArray();
		}
	}
}

namespace UnityEngine.iOS
{
	public static class Device
	{
		public static string						systemVersion { get; set; } = "17.0";
	}
}
