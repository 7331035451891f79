// Stand-in for the Unity engine's assets and their components (not the engine): textures,
// renderers with a material, animation clips, the animator's parameters and asset bundles.
// Texture2D.LoadImage reads a PNG's signature and its IHDR size, and refuses anything else.
// AssetBundle.LoadFromFile reads a plain stand-in format, one animation clip a line: its name and
// its length in seconds; a file it can't read gives null, as the engine does.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine.Playables;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGBA32
    }

    public enum FilterMode
    {
        Point,
        Bilinear
    }

    public class Texture : Object
    {
        public FilterMode filterMode = FilterMode.Bilinear;
        public int anisoLevel = 1;
        public TextureFormat graphicsFormat;
        public int width, height;
    }

    public class Texture2D : Texture
    {
        private static readonly byte[] PngSignature = [137, 80, 78, 71, 13, 10, 26, 10];

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            graphicsFormat = textureFormat;
        }

        public bool isReadable => true;

        public bool LoadImage(byte[] data)
        {
            if (data.Length < 24 || !data.Take(8).SequenceEqual(PngSignature) || Encoding.ASCII.GetString(data, 12, 4) != "IHDR")
                return false;
            width = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public class Material : Object
    {
        public Texture mainTexture;

        /// <summary>The stand-in's materials have the one texture slot, _MainTex.</summary>
        public bool HasTexture(string name) => name == "_MainTex";
    }

    public class Renderer : Component
    {
        public Material material;
        public bool enabled = true;
    }

    public class AnimationClip : Object
    {
        public float length;
    }

    public class Animator : Component
    {
        private readonly Dictionary<string, bool> _bools = new();

        /// <summary>The graph whose output drives this animator, if any.</summary>
        public PlayableGraph playableGraph { get; internal set; }

        public bool GetBool(string name) => _bools.GetValueOrDefault(name);

        public void SetBool(string name, bool value) => _bools[name] = value;
    }

    public class AssetBundle : Object
    {
        private readonly Dictionary<string, Object> _assets = new();

        public static AssetBundle LoadFromFile(string path)
        {
            var bundle = new AssetBundle { name = Path.GetFileName(path) };
            foreach (var line in File.ReadLines(path).Where(l => l.Trim() != ""))
            {
                var fields = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (fields.Length != 2 || !float.TryParse(fields[1], NumberStyles.Float, CultureInfo.InvariantCulture, out var length))
                    return null;
                bundle._assets[fields[0]] = new AnimationClip { name = fields[0], length = length };
            }
            return bundle;
        }

        public string[] GetAllAssetNames() => _assets.Keys.ToArray();

        public Object LoadAsset(string name) => _assets.GetValueOrDefault(name);

        public void Unload(bool unloadAllLoadedObjects) => _assets.Clear();
    }
}
