/*
 * Converts raw file bytes into a UTF-8 string, or into a Unity texture set up from the mod
 * manager's texture settings.
 */
using UnityEngine;

namespace ModManagement.Internal
{
  using System.Text;
  public static class Utilities
  {
    public static string LoadTextFile(byte[] bytes)
    {
      return Encoding.UTF8.GetString(bytes);
    }
    
    public static Texture2D LoadTexture(byte[] bytes, ModManager.TextureSettings settings)
    {
      // The 2x2 size is a placeholder, because LoadImage resizes the texture to the decoded image.
      var texture = new Texture2D(2, 2, TextureFormat.RGBA32, settings.useMipMaps);
      texture.LoadImage(bytes);
      texture.Apply(settings.useMipMaps);
      texture.filterMode = settings.filterMode;
      texture.wrapMode = settings.wrapMode;
      
      if (settings.useCompression)
      {
        texture.Compress(true);
      }
      
      return texture;
    }
  }
}
