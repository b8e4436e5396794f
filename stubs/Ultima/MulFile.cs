// Stand-in for the Ultima SDK (not served here): reads, patches and writes the client's
// index/data file pairs (*idx.mul with 12-byte entries: offset, length, extra).
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Runtime.InteropServices;

namespace Ultima
{
    public static class Files
    {
        internal static string MulPath { get; private set; }

        public static void SetMulPath(string path)
        {
            MulPath = path;
        }
    }

    internal class MulFile
    {
        private struct Entry
        {
            public int Offset;
            public int Length;
            public int Extra;
        }

        private readonly string _idxName;
        private readonly string _mulName;
        private readonly Dictionary<int, (byte[] Data, int Extra)> _replaced = new Dictionary<int, (byte[] Data, int Extra)>();
        private string _sourcePath;
        private Entry[] _entries = new Entry[0];

        internal MulFile(string idxName, string mulName)
        {
            _idxName = idxName;
            _mulName = mulName;
        }

        internal void Reload()
        {
            _sourcePath = Files.MulPath;
            _replaced.Clear();

            var idx = File.ReadAllBytes(Path.Combine(_sourcePath, _idxName));
            _entries = new Entry[idx.Length / 12];
            for (var i = 0; i < _entries.Length; i++)
            {
                _entries[i] = new Entry
                {
                    Offset = System.BitConverter.ToInt32(idx, i * 12),
                    Length = System.BitConverter.ToInt32(idx, i * 12 + 4),
                    Extra = System.BitConverter.ToInt32(idx, i * 12 + 8)
                };
            }
        }

        /// <summary>
        /// The entry's extra value before any replacement, or -1 past the end of the index
        /// </summary>
        internal int Extra(int index)
        {
            return index < _entries.Length ? _entries[index].Extra : -1;
        }

        internal void Replace(int index, byte[] data, int extra)
        {
            _replaced[index] = (data, extra);
        }

        /// <summary>
        /// Writes every entry to the idx and mul files in path: replaced entries from their new
        /// data, the others copied byte for byte from the files that Reload read.
        /// </summary>
        internal void Save(string path)
        {
            var count = _entries.Length;
            foreach (var index in _replaced.Keys)
            {
                count = System.Math.Max(count, index + 1);
            }

            using (var source = File.OpenRead(Path.Combine(_sourcePath, _mulName)))
            using (var idx = new BinaryWriter(File.Create(Path.Combine(path, _idxName))))
            using (var mul = new BinaryWriter(File.Create(Path.Combine(path, _mulName))))
            {
                for (var i = 0; i < count; i++)
                {
                    var entry = i < _entries.Length ? _entries[i] : new Entry { Offset = -1, Length = -1, Extra = -1 };
                    byte[] data = null;
                    if (_replaced.TryGetValue(i, out var replaced))
                    {
                        data = replaced.Data;
                        entry.Length = data.Length;
                        entry.Extra = replaced.Extra;
                    }
                    else if (entry.Offset >= 0 && entry.Length > 0)
                    {
                        data = new byte[entry.Length];
                        source.Seek(entry.Offset, SeekOrigin.Begin);
                        var read = 0;
                        while (read < data.Length)
                        {
                            var n = source.Read(data, read, data.Length - read);
                            if (n == 0)
                            {
                                throw new EndOfStreamException($"{_mulName} ends inside entry {i}");
                            }
                            read += n;
                        }
                    }

                    if (data != null)
                    {
                        entry.Offset = (int)mul.BaseStream.Position;
                        mul.Write(data);
                    }

                    idx.Write(entry.Offset);
                    idx.Write(entry.Length);
                    idx.Write(entry.Extra);
                }
            }
        }

        /// <summary>
        /// The bitmap's pixels, row by row, as 16-bit colours: 0 where transparent, otherwise
        /// 0x8000 with five bits each of red, green and blue.
        /// </summary>
        internal static ushort[] ReadPixels(Bitmap bmp)
        {
            var data = bmp.LockBits(new Rectangle(0, 0, bmp.Width, bmp.Height), ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
            var argb = new int[bmp.Width * bmp.Height];
            for (var y = 0; y < bmp.Height; y++)
            {
                Marshal.Copy(data.Scan0 + y * data.Stride, argb, y * bmp.Width, bmp.Width);
            }
            bmp.UnlockBits(data);

            var pixels = new ushort[argb.Length];
            for (var i = 0; i < argb.Length; i++)
            {
                var c = argb[i];
                if ((c >> 24 & 0xFF) >= 0x80)
                {
                    pixels[i] = (ushort)(0x8000 | (c >> 19 & 0x1F) << 10 | (c >> 11 & 0x1F) << 5 | (c >> 3 & 0x1F));
                }
            }
            return pixels;
        }
    }
}
