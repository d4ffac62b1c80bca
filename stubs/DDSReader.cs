// Stand-in for the DDSReader library: turns a .dds save thumbnail into a Bitmap, handing the decoding to Pfim.
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace LostAlphaConfigurator.Readers
{
    public static class DDSReader
    {
        public static Bitmap ToBitmap(byte[] p_data)
        {
            using (var l_image = Pfim.Pfim.FromStream(new MemoryStream(p_data)))
            {
                PixelFormat l_format;
                switch (l_image.Format)
                {
                    case Pfim.ImageFormat.Rgba32:
                        l_format = PixelFormat.Format32bppArgb;
                        break;
                    case Pfim.ImageFormat.Rgb24:
                        l_format = PixelFormat.Format24bppRgb;
                        break;
                    default:
                        throw new NotSupportedException($"DDS format {l_image.Format}");
                }

                var l_bitmap = new Bitmap(l_image.Width, l_image.Height, l_format);
                var l_bits = l_bitmap.LockBits(new Rectangle(0, 0, l_image.Width, l_image.Height), ImageLockMode.WriteOnly, l_format);
                for (var l_row = 0; l_row < l_image.Height; l_row++)
                {
                    Marshal.Copy(l_image.Data, l_row * l_image.Stride, l_bits.Scan0 + l_row * l_bits.Stride, Math.Min(l_image.Stride, l_bits.Stride));
                }

                l_bitmap.UnlockBits(l_bits);
                return l_bitmap;
            }
        }
    }
}
