// Stand-in for the Unity engine's visual types (materials, textures, renderers, particles, lights,
// animator, curves): property bags that store what the code sets, written from this project's
// callers. Nothing is drawn. Not the Unity engine.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.Rendering
{
    public enum GraphicsDeviceType { Null, Direct3D11, Vulkan }
}

namespace UnityEngine
{
    public static class SystemInfo
    {
        /// <summary>No graphics device here: the headless host has none.</summary>
        public static Rendering.GraphicsDeviceType graphicsDeviceType => Rendering.GraphicsDeviceType.Null;
    }

    public enum ColorSpace { Gamma, Linear }
    public static class QualitySettings { public static ColorSpace activeColorSpace = ColorSpace.Linear; }
    public static class GL { public static bool sRGBWrite; }
    /// <summary>
    /// Does nothing here, unlike Unity, which draws source into dest.
    /// </summary>
    public static class Graphics { public static void Blit(Texture source, RenderTexture dest) { } }

    public class Shader : Object { }

    public class Material : Object
    {
        private Dictionary<string, Color> colors = new Dictionary<string, Color>();
        private Dictionary<string, Texture> textures = new Dictionary<string, Texture>();
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        public Shader shader;
        public Material(Material source)
        {
            name = source.name; shader = source.shader;
            colors = new Dictionary<string, Color>(source.colors);
            textures = new Dictionary<string, Texture>(source.textures);
            floats = new Dictionary<string, float>(source.floats);
        }
        public Material(Shader shader) { this.shader = shader; }
        internal Material() { }
        internal override Object CopyAsset() => new Material(this);
        public void SetColor(string property, Color value) => colors[property] = value;
        public Color GetColor(string property) => colors.TryGetValue(property, out var c) ? c : default;
        public void SetTexture(string property, Texture value) => textures[property] = value;
        public Texture GetTexture(string property) => textures.TryGetValue(property, out var t) ? t : null;
        public void SetFloat(string property, float value) => floats[property] = value;
        public float GetFloat(string property) => floats.TryGetValue(property, out var f) ? f : 0f;
        /// <summary>
        /// True only for names set on this material, unlike Unity, which checks the shader's
        /// properties.
        /// </summary>
        public bool HasProperty(string property) => colors.ContainsKey(property) || textures.ContainsKey(property) || floats.ContainsKey(property);
    }

    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum TextureWrapMode { Repeat, Clamp }
    public enum TextureFormat { RGBA32, ARGB32 }
    public enum RenderTextureFormat { ARGB32 }
    public enum RenderTextureReadWrite { Default, Linear, sRGB }

    public class Texture : Object
    {
        public int width, height;
        public FilterMode filterMode;
        public TextureWrapMode wrapMode;
    }

    public class Texture2D : Texture
    {
        private Color[] pixels = new Color[0];
        internal Texture2D() { }
        public Texture2D(int width, int height, TextureFormat format, bool mipChain) { this.width = width; this.height = height; pixels = new Color[width * height]; }
        /// <summary>
        /// Leaves the pixels unchanged, unlike Unity, which copies them from the active render
        /// target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY) { }
        public Color[] GetPixels() => (Color[])pixels.Clone();
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active;
        /// <summary>
        /// Makes a new texture each call and ignores depth, format and readWrite, unlike Unity,
        /// which hands out pooled textures.
        /// </summary>
        public static RenderTexture GetTemporary(int width, int height, int depth, RenderTextureFormat format, RenderTextureReadWrite readWrite) => new RenderTexture { width = width, height = height };
        public static void ReleaseTemporary(RenderTexture texture) { }
    }

    public class Sprite : Object { }
    public class Mesh : Object { }

    public class Renderer : Component
    {
        public Material[] sharedMaterials = new Material[0];
        /// <summary>
        /// Gives a copy of the array holding the same materials; Unity gives the renderer its own
        /// material instances.
        /// </summary>
        public Material[] materials { get => (Material[])sharedMaterials.Clone(); set => sharedMaterials = value; }
        public Material sharedMaterial
        {
            get => sharedMaterials.FirstOrDefault();
            set { if (sharedMaterials.Length == 0) sharedMaterials = new Material[1]; sharedMaterials[0] = value; }
        }
        public Material material { get => sharedMaterial; set => sharedMaterial = value; }
        public void SetMaterial(Material material) => sharedMaterial = material;
    }
    public class MeshRenderer : Renderer { }
    public class SkinnedMeshRenderer : Renderer { public Mesh sharedMesh; }
    public class SpriteRenderer : Renderer { public Sprite sprite; public Color color; }
    public class ParticleSystemRenderer : Renderer { }

    public enum ParticleSystemSimulationSpace { Local, World }

    public class ParticleSystem : Component
    {
        public MinMaxGradient startColor;
        public float startLifetimeMultiplier = 1f;
        public ParticleSystemSimulationSpace simulationSpace;
        public MainModule main => new MainModule(this);

        /// <summary>Writes through to its particle system, as the engine's module does.</summary>
        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }
            public MinMaxGradient startColor { get => system.startColor; set => system.startColor = value; }
            public float startLifetimeMultiplier { get => system.startLifetimeMultiplier; set => system.startLifetimeMultiplier = value; }
            public ParticleSystemSimulationSpace simulationSpace { get => system.simulationSpace; set => system.simulationSpace = value; }
        }

        public struct MinMaxGradient
        {
            public Color colorMin, colorMax;
            public Gradient gradientMin, gradientMax;
            public MinMaxGradient(Color color) { colorMin = colorMax = color; gradientMin = gradientMax = null; }
            public MinMaxGradient(Color min, Color max) { colorMin = min; colorMax = max; gradientMin = gradientMax = null; }
            public Color color => colorMax;
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }
    }

    public class Light : Behaviour { public Color color; public float intensity = 1f, range = 10f; }

    public enum GradientMode { Blend, Fixed }
    public struct GradientColorKey { public Color color; public float time; public GradientColorKey(Color c, float t) { color = c; time = t; } }
    public struct GradientAlphaKey { public float alpha, time; public GradientAlphaKey(float a, float t) { alpha = a; time = t; } }

    public class Gradient
    {
        private GradientColorKey[] _colorKeys = new GradientColorKey[0];
        private GradientAlphaKey[] _alphaKeys = new GradientAlphaKey[0];
        public GradientMode mode;
        public GradientColorKey[] colorKeys => (GradientColorKey[])_colorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])_alphaKeys.Clone();
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys)
        {
            _colorKeys = (GradientColorKey[])colorKeys.Clone();
            _alphaKeys = (GradientAlphaKey[])alphaKeys.Clone();
        }
    }

    /// <summary>Keys joined by straight lines; before the first and after the last key the end value holds.</summary>
    public class AnimationCurve
    {
        private readonly List<(float time, float value)> keys = new List<(float, float)>();
        /// <summary>
        /// A second key at a time already present is added here; Unity adds none and returns -1.
        /// </summary>
        public int AddKey(float time, float value)
        {
            keys.Add((time, value));
            keys.Sort((a, b) => a.time.CompareTo(b.time));
            return keys.FindIndex(k => k.time == time);
        }
        public float Evaluate(float time)
        {
            if (keys.Count == 0) return 0f;
            if (time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Count; i++)
                if (time <= keys[i].time)
                    return Mathf.Lerp(keys[i - 1].value, keys[i].value, (time - keys[i - 1].time) / (keys[i].time - keys[i - 1].time));
            return keys[keys.Count - 1].value;
        }
    }

    /// <summary>Stores parameters and the last state played on each layer; no animation runs.</summary>
    public class Animator : Behaviour
    {
        private readonly Dictionary<string, object> parameters = new Dictionary<string, object>();
        public readonly Dictionary<string, string> playing = new Dictionary<string, string>();
        public float speed = 1f;
        public void SetBool(string name, bool value) => parameters[name] = value;
        public bool GetBool(string name) => parameters.TryGetValue(name, out var v) && (bool)v;
        public void SetFloat(string name, float value) => parameters[name] = value;
        public float GetFloat(string name) => parameters.TryGetValue(name, out var v) ? (float)v : 0f;
        /// <summary>
        /// Derives an index from the name's hash and never gives -1, unlike Unity, which looks the
        /// layer up.
        /// </summary>
        public int GetLayerIndex(string layerName) => Math.Abs(layerName.GetHashCode() % 16);
        public void CrossFadeInFixedTime(string stateName, float transitionDuration, int layer) => playing[layer.ToString()] = stateName;
    }
}
