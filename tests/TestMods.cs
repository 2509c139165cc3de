using System;
using System.IO;

namespace ModManagement.Tests
{
    /// <summary>A mods folder made for one test, deleted with it.</summary>
    public sealed class TestMods : IDisposable
    {
        public readonly string path = Directory.CreateTempSubdirectory("mods").FullName;

        public string AddMod(string name)
        {
            return Directory.CreateDirectory(Path.Combine(path, name)).FullName;
        }

        /// <summary>The signature and IHDR chunk of a PNG of the given size.</summary>
        public static void WritePng(string file, int width, int height)
        {
            var bytes = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82 }.CopyTo(bytes, 0);
            BitConverter.GetBytes(width).CopyTo(bytes, 16);
            BitConverter.GetBytes(height).CopyTo(bytes, 20);
            Array.Reverse(bytes, 16, 4);
            Array.Reverse(bytes, 20, 4);
            File.WriteAllBytes(file, bytes);
        }

        public void Dispose()
        {
            Directory.Delete(path, true);
        }
    }
}
