// Stand-in for the game engine's meshes, materials, textures, particles, lights and sound
// (UnityEngine). Nothing is drawn or played: these objects hold what the plugin sets, and the calls
// that would draw or play do nothing.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class Mesh : Object
    {
        public Vector3[] vertices = Array.Empty<Vector3>();
        public int[] triangles = Array.Empty<int>();
        public int vertexCount => vertices.Length;
        /// <summary>
        /// Recalculating does nothing in this stub, unlike Unity, which computes normals and bounds
        /// from the vertices and triangles.
        /// </summary>
        public void RecalculateNormals() { }
        public void RecalculateBounds() { }
    }

    public sealed class MeshFilter : Component
    {
        public Mesh sharedMesh;
    }

    public class Renderer : Component
    {
        [SerializeField] private bool enabledState = true;
        public bool enabled { get => enabledState; set => enabledState = value; }
        public Material sharedMaterial;
        public Rendering.ShadowCastingMode shadowCastingMode;
        public bool receiveShadows = true;
    }

    public sealed class MeshRenderer : Renderer { }
    public sealed class SkinnedMeshRenderer : Renderer { }

    public sealed class TrailRenderer : Renderer
    {
        public float time, startWidth, endWidth, minVertexDistance;
        public Gradient colorGradient;
        public bool emitting = true;
    }

    public sealed class Shader : Object
    {
        private static readonly Dictionary<string, string[]> properties = new()
        {
            ["Standard"] = new[] { "_Color", "_MainTex", "_Glossiness", "_Metallic" },
            ["Unlit/Color"] = new[] { "_Color" },
            ["Legacy Shaders/Particles/Additive"] = new[] { "_TintColor", "_MainTex" },
            ["Sprites/Default"] = new[] { "_Color", "_MainTex" },
        };
        internal string[] declared;

        /// <summary>
        /// Only the four names in the table are known here, so any other shader name gives null,
        /// even where Unity would find that shader in the build.
        /// </summary>
        public static Shader Find(string name)
            => properties.TryGetValue(name, out var declared) ? new Shader { name = name, declared = declared } : null;
    }

    public sealed class Material : Object
    {
        private readonly Shader shader;
        public Color color;
        public Texture2D mainTexture;

        public Material(Shader shader) => this.shader = shader;
        public bool HasProperty(string property) => Array.IndexOf(shader.declared, property) >= 0;
        /// <summary>
        /// SetFloat and SetColor discard their values in this stub, unlike Unity, which stores them
        /// on the material, so setting "_Color" also leaves the color field unchanged.
        /// </summary>
        public void SetFloat(string property, float value) { }
        public void SetColor(string property, Color value) { }
    }

    public enum TextureFormat { RGBA32 = 4 }
    public enum TextureWrapMode { Repeat, Clamp }

    public sealed class Texture2D : Object
    {
        public int width { get; private set; }
        public int height { get; private set; }
        public TextureWrapMode wrapMode;

        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// SetPixel stores nothing and Apply uploads nothing in this stub, unlike Unity, which
        /// keeps the pixels and sends them to the texture.
        /// </summary>
        public void SetPixel(int x, int y, Color color) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }

        /// <summary>Takes the size from a PNG's header; false for bytes that are not a PNG.</summary>
        public bool LoadImage(byte[] data)
        {
            // Only the header is read and no pixels are decoded, and JPEG data, which Unity also
            // loads, gives false here.
            byte[] signature = { 137, 80, 78, 71, 13, 10, 26, 10 };
            if (data.Length < 24 || !data.AsSpan(0, 8).SequenceEqual(signature)) return false;
            width = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(16));
            height = System.Buffers.Binary.BinaryPrimitives.ReadInt32BigEndian(data.AsSpan(20));
            return true;
        }
    }

    public sealed class Sprite : Object
    {
        /// <summary>
        /// Every argument is ignored here and an empty sprite is returned, unlike Unity, which
        /// builds the sprite from the texture area.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => new();
    }

    public struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color color, float time) { this.color = color; this.time = time; }
    }

    public struct GradientAlphaKey
    {
        public float alpha, time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    public sealed class Gradient
    {
        /// <summary>
        /// The keys are discarded in this stub, unlike Unity, which keeps them for evaluating the
        /// gradient.
        /// </summary>
        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas) { }
    }

    public struct Keyframe
    {
        public float time, value;
        public Keyframe(float time, float value) { this.time = time; this.value = value; }
    }

    public sealed class AnimationCurve
    {
        public Keyframe[] keys;
        public AnimationCurve(params Keyframe[] keys) => this.keys = keys;
    }

    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemRenderMode { Billboard, Stretch }

    public sealed class ParticleSystem : Component
    {
        // The modules are plain holders here; the engine's are views onto the system.
        public sealed class MainModule
        {
            public bool playOnAwake = true, loop = true;
            public float duration = 5f;
            public int maxParticles = 1000;
            public MinMaxCurve startLifetime, startSpeed, startSize, gravityModifier;
            public ParticleSystemSimulationSpace simulationSpace;
        }

        public sealed class EmissionModule
        {
            public bool enabled = true;
            public MinMaxCurve rateOverTime;
        }

        public sealed class ShapeModule { public bool enabled = true; }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled;
            public ParticleSystemSimulationSpace space;
            public MinMaxCurve y;
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled;
            public MinMaxCurve size;
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled;
            public MinMaxGradient color;
        }

        public struct MinMaxCurve
        {
            public float constant;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) { this.constant = constant; curve = null; }
            /// <summary>
            /// The multiplier is stored in constant here, while Unity keeps it in curveMultiplier
            /// and sets the mode to curve.
            /// </summary>
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constant = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new(constant);
        }

        public struct MinMaxGradient
        {
            public Gradient gradient;
            public MinMaxGradient(Gradient gradient) => this.gradient = gradient;
        }

        public struct EmitParams
        {
            public Vector3 position, velocity;
            public float startSize, startLifetime, rotation;
            public Color startColor;
        }

        public MainModule main { get; } = new();
        public EmissionModule emission { get; } = new();
        public ShapeModule shape { get; } = new();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new();

        /// <summary>
        /// Play, Stop and Emit do nothing in this stub, unlike Unity, which starts, stops or spawns
        /// particles.
        /// </summary>
        public void Play() { }
        public void Stop(bool withChildren, ParticleSystemStopBehavior behavior) { }
        public void Emit(EmitParams emitParams, int count) { }
    }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode;
        public float lengthScale, velocityScale, maxParticleSize;
    }

    public enum LightType { Spot, Directional, Point }
    public enum LightShadows { None, Hard, Soft }

    public sealed class Light : Behaviour
    {
        public LightType type;
        public Color color;
        public float range, intensity;
        public LightShadows shadows;
    }

    public sealed class AudioClip : Object
    {
        private float[] data;
        private int frequency;
        /// <summary>
        /// This counts the samples of all channels together, while Unity's samples counts them per
        /// channel, so length here grows with the number of channels.
        /// </summary>
        public int samples => data.Length;
        public float length => (float)samples / frequency;

        public static AudioClip Create(string name, int lengthSamples, int channels, int frequency, bool stream)
            => new() { name = name, frequency = frequency, data = new float[lengthSamples * channels] };

        public bool SetData(float[] values, int offsetSamples)
        {
            Array.Copy(values, 0, data, offsetSamples, Math.Min(values.Length, data.Length - offsetSamples));
            return true;
        }
    }

    public enum AudioRolloffMode { Logarithmic, Linear }

    public sealed class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float spatialBlend, minDistance, maxDistance, volume = 1f, dopplerLevel = 1f;
        public AudioRolloffMode rolloffMode;
        public Audio.AudioMixerGroup outputAudioMixerGroup;
        /// <summary>
        /// Play does nothing in this stub, unlike Unity, which starts playing the clip.
        /// </summary>
        public void Play() { }
    }
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On }
}

namespace UnityEngine.Audio
{
    public sealed class AudioMixerGroup : Object { }
}
