/*
 * Keeps the current set of mods, built from each sub-folder of a mods folder plus a
 * caller-supplied list of extra name/path pairs. Every reload builds the whole set anew. The
 * constructor stores the folder and texture settings and then reloads, so the folder is scanned
 * during construction. SetExternalPaths swaps the extra list and rebuilds without scanning the
 * folder again. Name lookups walk the current array with exact, case-sensitive string comparison.
 * Dispose disposes each mod and leaves an empty array.
 */
using System;
using System.IO;
using System.Linq;
using UnityEngine;

namespace ModManagement
{
    public struct ExternalModPath
    {
        public string Name;
        public string DirectoryPath;
    }

    public interface IModManager : IDisposable
    {
        void Reload(bool reloadDirectory = true);
        IMod[] mods { get; }
        bool HasMod(string name);
        IMod GetMod(string name);
        void SetExternalPaths(ExternalModPath[] externalPaths);
    }

    /// <summary>
    /// Loads one Mod per sub-folder of the mods folder, named after the folder, and one per
    /// ExternalModPath.
    /// </summary>
    public class ModManager : IModManager
    {
        public struct TextureSettings
        {
            public bool useMipMaps;
            public FilterMode filterMode;
            public TextureWrapMode wrapMode;
            public bool useCompression;
        }

        private readonly string _modsDirectory;
        private readonly TextureSettings _textureSettings;
        /// <summary>
        /// Caches the last folder scan so that Reload(false) can rebuild from it; it stays empty
        /// until the first scan.
        /// </summary>
        private ExternalModPath[] _directoryPaths = new ExternalModPath[0];
        private ExternalModPath[] _externalPaths = new ExternalModPath[0];

        public ModManager(string modsDirectory, TextureSettings textureSettings)
        {
            _modsDirectory = modsDirectory;
            _textureSettings = textureSettings;
            // Runs last, after both fields are set, because Reload reads them both.
            Reload();
        }

        public IMod[] mods { get; private set; } = new IMod[0];

        /// <summary>
        /// Scans the mods folder again when reloadDirectory is set; either way every mod is built
        /// anew and the old ones are disposed.
        /// </summary>
        public void Reload(bool reloadDirectory = true)
        {
            if (reloadDirectory)
            {
                // Path.GetFileName takes the last segment of each sub-folder path, so
                // "mods/Knights" gives a mod named "Knights".
                _directoryPaths = Directory.GetDirectories(_modsDirectory)
                    .Select(x => new ExternalModPath { Name = Path.GetFileName(x), DirectoryPath = x }).ToArray();
            }

            // Old mods are disposed and the array is emptied before the new ones are built, so if
            // building a Mod throws, mods is left empty.
            Dispose();
            // Folder mods come before external ones, and duplicate names are all kept; HasMod and
            // GetMod match the first, so a folder mod shadows an external mod with the same name.
            mods = _directoryPaths.Concat(_externalPaths)
                .Select(x => (IMod)new Mod(x.Name, x.DirectoryPath, _textureSettings)).ToArray();
        }

        public bool HasMod(string name)
        {
            return mods.Any(x => x.name == name);
        }

        public IMod GetMod(string name)
        {
            // Returns null when no mod has the name.
            return mods.FirstOrDefault(x => x.name == name);
        }

        public void SetExternalPaths(ExternalModPath[] externalPaths)
        {
            // The caller's array is stored as given, not copied.
            _externalPaths = externalPaths;
            Reload(false);
        }

        public void Dispose()
        {
            foreach (var mod in mods)
            {
                mod.Dispose();
            }

            mods = new IMod[0];
        }
    }
}
