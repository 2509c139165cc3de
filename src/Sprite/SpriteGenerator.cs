/*
 * Turns a mod's sprite JSON into a ready game object in four steps. It parses the text into a
 * Sprite through SpriteLayerGenerator. It then registers a textured material for each sub-layer
 * and a Unity sprite for each frame of each sub-layer with the mod. Last, it creates a
 * SpriteBehavior whose Setup loads those materials and sprites back from the mod by name. That
 * order is required, because Setup looks up names the two generate steps add. Missing nodes are
 * logged as warnings prefixed with the mod and sprite names, and defaults are used.
 */
using System;
using System.Linq;
using Halak;
using UnityEngine;

namespace ModManagement.Sprite
{
    public static class SpriteGenerator
    {
        public static ISpriteBehavior Generate(IMod mod, string spriteName, Material defaultMaterial,
            float pixelsPerUnit, bool logErrors = true, bool logInfo = false)
        {
            void MyErrorLogMethod(string message)
            {
                if (logErrors)
                {
                    Debug.LogWarning($"Mod {mod.name}, Sprite {spriteName} {message}");
                }
            }

            void MyInfoLogMethod(string message)
            {
                if (logInfo)
                {
                    Debug.Log($"Mod {mod.name}, Sprite {spriteName} {message}");
                }
            }
            
            var jsonObject = JValue.Parse(mod.LoadText(".json", spriteName));

            var typeNode = jsonObject["type"];
            var type = typeNode.ToUnescapedString("unknown");

            // The fallback "unknown" is already in type; this only reports the missing node.
            if(typeNode == JValue.Null) MyErrorLogMethod("is missing its type node");

            var versionNode = jsonObject["version"];
            var version = versionNode.ToUnescapedString("unknown");
            
            if(versionNode == JValue.Null) MyErrorLogMethod("is missing its version node");

            var scaleNode = jsonObject["scale"];
            var scale = scaleNode.ToSingle(1f);

            var layersNode = jsonObject["layers"];
            // With no layers the behavior still gets built, with only its empty container.
            var layers = new SpriteLayer[]{};
            if (layersNode == JValue.Null)
            {
                MyErrorLogMethod("is missing its layers node");
            }
            else
            {
                // The warning logger is passed down so nested prefixes build up: a sub-layer
                // missing its texture logs "Mod M, Sprite S Layer body , SubLayer 0 is missing its
                // texture node".
                layers = layersNode.Array().Select(x => SpriteLayerGenerator.Generate(x, MyErrorLogMethod, MyInfoLogMethod)).ToArray();

                if (layers.Length == 0)
                {
                    MyErrorLogMethod("has no layers");
                }
            }
            
            var sprite = new Sprite
            {
                type = type,
                version = version,
                name = spriteName,
                scale = scale,
                layers = layers,
            };

            // Materials and frame sprites must be in the mod before Setup below loads them by
            // name.
            GenerateMaterials(mod, sprite, defaultMaterial, MyErrorLogMethod, MyInfoLogMethod);
            GenerateMeshes(mod, sprite, pixelsPerUnit, MyErrorLogMethod, MyInfoLogMethod);

            // The new object is unnamed at first; Setup gives it the sprite's name.
            var behavior = new GameObject().AddComponent<SpriteBehavior>();
            behavior.Setup(mod, sprite);
            return behavior;
        }
        
        private static void GenerateMaterials(IMod mod, Sprite sprite, Material defaultMaterial, 
            Action<string> logErrorMethod = null, Action<string> logInfoMethod = null)
        {
            foreach (var layer in sprite.layers)
            {
                foreach (var subLayer in layer.subLayers)
                {
                    //get the material to base our new material on
                    var materialBase = defaultMaterial;
                    // An empty material or "default" in any letter case uses the caller's default
                    // material as the base.
                    if (!string.IsNullOrEmpty(subLayer.material) && subLayer.material.ToLower() != "default")
                    {
                        //custom materials will need to be loaded; start by loading the correct file
                        if (!mod.HasMaterial(subLayer.material))
                        {
                            logErrorMethod?.Invoke("does not contain a default material called " + subLayer.material);
                        }

                        materialBase = mod.LoadMaterial(subLayer.material);
                    }

                    if (!mod.HasTexture(subLayer.texture))
                    {
                        logErrorMethod?.Invoke("does not contain a texture called " + subLayer.texture);
                    }

                    // Unity's Instantiate makes a new Material, so setting mainTexture below
                    // leaves the base material unchanged for other sub-layers.
                    var material = UnityEngine.Object.Instantiate(materialBase);
                    // For example material "default" and texture "knight" give "default.knight",
                    // the name SpriteBehavior.CreateSubLayer loads.
                    material.name = subLayer.material + "." + subLayer.texture; // change their material index to include texture name so we can find them later
                    material.mainTexture = mod.LoadTexture(subLayer.texture);

                    mod.AddMaterial(material, material.name);
                }
            }
        }
        
        private static void GenerateMeshes(IMod mod, Sprite sprite, float pixelsPerUnit, Action<string> logErrorMethod = null, Action<string> logInfoMethod = null)
        {
            foreach (var layer in sprite.layers)
            {
                for (var subLayerIndex = 0; subLayerIndex < layer.subLayers.Length; subLayerIndex++)
                {
                    var subLayer = layer.subLayers[subLayerIndex];
                    if (!mod.HasTexture(subLayer.texture))
                    {
                        logErrorMethod?.Invoke("does not contain a texture called " + subLayer.texture);
                    }

                    var texture = mod.LoadTexture(subLayer.texture);
                    foreach (var anim in layer.animations)
                    {
                        for (var j = 0; j < anim.frames.Length; j++)
                        {
                            var frame = anim.frames[j];
                            // uv.y is measured from the top of the texture down to the frame's
                            // bottom edge and is turned into Unity's bottom-up rect y. With height
                            // 256 and uv (0, 64, 32, 64), the Rect is (0, 192, 32, 64). The pivot
                            // is bottom-centre.
                            var frameSprite = UnityEngine.Sprite.Create(texture, new Rect(frame.uv.x, texture.height - frame.uv.y, frame.uv.z, frame.uv.w), new Vector2(0.5f, 0f), pixelsPerUnit);
                            // Registered under the same "sprite.layer.anim.subLayer.frame" name
                            // that SpriteBehavior.CreateLayer loads.
                            mod.AddSprite(frameSprite, layer.GenerateMeshName(sprite.name, anim.name, subLayerIndex, j));
                        }
                    }
                }
            }
        }
        
        public static UnityEngine.Sprite ConvertTextureToSprite(Texture2D texture, int pixelsPerUnit)
        {
            // A null texture gives a 0 by 0 rectangle.
            float spriteWidth = texture != null ? texture.width : 0;
            float spriteHeight = texture != null ? texture.height : 0;

            // Covers the whole texture with a centred pivot, unlike the bottom-centre pivot used
            // for frame sprites.
            return UnityEngine.Sprite.Create(texture, new Rect(0, 0, spriteWidth, spriteHeight), new Vector2(0.5f, 0.5f), pixelsPerUnit);
        }
    }
}
