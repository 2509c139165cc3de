/*
 * Parses one layer JSON object into a SpriteLayer holding a name, tags, sub-layers and animations.
 * Sub-layers and animations are built by their own generators, each given its array index. Errors
 * from this layer and from its children go out with a "Layer <name>" prefix. GenerateMeshName
 * defines the per-frame sprite name that SpriteGenerator registers and SpriteBehavior looks up.
 */
using System;
using System.Linq;
using Halak;

namespace ModManagement.Sprite
{
    public static class SpriteLayerGenerator
    {
        public static SpriteLayer Generate(JValue value, Action<string> logErrorMethod = null,
            Action<string> logInfoMethod = null)
        {
            // Declared before the local logger so the closure reads the name, which is assigned
            // before any message is logged.
            string name = null;

            void MyErrorLogMethod(string message)
            {
                logErrorMethod?.Invoke("Layer " + name + " " + message);
            }

            logInfoMethod?.Invoke("Generating layer: " + value.Serialize(2));
            var nameNode = value["name"];
            name = nameNode.ToUnescapedString("unknown name");
            
            var tagsNode = value["tags"];
            // Tag entries that are not strings become empty strings.
            var tags = tagsNode.Array().Select(x => x.ToUnescapedString("")).ToArray();

            var subLayersNode = value["subLayers"];
            var subLayers = new SpriteSubLayer[]{};
            if (subLayersNode == JValue.Null)
            {
                MyErrorLogMethod("is missing its subLayers node");
            }
            else
            {
                // Sub-layers get the prefixing error logger but the raw info logger, so their info
                // messages carry no layer name.
                subLayers = subLayersNode.Array().Select((x,i) => SpriteSubLayerGenerator.Generate(i, x, MyErrorLogMethod, logInfoMethod)).ToArray();

                if (subLayers.Length == 0)
                {
                    MyErrorLogMethod("has no subLayers");
                }
            }

            var animationsNode = value["animations"];
            // Stays empty when the node is missing; each sub-layer animator then has no clip to
            // start.
            var animations = new SpriteAnimation[]{};

            if (animationsNode == JValue.Null)
            {
                MyErrorLogMethod("is missing its animation node");
            }
            else
            {
                animations = animationsNode.Array().Select((x, i) => SpriteAnimationGenerator.Generate(i, x, MyErrorLogMethod, logInfoMethod)).ToArray();

                if (animations.Length == 0)
                {
                    MyErrorLogMethod("has no animations");
                }
            }

            return new SpriteLayer
            {
                name = name
                , tags = tags
                , subLayers = subLayers
                , animations = animations
            };
        }

        public static string GenerateMeshName(this SpriteLayer layer, string modelName, string animationName, int subLayer, int frame)
        {
            // For model "Knight", layer "body", animation "walk", sub-layer 1, frame 3 this gives
            // "Knight.body.walk.1.3".
            return $"{modelName}.{layer.name}.{animationName}.{subLayer}.{frame}";
        }
    }
}
