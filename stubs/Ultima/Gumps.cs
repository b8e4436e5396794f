// Stand-in for the Ultima SDK's Gumps (not served here): gumpidx.mul and gumpart.mul. A gump is a
// table of one int a row (the row's offset, in ints from the gump's start), then each row as runs of
// (colour, length) ushorts, colour 0 being transparent. The index's extra is width << 16 | height.
using System.Drawing;
using System.IO;

namespace Ultima
{
    public static class Gumps
    {
        private static readonly MulFile Mul = new MulFile("gumpidx.mul", "gumpart.mul");

        public static void Reload()
        {
            Mul.Reload();
        }

        public static void ReplaceGump(int index, Bitmap bmp)
        {
            var pixels = MulFile.ReadPixels(bmp);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(new byte[bmp.Height * 4]);
                for (var y = 0; y < bmp.Height; y++)
                {
                    var rowStart = stream.Position;
                    stream.Position = y * 4;
                    writer.Write((int)(rowStart / 4));
                    stream.Position = rowStart;

                    var x = 0;
                    while (x < bmp.Width)
                    {
                        var color = pixels[y * bmp.Width + x];
                        var run = 1;
                        while (x + run < bmp.Width && pixels[y * bmp.Width + x + run] == color)
                        {
                            run++;
                        }

                        writer.Write((ushort)(color & 0x7FFF));
                        writer.Write((ushort)run);
                        x += run;
                    }
                }

                writer.Flush();
                Mul.Replace(index, stream.ToArray(), bmp.Width << 16 | bmp.Height);
            }
        }

        public static void Save(string path)
        {
            Mul.Save(path);
        }
    }
}
