/*
 * Turns one sub-layer JSON object into a SpriteSubLayer with a texture name, a material name and
 * tags. A missing texture becomes "unknown" and is logged as an error. A missing material becomes
 * "default", which GenerateMaterials treats as the caller's default material, and is only logged
 * as info.
 */
using System;
using Halak;
using System.Linq;

namespace ModManagement.Sprite
{
    public static class SpriteSubLayerGenerator
    {
        public static SpriteSubLayer Generate(int index, JValue value, Action<string> logErrorMethod = null, Action<string> logInfoMethod = null)
        {
            void MyErrorLogMethod(string message)
            {
                // Sub-layer messages carry the index, for example ", SubLayer 0 is missing its
                // texture node", ahead of the layer's own prefix.
                logErrorMethod?.Invoke($", SubLayer {index} {message}");
            }

            logInfoMethod?.Invoke("Generating subLayer: " + value.Serialize(2));

            var textureNode = value["texture"];
            var texture = textureNode.ToUnescapedString("unknown");
            if (textureNode == JValue.Null)
            {
                MyErrorLogMethod("is missing its texture node");                
            }

            var materialNode = value["material"];
            var material = materialNode.ToUnescapedString("default");
            if (materialNode == JValue.Null)
            {
                logInfoMethod?.Invoke("is missing its material node and will revert to default");
            }

            var tagsNode = value["tags"];
            // Tag entries that are not strings become empty strings.
            var tags = tagsNode.Array().Select(x => x.ToUnescapedString("")).ToArray();
            
            return new SpriteSubLayer
            {
                material = material,
                texture = texture,
                tags = tags
            };
        }
    }
}
