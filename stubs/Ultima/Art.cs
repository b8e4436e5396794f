// Stand-in for the Ultima SDK's Art (not served here): artidx.mul and art.mul, statics at index
// 0x4000 + id. A static is a 4-byte header, width and height, one ushort a row (the row's offset, in
// ushorts after this table), then each row as runs of (skipped pixels, run length, colours), ended
// by (0, 0).
using System.Drawing;
using System.IO;

namespace Ultima
{
    public static class Art
    {
        private static readonly MulFile Mul = new MulFile("artidx.mul", "art.mul");

        public static void Reload()
        {
            Mul.Reload();
        }

        public static void ReplaceStatic(int index, Bitmap bmp)
        {
            var pixels = MulFile.ReadPixels(bmp);
            using (var stream = new MemoryStream())
            using (var writer = new BinaryWriter(stream))
            {
                writer.Write(0);
                writer.Write((ushort)bmp.Width);
                writer.Write((ushort)bmp.Height);
                const int table = 8;
                writer.Write(new byte[bmp.Height * 2]);
                var dataStart = table + bmp.Height * 2;

                for (var y = 0; y < bmp.Height; y++)
                {
                    var rowStart = stream.Position;
                    stream.Position = table + y * 2;
                    writer.Write((ushort)((rowStart - dataStart) / 2));
                    stream.Position = rowStart;

                    var x = 0;
                    var runEnd = 0;
                    while (x < bmp.Width)
                    {
                        if (pixels[y * bmp.Width + x] == 0)
                        {
                            x++;
                            continue;
                        }

                        var run = 1;
                        while (x + run < bmp.Width && pixels[y * bmp.Width + x + run] != 0)
                        {
                            run++;
                        }

                        writer.Write((ushort)(x - runEnd));
                        writer.Write((ushort)run);
                        for (var i = 0; i < run; i++)
                        {
                            writer.Write((ushort)(pixels[y * bmp.Width + x + i] & 0x7FFF));
                        }

                        x += run;
                        runEnd = x;
                    }

                    writer.Write((ushort)0);
                    writer.Write((ushort)0);
                }

                writer.Flush();
                var entry = 0x4000 + index;
                Mul.Replace(entry, stream.ToArray(), Mul.Extra(entry));
            }
        }

        public static void Save(string path)
        {
            Mul.Save(path);
        }
    }
}
