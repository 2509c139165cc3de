/*
 * Tests ModManager's discovery of mods and Mod's asset access against mod folders written to disk
 * by TestMods. One test follows a manager through external paths, both kinds of reload and
 * disposal. Another checks that texture settings reach the decoded texture. A third checks that
 * materials and sprites are kept by name and destroyed with the mod.
 */
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

namespace ModManagement.Tests
{
    public class ModTests
    {
        /// <summary>
        /// The names are sorted so that each assertion is independent of the order in which the
        /// manager lists its mods.
        /// </summary>
        private static string[] Names(IModManager manager) => manager.mods.Select(x => x.name).OrderBy(x => x).ToArray();

        [Fact]
        public void ModManagerLoadsOneModPerFolderAndExternalPath()
        {
            using var folder = new TestMods();
            using var external = new TestMods();
            folder.AddMod("a");
            folder.AddMod("b");
            var manager = new ModManager(folder.path, new ModManager.TextureSettings());
            Assert.Equal(new[] { "a", "b" }, Names(manager));

            // An external path adds a mod under the given Name, whatever the folder itself is
            // called.
            manager.SetExternalPaths(new[] { new ExternalModPath { Name = "ext", DirectoryPath = external.path } });
            Assert.Equal(new[] { "a", "b", "ext" }, Names(manager));
            Assert.True(manager.HasMod("ext"));
            Assert.False(manager.HasMod("c"));
            Assert.Null(manager.GetMod("c"));

            folder.AddMod("c");
            var a = manager.GetMod("a");
            // Folder c is created after the manager has scanned. Reload(false) rebuilds the mod
            // objects, so GetMod("a") returns a new instance, but c stays absent. Only Reload()
            // with its default argument picks c up.
            manager.Reload(false);
            Assert.Equal(new[] { "a", "b", "ext" }, Names(manager));
            Assert.NotSame(a, manager.GetMod("a"));
            manager.Reload();
            Assert.Equal(new[] { "a", "b", "c", "ext" }, Names(manager));
            Assert.Equal("c", manager.GetMod("c").name);

            // Disposing the manager must leave its mods list empty, not merely dispose each mod.
            manager.Dispose();
            Assert.Empty(manager.mods);
        }

        [Fact]
        public void ModReadsTextAndTexturesWithTheSettingsApplied()
        {
            using var folder = new TestMods();
            var dir = folder.AddMod("m");
            File.WriteAllText(Path.Combine(dir, "hero.json"), "{\"type\": \"sprite\"}");
            // A 64 by 32 PNG with mip maps gives 1 + log2(64) = 7 levels, and useCompression turns
            // the format to DXT5.
            TestMods.WritePng(Path.Combine(dir, "body.png"), 64, 32);
            File.WriteAllText(Path.Combine(dir, "broken.png"), "not a png");

            var settings = new ModManager.TextureSettings
            {
                useMipMaps = true, filterMode = FilterMode.Point, wrapMode = TextureWrapMode.Clamp, useCompression = true
            };
            var mod = new ModManager(folder.path, settings).GetMod("m");
            Assert.Equal("{\"type\": \"sprite\"}", mod.LoadText(".json", "hero"));
            Assert.True(mod.HasTexture("body"));
            // hero exists only as hero.json, and HasTexture looks only for a .png file.
            Assert.False(mod.HasTexture("hero"));

            var texture = mod.LoadTexture("body");
            Assert.Equal((64, 32), (texture.width, texture.height));
            Assert.Equal(FilterMode.Point, texture.filterMode);
            Assert.Equal(TextureWrapMode.Clamp, texture.wrapMode);
            Assert.Equal(TextureFormat.DXT5, texture.format);
            Assert.Equal(7, texture.mipmapCount);
            Assert.Same(texture, mod.LoadTexture("body"));

            // Without mip maps or compression the texture stays uncompressed with one level; data
            // that is no PNG leaves the placeholder size.
            var plain = new ModManager(folder.path, new ModManager.TextureSettings()).GetMod("m");
            var placeholder = plain.LoadTexture("broken");
            // The test expects a 2 by 2 RGBA32 texture with one mip level when LoadImage rejects
            // the data.
            Assert.Equal((TextureFormat.RGBA32, 1, 2, 2), (placeholder.format, placeholder.mipmapCount, placeholder.width, placeholder.height));
        }

        [Fact]
        public void ModKeepsMaterialsAndSpritesByName()
        {
            using var folder = new TestMods();
            TestMods.WritePng(Path.Combine(folder.AddMod("m"), "body.png"), 8, 8);
            var mod = new ModManager(folder.path, new ModManager.TextureSettings()).GetMod("m");
            var material = new Material();
            var sprite = UnityEngine.Sprite.Create(mod.LoadTexture("body"), new Rect(0, 0, 8, 8), new Vector2(0.5f, 0f), 16);

            Assert.False(mod.HasMaterial("default.body"));
            Assert.Null(mod.LoadMaterial("default.body"));
            Assert.Null(mod.LoadSprite("hero.body.walk.0.0"));
            mod.AddMaterial(material, "default.body");
            mod.AddSprite(sprite, "hero.body.walk.0.0");
            Assert.True(mod.HasMaterial("default.body"));
            Assert.Same(material, mod.LoadMaterial("default.body"));
            Assert.Same(sprite, mod.LoadSprite("hero.body.walk.0.0"));

            // Dispose destroys even the material and sprite the test created itself. Assert.True(x
            // == null) is used rather than Assert.Null because only the overloaded == treats a
            // destroyed object as null.
            mod.Dispose();
            Assert.True(material == null);
            Assert.True(sprite == null);
            Assert.False(mod.HasMaterial("default.body"));
            Assert.Null(mod.LoadSprite("hero.body.walk.0.0"));
        }
    }
}
