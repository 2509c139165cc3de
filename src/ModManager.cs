using System;

namespace ModManagement
{
    /// <summary>
    /// Pairs a mod name with the directory path it is read from.
    /// </summary>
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
}
