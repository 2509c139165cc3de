// Stand-in for the Unity engine (UnityEngine): not the engine, only the members that ModManagement,
// its example and its tests call, plus FrameLoop.Step, which calls Update the way the engine's
// frame loop does.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class Object
    {
        internal bool destroyed;

        public virtual string name { get; set; } = "";

        /// <summary>
        /// This is a shallow copy: a cloned GameObject shares its components list and Transform
        /// with the original, whereas Unity copies the object together with its components and
        /// children.
        /// </summary>
        public static T Instantiate<T>(T original) where T : Object
        {
            return (T)original.MemberwiseClone();
        }

        /// <summary>Destroying a GameObject destroys its components too.</summary>
        public static void Destroy(Object obj)
        {
            // The object is marked destroyed at once, so == null holds immediately, while Unity
            // delays destruction until after the current Update loop; child GameObjects are not
            // destroyed here, unlike in Unity.
            obj.destroyed = true;
            if (obj is GameObject go)
            {
                go.components.ForEach(x => x.destroyed = true);
            }
        }

        /// <summary>As in the engine, a destroyed object equals null.</summary>
        public static bool operator ==(Object a, Object b)
        {
            var aNull = a is null || a.destroyed;
            var bNull = b is null || b.destroyed;
            return aNull || bNull ? aNull && bNull : ReferenceEquals(a, b);
        }

        public static bool operator !=(Object a, Object b) => !(a == b);
        public override bool Equals(object other) => other is Object o && this == o;
        public override int GetHashCode() => base.GetHashCode();
    }

    public class GameObject : Object
    {
        internal readonly List<Component> components = new List<Component>();

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            transform = AddComponent<Transform>();
        }

        public Transform transform { get; }

        public T AddComponent<T>() where T : Component, new()
        {
            var component = new T { gameObject = this };
            components.Add(component);
            if (component is MonoBehaviour behaviour)
            {
                FrameLoop.behaviours.Add(behaviour);
            }
            return component;
        }

        public T GetComponent<T>() where T : Component
        {
            return components.OfType<T>().FirstOrDefault();
        }
    }

    public class Component : Object
    {
        public GameObject gameObject { get; internal set; }
        public Transform transform => gameObject.transform;

        public override string name
        {
            get => gameObject.name;
            set => gameObject.name = value;
        }
    }

    public class MonoBehaviour : Component
    {
    }

    /// <summary>Stand-in only: one step of the engine's frame loop.</summary>
    public static class FrameLoop
    {
        internal static readonly List<MonoBehaviour> behaviours = new List<MonoBehaviour>();

        /// <summary>
        /// Sets Time.deltaTime and calls Update on every live MonoBehaviour that has one; destroyed
        /// ones leave the loop.
        /// </summary>
        public static void Step(float deltaTime)
        {
            Time.deltaTime = deltaTime;
            behaviours.RemoveAll(x => x.destroyed);
            foreach (var behaviour in behaviours.ToArray())
            {
                behaviour.GetType()
                    .GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, Type.EmptyTypes)
                    ?.Invoke(behaviour, null);
            }
        }
    }

    public static class Time
    {
        public static float deltaTime { get; internal set; }
    }

    public class Transform : Component
    {
        public Transform parent { get; private set; }
        public Vector3 localPosition { get; set; }
        public Quaternion localRotation { get; set; }
        public Vector3 localScale { get; set; } = Vector3.one;

        public void SetParent(Transform p)
        {
            // Only the parent is recorded: no child list is kept and, unlike Unity, the local
            // position is not adjusted to keep the world position.
            parent = p;
        }
    }

    public static class Debug
    {
        public static void Log(string message) => Console.WriteLine(message);
        public static void LogWarning(string message) => Console.WriteLine("Warning: " + message);
    }

    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }
    }

    public struct Vector3
    {
        public float x, y, z;

        public Vector3(float x, float y, float z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public static Vector3 zero => new Vector3(0, 0, 0);
        public static Vector3 one => new Vector3(1, 1, 1);
        public static Vector3 back => new Vector3(0, 0, -1);
        public static Vector3 operator *(Vector3 v, float d) => new Vector3(v.x * d, v.y * d, v.z * d);
    }

    public struct Quaternion
    {
        public float x, y, z, w;
        public static Quaternion identity => new Quaternion { w = 1 };
    }

    public struct Rect
    {
        public float x, y, width, height;

        public Rect(float x, float y, float width, float height)
        {
            this.x = x;
            this.y = y;
            this.width = width;
            this.height = height;
        }
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }

        public static Color white => new Color(1, 1, 1, 1);
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum TextureFormat { RGBA32, DXT5 }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public FilterMode filterMode { get; set; }
        public TextureWrapMode wrapMode { get; set; }
    }

    public class Texture2D : Texture
    {
        private readonly bool _mipChain;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            format = textureFormat;
            _mipChain = mipChain;
        }

        public TextureFormat format { get; private set; }
        public int mipmapCount { get; private set; } = 1;

        /// <summary>Takes the size from a PNG's IHDR chunk; other data leaves the texture as it is.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the width and height are read, as big-endian integers at byte offsets 16 and
            // 20; unlike Unity's LoadImage, no pixel data is decoded.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.Take(8).SequenceEqual(signature)) return false;

            width = (data[16] << 24) | (data[17] << 16) | (data[18] << 8) | data[19];
            height = (data[20] << 24) | (data[21] << 16) | (data[22] << 8) | data[23];
            return true;
        }

        public void Apply(bool updateMipmaps)
        {
            // Here mipmapCount stays 1 until Apply(true) runs on a texture built with mipChain,
            // whereas in Unity the count is set when the texture is created; for 64 by 32 it
            // becomes 1 + log2(64) = 7.
            if (_mipChain && updateMipmaps)
            {
                mipmapCount = 1 + (int)Math.Log2(Math.Max(width, height));
            }
        }

        public void Compress(bool highQuality)
        {
            // The format is always DXT5 here; Unity picks the compressed format from the texture's
            // alpha channel and the platform.
            format = TextureFormat.DXT5;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
        {
            return new Sprite { texture = texture, rect = rect, pivot = pivot, pixelsPerUnit = pixelsPerUnit };
        }
    }

    public class SpriteRenderer : Component
    {
        public Material sharedMaterial { get; set; }
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
    }

    public enum MeshTopology { Triangles, Quads, Lines, LineStrip, Points }

    /// <summary>Keeps copies of what it is given, so that a caller can read them back.</summary>
    public class Mesh : Object
    {
        private readonly Dictionary<int, Unity.Mathematics.float3[]> _uvs = new Dictionary<int, Unity.Mathematics.float3[]>();

        public Unity.Mathematics.float3[] vertices { get; private set; }
        public Unity.Mathematics.float3[] normals { get; private set; }
        public int[] indices { get; private set; }
        public MeshTopology topology { get; private set; }

        public void SetVertices(Unity.Collections.NativeArray<Unity.Mathematics.float3> inVertices) => vertices = inVertices.ToArray();
        public void SetNormals(Unity.Collections.NativeArray<Unity.Mathematics.float3> inNormals) => normals = inNormals.ToArray();
        public void SetUVs(int channel, Unity.Collections.NativeArray<Unity.Mathematics.float3> uvs) => _uvs[channel] = uvs.ToArray();
        public Unity.Mathematics.float3[] GetUVs(int channel) => _uvs[channel];

        public void SetIndices(Unity.Collections.NativeArray<int> inIndices, MeshTopology inTopology, int submesh)
        {
            indices = inIndices.ToArray();
            topology = inTopology;
        }

        // Bounds and the GPU upload are the renderer's business, which this stand-in has none of.
        public void RecalculateBounds()
        {
        }

        public void UploadMeshData(bool markNoLongerReadable)
        {
        }
    }
}
