// Stand-in for the Windows Runtime's Windows.Graphics.Imaging: encodes BGRA pixels as a JPEG with System.Drawing.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace Windows.Graphics.Imaging
{
	public enum BitmapPixelFormat { Bgra8 }
	public enum BitmapAlphaMode { Ignore }

	public sealed class BitmapEncoder
	{
		public static readonly Guid JpegEncoderId = new Guid("3d5a4b8e-0c61-4f1e-9a27-5b0c2f7e6d11");

		private readonly Stream stream;
		private Bitmap bitmap;

		private BitmapEncoder(Stream stream)
		{
			this.stream = stream;
		}

		// This stand-in encodes JPEG only.
		public static Task<BitmapEncoder> CreateAsync(Guid encoderId, IRandomAccessStream stream)
		{
			return Task.FromResult(new BitmapEncoder(stream.AsStream()));
		}

		// The alpha byte of each BGRA pixel is ignored.
		public void SetPixelData(BitmapPixelFormat pixelFormat, BitmapAlphaMode alphaMode, uint width, uint height, double dpiX, double dpiY, byte[] pixels)
		{
			bitmap = new Bitmap((int)width, (int)height, PixelFormat.Format32bppRgb);
			bitmap.SetResolution((float)dpiX, (float)dpiY);
			BitmapData data = bitmap.LockBits(new Rectangle(0, 0, (int)width, (int)height), ImageLockMode.WriteOnly, PixelFormat.Format32bppRgb);
			for(int row = 0; row < height; row++)
				Marshal.Copy(pixels, row * (int)width * 4, data.Scan0 + row * data.Stride, (int)width * 4);
			bitmap.UnlockBits(data);
		}

		/// <summary>
		/// Writes the whole JPEG at once and returns an already completed Task, whereas the Windows
		/// encoder's FlushAsync runs asynchronously.
		/// </summary>
		public Task FlushAsync()
		{
			bitmap.Save(stream, ImageFormat.Jpeg);
			stream.Flush();
			return Task.CompletedTask;
		}
	}
}
