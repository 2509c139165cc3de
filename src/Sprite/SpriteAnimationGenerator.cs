/*
 * Turns one JSON animation entry into a SpriteAnimation by reading its name, play mode, rate and
 * frames. A missing node falls back to a default and is reported through the optional error
 * callback, and the animation is still returned. Frames are built by SpriteFrameGenerator, which
 * receives the local Error as its error logger.
 */
using System;
using System.Linq;
using UnityEngine;
using Halak;

namespace ModManagement.Sprite
{
  public static class SpriteAnimationGenerator
  {
    /// <summary>
    /// Generate a sprite animation.
    /// </summary>
    public static SpriteAnimation Generate(int index, JValue value, Action<string> logErrorMethod = null, Action<string> logInfoMethod = null)
    {
      logInfoMethod?.Invoke("Generating animation: " + value.Serialize(2));

      var nameNode = value["name"];
      var name = nameNode.ToUnescapedString("unknown name");
      if (nameNode == JValue.Null)
      {
        Error("missing its name node");
      }

      var playModeNode = value["playMode"];
      var playMode = playModeNode.ToUnescapedString("LOOP");
      if (playModeNode == JValue.Null)
      {
        Error("missing its play mode node");
      }

      var rateNode = value["rate"];
      var rate = rateNode.ToSingle(1.0f);
      if (rateNode == JValue.Null)
      {
        Error("missing its rate node");
      }

      // Frames.
      var framesNode = value["frames"];
      // Stays empty when the frames node is absent, so callers get a zero-length array rather than
      // null.
      var frames = new SpriteFrame[] { };
      if (framesNode == JValue.Null)
      {
        Error("is missing its frames node");
      }
      else
      {
        frames = framesNode
          .Array().Select((x, i) => SpriteFrameGenerator.Generate(i, x, Error, logInfoMethod)).ToArray();
        if (frames.Length == 0)
        {
          Error("has no frames");
        }
      }

      return new SpriteAnimation()
      {
        name = name,
        playMode = playMode,
        rate = rate,
        frames = frames
      };

      // Prefixes each message with the animation's name and index, for example ", Animation walk
      // (3) missing its rate node". A missing name shows as "unknown name".
      void Error(string message)
      {
        logErrorMethod?.Invoke(", Animation " + name + " (" + index + ") " + message);
      }
    }
  }
}
