/*
 * Copies a 16-bit ARGB1555 bitmap into a new bitmap of the same size, pixel by pixel, without
 * writing the source pixels that equal 0x8000 or 0xFFFF. Both bitmaps are locked for direct memory
 * access and unlocked before the copy is returned.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace VallaLia.Helpers
{
    public static class Utils
    {
        public static unsafe Bitmap ConvertBmp(Bitmap bmp)
        {
            // Locking with Format16bppArgb1555 has GDI+ supply the pixels in that format even when
            // the source is stored in another format.
            var bmpData = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format16bppArgb1555);

            var line = (ushort*)bmpData.Scan0;
            // Stride is measured in bytes, so shifting right by one turns it into a count of
            // 16-bit pixels, and line += delta moves down one row.
            var delta = bmpData.Stride >> 1;

            var bmpNew = new Bitmap(bmp.Width, bmp.Height, PixelFormat.Format16bppArgb1555);

            var dataNew = bmpNew.LockBits(new Rectangle(0, 0, bmpNew.Width, bmpNew.Height), ImageLockMode.WriteOnly, PixelFormat.Format16bppArgb1555);

            var lineNew = (ushort*)dataNew.Scan0;
            var deltaNew = dataNew.Stride >> 1;

            for (var y = 0; y < bmp.Height; ++y, line += delta, lineNew += deltaNew)
            {
                var cur = line;
                var curNew = lineNew;

                for (var x = 0; x < bmp.Width; ++x)
                {
                    // In ARGB1555, 0x8000 is opaque black and 0xFFFF is opaque white. These pixels
                    // are skipped, so the new bitmap keeps its initial value there.
                    if (cur[x] == 0x8000 || cur[x] == 0xFFFF) continue;
                    curNew[x] = cur[x];
                }
            }

            bmp.UnlockBits(bmpData);
            bmpNew.UnlockBits(dataNew);

            return bmpNew;
        }
    }
}
