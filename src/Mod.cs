/*
 * Defines the asset access that sprite generation uses for one mod, and a folder-backed
 * implementation of it. Text and PNG textures are read from files named name plus extension
 * directly under the mod's directory. Textures are decoded through Utilities.LoadTexture with the
 * manager's texture settings and cached by name. Materials and sprites exist only after a caller
 * adds them. Dispose destroys every cached or added asset and empties all three caches, so the mod
 * owns whatever it is given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using ModManagement.Internal;
using UnityEngine;

namespace ModManagement
{
    public interface IMod : IDisposable
    {
        string name { get; }
        string LoadText(string extension, string name);
        bool HasTexture(string name);
        Texture2D LoadTexture(string name);
        bool HasMaterial(string name);
        Material LoadMaterial(string name);
        void AddMaterial(Material material, string name);
        void AddSprite(UnityEngine.Sprite sprite, string name);
        UnityEngine.Sprite LoadSprite(string name);
    }

    /// <summary>
    /// One mod folder. Textures are decoded once and handed back from then on; materials and
    /// sprites are kept by the name they are added under.
    /// </summary>
    public class Mod : IMod
    {
        /// <summary>
        /// The caches use the default case-sensitive dictionary comparer, so "Body" and "body" are
        /// separate entries; added assets are keyed by whatever full name the caller chose, such as
        /// "default.body".
        /// </summary>
        private readonly string _directoryPath;
        private readonly ModManager.TextureSettings _textureSettings;
        private readonly Dictionary<string, Texture2D> _textures = new Dictionary<string, Texture2D>();
        private readonly Dictionary<string, Material> _materials = new Dictionary<string, Material>();
        private readonly Dictionary<string, UnityEngine.Sprite> _sprites = new Dictionary<string, UnityEngine.Sprite>();

        public Mod(string name, string directoryPath, ModManager.TextureSettings textureSettings)
        {
            this.name = name;
            _directoryPath = directoryPath;
            _textureSettings = textureSettings;
        }

        public string name { get; }

        public string LoadText(string extension, string name)
        {
            return Utilities.LoadTextFile(File.ReadAllBytes(Path.Combine(_directoryPath, name + extension)));
        }

        /// <summary>
        /// Checks only the disk, not the cache, and only for a .png file, so a name that exists
        /// only as a JSON file gives false.
        /// </summary>
        public bool HasTexture(string name)
        {
            return File.Exists(TexturePath(name));
        }

        private string TexturePath(string name)
        {
            return Path.Combine(_directoryPath, name + ".png");
        }

        /// <summary>
        /// A texture is cached only after the read and decode return, so a missing file throws from
        /// File.ReadAllBytes and leaves nothing cached; a second call with the same name returns
        /// the same instance without reading the disk.
        /// </summary>
        public Texture2D LoadTexture(string name)
        {
            if (!_textures.TryGetValue(name, out var texture))
            {
                texture = Utilities.LoadTexture(File.ReadAllBytes(TexturePath(name)), _textureSettings);
                _textures.Add(name, texture);
            }

            return texture;
        }

        public bool HasMaterial(string name)
        {
            return _materials.ContainsKey(name);
        }

        public Material LoadMaterial(string name)
        {
            return _materials.GetValueOrDefault(name);
        }

        /// <summary>
        /// An entry already held under this name is replaced without being destroyed, so Dispose
        /// later destroys only the newest one.
        /// </summary>
        public void AddMaterial(Material material, string name)
        {
            _materials[name] = material;
        }

        public void AddSprite(UnityEngine.Sprite sprite, string name)
        {
            _sprites[name] = sprite;
        }

        public UnityEngine.Sprite LoadSprite(string name)
        {
            return _sprites.GetValueOrDefault(name);
        }

        /// <summary>
        /// Caller-added materials and sprites are destroyed along with loaded textures; after the
        /// clears, LoadMaterial and LoadSprite return null and LoadTexture reads the file again.
        /// </summary>
        public void Dispose()
        {
            foreach (var asset in _textures.Values.Concat<UnityEngine.Object>(_materials.Values).Concat(_sprites.Values))
            {
                UnityEngine.Object.Destroy(asset);
            }

            _textures.Clear();
            _materials.Clear();
            _sprites.Clear();
        }
    }
}
