/*
 * Turns one JSON frame object into a SpriteFrame holding a rate, a pixel uv rectangle and an
 * optional trigger name. Missing or malformed parts are logged through the given callback and
 * replaced by defaults, so a bad frame still yields a value.
 */
using System;
using System.Linq;
using Halak;
using Unity.Mathematics;

namespace ModManagement.Sprite
{
    public static class SpriteFrameGenerator
    {
        public static SpriteFrame Generate(int index, JValue value, Action<string> logErrorMethod = null, Action<string> logInfoMethod = null)
        {
            void MyErrorLogMethod(string message)
            {
                // Frame messages are prefixed with the frame index, for example ", Frame 2 missing
                // its uv node", for the caller's logger to extend.
                logErrorMethod?.Invoke($", Frame {index} {message}");
            }

            logInfoMethod?.Invoke("Generating frame: " + value.Serialize(2));
            var rateNode = value["rate"];
            var rate = rateNode.ToSingle(1f);

            var uvNode = value["uv"];
            var uv = int4.zero;
            if (uvNode == JValue.Null)
            {
                MyErrorLogMethod("missing its uv node");
            }
            else
            {
                // Entries that do not convert become 0. For [0, 64, 32] the count check fails and
                // uv stays (0, 0, 0, 0).
                var uvValues = uvNode.Array().Select(x => x.ToInt32(0)).ToArray();
                if (uvValues.Length != 4)
                {
                    MyErrorLogMethod("does not have exactly 4 entries in its uv node");
                }
                else
                {
                    uv = new int4(uvValues[0], uvValues[1], uvValues[2], uvValues[3]);
                }
            }

            var triggerNode = value["trigger"];
            // A missing trigger becomes an empty string, which the animator treats as no trigger.
            var trigger = triggerNode.ToUnescapedString(string.Empty);
            return new SpriteFrame
            {
                rate = rate,
                uv = uv,
                trigger = trigger
            };
        }
    }
}
