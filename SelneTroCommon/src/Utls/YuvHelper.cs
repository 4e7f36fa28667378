/*
 * Turns raw packed YUYV (4:2:2) frames into 32-bit ARGB bitmaps. One loader picks the frame size
 * from an aspect ratio, builds the file name from it, reads the file and then deletes it. The
 * other loader reads a file of a given size and leaves it in place. Both decode through
 * ConvertYUYVToBitmap, which converts each pair of pixels with BT.601 fixed-point math.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace SelneTro.Common.Utls
{
    public class YuvHelper
    {

        /// <summary>
        /// YUV load
        /// </summary>
        /// <param name="yuyvFile"></param>
        /// <param name="ratioX"></param>
        /// <param name="ratioY"></param>
        /// <returns></returns>
        public static Bitmap LoadFromYuyvFile(string yuyvFile,int ratioX,int ratioY)
        {
            var size = GetProfileSize(ratioX,ratioY);

            // For ratio 9:16 and the base name "frame", the file read is frame_450_800.yuv.
            yuyvFile = string.Format("{0}_{1}_{2}.yuv", yuyvFile, size.Width, size.Height);

            if (!File.Exists(yuyvFile))
            {
                return null;
            }

            var yuyvData = File.ReadAllBytes(yuyvFile);

            // The file is deleted once its bytes are in memory, so a second load with the same
            // arguments returns null.
            File.Delete(yuyvFile);

            return ConvertYUYVToBitmap(yuyvData, size.Width, size.Height);
        }

        public static Bitmap LoadFromYuyvFile(string yuyvFile, Size size)
        {
			var yuyvData = File.ReadAllBytes(yuyvFile);

			return ConvertYUYVToBitmap(yuyvData, size.Width, size.Height);
		}

		/// <summary>
		/// 获取缩放图尺寸
		/// </summary>
		/// <param name="ratioX"></param>
		/// <param name="ratioY"></param>
		/// <returns></returns>
		private static Size GetProfileSize(int ratioX, int ratioY)
        {
            // The 9:16, 4:3 and 1:1 ratios have fixed sizes, and every other ratio falls back to
            // 800x450.
            if (ratioX == 9 && ratioY == 16)
            {
                return new Size(450, 800);
            }
            else if (ratioX == 4 && ratioY == 3)
            {
                return new Size(600, 450);
            }
            else if (ratioX == 1 && ratioY == 1)
            {
                return new Size(450, 450);
            }
            else
            {
                return new Size(800, 450);
            }

        }

        private static void Yuv2Rgb_601(int y, int u, int v, out int r, out int g, out int b)
        {
            // The coefficients are BT.601 limited-range factors scaled by 1024, and the shift by
            // 10 divides that scaling back out. For example, y=16 with u=v=128 gives 0 for all
            // three channels.
            r = (1192 * (y - 16) + 1634 * (v - 128)) >> 10;
            g = (1192 * (y - 16) - 832 * (v - 128) - 401 * (u - 128)) >> 10;
            b = (1192 * (y - 16) + 2066 * (u - 128)) >> 10;

            // Strongly saturated colours can fall outside 0..255, so each channel is clamped
            // before the byte cast.
            r = r < 0 ? 0 : r > 255 ? 255 : r;
            g = g < 0 ? 0 : g > 255 ? 255 : g;
            b = b < 0 ? 0 : b > 255 ? 255 : b;
        }

        private static unsafe Bitmap ConvertYUYVToBitmap(byte[] yuyvData, int width, int height)
        {
            var bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb);
            var bitmapData = bitmap.LockBits(new Rectangle(0, 0, width, height), ImageLockMode.WriteOnly, bitmap.PixelFormat);

            var scan0 = bitmapData.Scan0;
            var stride = bitmapData.Stride;
            var abStride = Math.Abs(stride);

            var data = (byte*)scan0;

            var y1=0;var u=0;var y2=0;var v=0   ;
            int r1,g1,b1;int r2,g2,b2;
            // Each group of four input bytes, Y0 U Y1 V, gives two pixels that share U and V. That
            // makes width*height/2 iterations, with the input supplying 2 bytes per pixel.
            var length = (width * height) / 2;
            var inputOffset = 0;
            // Output is written contiguously. This matches the locked rows because a 32-bit row is
            // exactly width*4 bytes with no padding.
            var outputOffset = 0;

            while (length-- > 0)
            {
				y1 = yuyvData[inputOffset+0];
				u = yuyvData[inputOffset+1];
				y2 = yuyvData[inputOffset + 2];
				v = yuyvData[inputOffset+3];

				Yuv2Rgb_601(y1, u, v, out r1,out g1,out b1);
				// The bytes go into memory in the order B, G, R, A, as Format32bppArgb stores
				// them, with alpha fully opaque.
				data[outputOffset + 3] = 255;
                data[outputOffset+0] = (byte)b1;
                data[outputOffset+1] = (byte)g1;
                data[outputOffset+2] = (byte)r1;

                Yuv2Rgb_601(y2, u, v, out r2, out g2, out b2);
                data[outputOffset+7] = 255;
                data[outputOffset + 4] = (byte)b2;
                data[outputOffset + 5] = (byte)g2;
                data[outputOffset + 6] = (byte)r2;

                inputOffset += 4;
                outputOffset += 8;
            }
            // Unlocking commits the written pixels to the bitmap before it is returned.
            bitmap.UnlockBits(bitmapData);
            return bitmap;
        }

        
    }
}
