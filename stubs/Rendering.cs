// Stand-in for Unity's rendering types (UnityEngine) and URP's post-processing Volume
// (UnityEngine.Rendering, UnityEngine.Rendering.Universal). Nothing draws: renderers, cameras,
// materials, textures and particle systems keep the values the scripts set so a run can read them
// back. Particle systems count their live particles; ScreenCapture writes a blank PNG.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;

namespace UnityEngine
{
    public enum TextureWrapMode { Clamp }
    public enum LineTextureMode { Stretch }
    public enum RenderMode { ScreenSpaceOverlay }

    public class Shader : Object
    {
        private static readonly Dictionary<string, Shader> shaders = new Dictionary<string, Shader>();
        private static readonly Dictionary<string, int> ids = new Dictionary<string, int>();

        /// <summary>The project's shader assets are missing; any name gives a shader of that name.</summary>
        public static Shader Find(string name)
        {
            // Unlike Unity, whose Shader.Find returns null for a name with no shader, this stub
            // always makes one; a destroyed shader is replaced with a new one.
            if (!shaders.TryGetValue(name, out Shader s) || s.destroyed) shaders[name] = s = new Shader { name = name };
            return s;
        }

        public static int PropertyToID(string name)
        {
            if (!ids.TryGetValue(name, out int id)) ids[name] = id = ids.Count + 1;
            return id;
        }
    }

    /// <summary>Values by property id, shared by materials and property blocks.</summary>
    public class PropertyValues
    {
        internal Dictionary<int, object> values = new Dictionary<int, object>();
        private T Get<T>(int id) => values.TryGetValue(id, out object v) && v is T t ? t : default;
        public void SetFloat(int id, float v) => values[id] = v;
        public void SetFloat(string name, float v) => SetFloat(Shader.PropertyToID(name), v);
        public float GetFloat(int id) => Get<float>(id);
        public float GetFloat(string name) => GetFloat(Shader.PropertyToID(name));
        public void SetColor(int id, Color v) => values[id] = v;
        public Color GetColor(int id) => Get<Color>(id);
        public Color GetColor(string name) => GetColor(Shader.PropertyToID(name));
        public void SetVector(int id, Vector4 v) => values[id] = v;
        public Vector4 GetVector(int id) => Get<Vector4>(id);
        public Vector4 GetVector(string name) => GetVector(Shader.PropertyToID(name));
        public void SetTexture(int id, Texture v) => values[id] = v;
        public Texture GetTexture(int id) => Get<Texture>(id);
        public Texture GetTexture(string name) => GetTexture(Shader.PropertyToID(name));
    }

    public sealed class MaterialPropertyBlock : PropertyValues
    {
    }

    public class Material : Object
    {
        private readonly PropertyValues props = new PropertyValues();
        public Shader shader { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name ?? ""; }
        public Material(Material source)
        {
            shader = source.shader;
            name = source.name;
            props.values = new Dictionary<int, object>(source.props.values);
        }

        /// <summary>True for the properties set on this material.</summary>
        public bool HasProperty(int id) => props.values.ContainsKey(id);
        public void SetFloat(int id, float v) => props.SetFloat(id, v);
        public void SetFloat(string name, float v) => props.SetFloat(name, v);
        public float GetFloat(string name) => props.GetFloat(name);
        public void SetTexture(string name, Texture v) => props.SetTexture(Shader.PropertyToID(name), v);
        public Texture mainTexture { get => props.GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
    }

    public class Texture : Object
    {
        public TextureWrapMode wrapMode { get; set; }
    }

    public sealed class Texture2D : Texture
    {
        private Color[] pixels;
        public Texture2D(int width, int height) { pixels = new Color[width * height]; }
        public void SetPixels(Color[] colors) => pixels = (Color[])colors.Clone();
        public void Apply() { }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public float pixelsPerUnit { get; private set; }

        /// <summary>
        /// The pivot argument is ignored and not stored, while Unity keeps the pivot on the sprite
        /// and offsets its bounds by it.
        /// </summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
            => new Sprite { texture = texture, rect = rect, pixelsPerUnit = pixelsPerUnit };
    }

    public class Renderer : Component
    {
        private PropertyValues block = new PropertyValues();
        private bool instanced;
        public bool enabled { get; set; } = true;
        public Material sharedMaterial { get; set; }
        public int sortingOrder { get; set; }
        public int sortingLayerID { get; set; }

        /// <summary>Like Unity, the first read gives this renderer its own copy.</summary>
        public Material material
        {
            get
            {
                if (!instanced && sharedMaterial != null) { sharedMaterial = new Material(sharedMaterial); instanced = true; }
                return sharedMaterial;
            }
            set { sharedMaterial = value; instanced = true; }
        }

        public void GetPropertyBlock(MaterialPropertyBlock properties) => properties.values = new Dictionary<int, object>(block.values);
        public void SetPropertyBlock(MaterialPropertyBlock properties)
            => block = new PropertyValues { values = properties == null ? new Dictionary<int, object>() : new Dictionary<int, object>(properties.values) };
    }

    public sealed class SpriteRenderer : Renderer
    {
        public Sprite sprite { get; set; }
        public Color color { get; set; } = Color.white;
        public bool flipX { get; set; }
        public bool flipY { get; set; }

        /// <summary>The sprite's size in units times the scale, around the position.</summary>
        public Bounds bounds
        {
            get
            {
                // These bounds are always centred on the position and ignore rotation and pivot;
                // Unity's bounds follow the sprite's pivot and enclose it as rotated.
                if (sprite == null) return new Bounds(transform.position, Vector3.zero);
                Vector3 s = transform.lossyScale;
                Vector2 size = sprite.rect.size / sprite.pixelsPerUnit;
                return new Bounds(transform.position, new Vector3(Math.Abs(size.x * s.x), Math.Abs(size.y * s.y), 0));
            }
        }
    }

    public sealed class TrailRenderer : Renderer
    {
        public float time { get; set; } = 5f;
        public bool emitting { get; set; } = true;
        public Gradient colorGradient { get; set; } = new Gradient();
        public float widthMultiplier { get; set; } = 1f;
        public LineTextureMode textureMode { get; set; }
    }

    public sealed class LineRenderer : Renderer
    {
        private Vector3[] positions = new Vector3[0];
        public int positionCount { get => positions.Length; set => Array.Resize(ref positions, value); }
        public void SetPositions(Vector3[] p) { for (int i = 0; i < Math.Min(p.Length, positions.Length); i++) positions[i] = p[i]; }
        public Vector3 GetPosition(int index) => positions[index];
    }

    public sealed class Camera : Behaviour
    {
        public float orthographicSize { get; set; } = 5f;
        public Color backgroundColor { get; set; }
        public float aspect => (float)Screen.width / Screen.height;

        public static Camera main
            => Engine.Find<Camera>().FirstOrDefault(c => c.enabled && c.CompareTag("MainCamera"));

        /// <summary>Orthographic: (0,0) bottom left, (1,1) top right; z is the depth in front.</summary>
        public Vector3 WorldToViewportPoint(Vector3 world)
        {
            // The camera's rotation is ignored and it is always treated as orthographic, while
            // Unity also applies rotation and perspective.
            Vector3 c = transform.position;
            return new Vector3((world.x - c.x) / (2f * orthographicSize * aspect) + 0.5f, (world.y - c.y) / (2f * orthographicSize) + 0.5f, world.z - c.z);
        }

        public Vector3 WorldToScreenPoint(Vector3 world)
        {
            Vector3 v = WorldToViewportPoint(world);
            return new Vector3(v.x * Screen.width, v.y * Screen.height, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 screen)
        {
            // Like WorldToViewportPoint, this ignores rotation and perspective, which Unity takes
            // into account.
            Vector3 c = transform.position;
            return new Vector3(c.x + (screen.x / Screen.width - 0.5f) * 2f * orthographicSize * aspect,
                c.y + (screen.y / Screen.height - 0.5f) * 2f * orthographicSize, c.z + screen.z);
        }
    }

    public enum ParticleSystemSimulationSpace { Local, World }
    public enum ParticleSystemScalingMode { Hierarchy }
    public enum ParticleSystemShapeType { Cone, Box, Circle }
    public enum ParticleSystemRenderMode { Billboard, Stretch }
    public enum ParticleSystemNoiseQuality { Medium }
    public enum ParticleSystemTrailMode { PerParticle }
    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }

    public sealed class ParticleSystemRenderer : Renderer
    {
        public ParticleSystemRenderMode renderMode { get; set; }
        public float velocityScale { get; set; }
        public float lengthScale { get; set; } = 2f;
        public Material trailMaterial { get; set; }
    }

    /// <summary>Keeps every module value the scripts set; plays, emits and ages a particle count.</summary>
    [RequireComponent(typeof(ParticleSystemRenderer))]
    public sealed class ParticleSystem : Component, ITicked
    {
        public struct MinMaxCurve
        {
            public float constantMin, constantMax, curveMultiplier;
            public AnimationCurve curve;
            public MinMaxCurve(float constant) : this(constant, constant) { }
            public MinMaxCurve(float min, float max) { constantMin = min; constantMax = max; curveMultiplier = 1; curve = null; }
            public MinMaxCurve(float multiplier, AnimationCurve curve) { constantMin = constantMax = curveMultiplier = multiplier; this.curve = curve; }
            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public Color color;
            public Gradient gradient;
            public MinMaxGradient(Color color) { this.color = color; gradient = null; }
            public MinMaxGradient(Gradient gradient) { color = Color.white; this.gradient = gradient; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Burst
        {
            public float time;
            public short count;
            public Burst(float time, short count) { this.time = time; this.count = count; }
        }

        public sealed class MainModule
        {
            public float duration { get; set; } = 5f;
            public bool loop { get; set; } = true;
            public bool playOnAwake { get; set; } = true;
            public ParticleSystemSimulationSpace simulationSpace { get; set; }
            public ParticleSystemScalingMode scalingMode { get; set; }
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve startLifetime { get; set; } = 5f;
            public MinMaxCurve startSize { get; set; } = 1f;
            public MinMaxCurve startSpeed { get; set; } = 5f;
            public MinMaxCurve startRotation { get; set; }
            public MinMaxCurve startDelay { get; set; }
            public MinMaxCurve gravityModifier { get; set; }
            public int maxParticles { get; set; } = 1000;
        }

        public sealed class EmissionModule
        {
            internal Burst[] bursts = new Burst[0];
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public MinMaxCurve rateOverDistance { get; set; }
            public void SetBursts(Burst[] value) => bursts = (Burst[])value.Clone();
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public float radius { get; set; } = 1f;
            public float radiusThickness { get; set; } = 1f;
            public Vector3 scale { get; set; } = Vector3.one;
        }

        public sealed class VelocityOverLifetimeModule
        {
            public bool enabled { get; set; }
            public ParticleSystemSimulationSpace space { get; set; }
            public MinMaxCurve x { get; set; }
            public MinMaxCurve y { get; set; }
            public MinMaxCurve z { get; set; }
            public MinMaxCurve orbitalX { get; set; }
            public MinMaxCurve orbitalY { get; set; }
            public MinMaxCurve orbitalZ { get; set; }
            public MinMaxCurve radial { get; set; }
        }

        public sealed class ColorOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxGradient color { get; set; }
        }

        public sealed class SizeOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve size { get; set; }
        }

        public sealed class RotationOverLifetimeModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve z { get; set; }
        }

        public sealed class NoiseModule
        {
            public bool enabled { get; set; }
            public MinMaxCurve strength { get; set; }
            public float frequency { get; set; }
            public MinMaxCurve scrollSpeed { get; set; }
            public ParticleSystemNoiseQuality quality { get; set; }
        }

        public sealed class TrailModule
        {
            public bool enabled { get; set; }
            public ParticleSystemTrailMode mode { get; set; }
            public float ratio { get; set; }
            public MinMaxCurve lifetime { get; set; }
            public bool dieWithParticles { get; set; }
            public bool inheritParticleColor { get; set; }
            public MinMaxGradient colorOverLifetime { get; set; }
            public MinMaxCurve widthOverTrail { get; set; }
            public bool sizeAffectsWidth { get; set; }
        }

        public MainModule main { get; } = new MainModule();
        public EmissionModule emission { get; } = new EmissionModule();
        public ShapeModule shape { get; } = new ShapeModule();
        public VelocityOverLifetimeModule velocityOverLifetime { get; } = new VelocityOverLifetimeModule();
        public ColorOverLifetimeModule colorOverLifetime { get; } = new ColorOverLifetimeModule();
        public SizeOverLifetimeModule sizeOverLifetime { get; } = new SizeOverLifetimeModule();
        public RotationOverLifetimeModule rotationOverLifetime { get; } = new RotationOverLifetimeModule();
        public NoiseModule noise { get; } = new NoiseModule();
        public TrailModule trails { get; } = new TrailModule();

        private readonly List<float> ages = new List<float>();
        private float playTime, emitDebt;

        public bool isPlaying { get; private set; }
        public int particleCount => ages.Count;

        /// <summary>Starts, or restarts, the system: its bursts go out at once.</summary>
        public void Play(bool withChildren = true)
        {
            foreach (ParticleSystem ps in Family(withChildren))
            {
                ps.isPlaying = true;
                ps.playTime = 0f;
                // Each burst goes out at once whatever its time, while Unity fires each burst when
                // playback reaches that burst's time.
                if (ps.emission.enabled) foreach (Burst b in ps.emission.bursts) ps.Emit(b.count);
            }
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (ParticleSystem ps in Family(withChildren)) ps.isPlaying = false;
            if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) Clear(withChildren);
        }

        /// <summary>As the engine does when the system is added or its scene loads.</summary>
        internal void PlayOnAwake()
        {
            if (main.playOnAwake && gameObject.activeInHierarchy) Play(false);
        }

        public void Clear(bool withChildren = true) { foreach (ParticleSystem ps in Family(withChildren)) ps.ages.Clear(); }

        public void Emit(int count)
        {
            for (int i = 0; i < count && ages.Count < main.maxParticles; i++) ages.Add(0f);
        }

        private IEnumerable<ParticleSystem> Family(bool withChildren)
            => withChildren ? GetComponentsInChildren<ParticleSystem>(true) : new[] { this };

        void ITicked.Tick(float unscaledDelta, float scaledDelta)
        {
            // Only constantMax is read here, so the curve and the lower bound of startLifetime and
            // rateOverTime never matter; Unity picks values between min and max or evaluates the
            // curve. Particles have no position, so speed, shape, startDelay and rateOverDistance
            // have no effect.
            float life = main.startLifetime.constantMax;
            for (int i = 0; i < ages.Count; i++) ages[i] += scaledDelta;
            ages.RemoveAll(a => a >= life);
            if (!isPlaying) return;
            playTime += scaledDelta;
            if (emission.enabled)
            {
                emitDebt += emission.rateOverTime.constantMax * scaledDelta;
                int n = (int)emitDebt;
                emitDebt -= n;
                Emit(n);
            }
            if (!main.loop && playTime >= main.duration + life) isPlaying = false;
        }
    }

    public static class ScreenCapture
    {
        /// <summary>Writes a valid PNG of the screen's size times superSize; its pixels are blank.</summary>
        public static void CaptureScreenshot(string filename, int superSize = 1)
        {
            int w = Screen.width * Math.Max(1, superSize), h = Screen.height * Math.Max(1, superSize);
            using var png = new MemoryStream();
            png.Write(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A });
            var header = new byte[13];
            BigEndian(header, 0, w);
            BigEndian(header, 4, h);
            header[8] = 8;  // bit depth
            header[9] = 2;  // RGB
            Chunk(png, "IHDR", header);
            using (var raw = new MemoryStream())
            {
                using (var z = new ZLibStream(raw, CompressionLevel.Fastest, true))
                {
                    var row = new byte[1 + w * 3];
                    for (int y = 0; y < h; y++) z.Write(row);
                }
                Chunk(png, "IDAT", raw.ToArray());
            }
            Chunk(png, "IEND", new byte[0]);
            // The file is always written at once, while Unity writes its capture after the frame
            // has rendered.
            File.WriteAllBytes(filename, png.ToArray());
        }

        private static void BigEndian(byte[] b, int at, int v)
        {
            b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v;
        }

        private static void Chunk(Stream s, string type, byte[] data)
        {
            var head = new byte[8];
            BigEndian(head, 0, data.Length);
            for (int i = 0; i < 4; i++) head[4 + i] = (byte)type[i];
            s.Write(head);
            s.Write(data);
            uint crc = 0xFFFFFFFF;
            foreach (byte b in head.Skip(4).Concat(data))
            {
                crc ^= b;
                for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1;
            }
            var tail = new byte[4];
            BigEndian(tail, 0, (int)~crc);
            s.Write(tail);
        }
    }
}

namespace UnityEngine.Rendering
{
    public class VolumeParameter<T>
    {
        public T value { get; set; }
        public VolumeParameter(T value) { this.value = value; }
        /// <summary>
        /// Only the value changes; URP's Override also marks the parameter as overridden, and this
        /// stub has no override state.
        /// </summary>
        public void Override(T x) => value = x;
    }

    /// <summary>
    /// These take a single value and never clamp it, while URP's ClampedFloatParameter takes a min
    /// and a max and MinFloatParameter takes a min, and both keep the value within those limits.
    /// </summary>
    public sealed class ClampedFloatParameter : VolumeParameter<float> { public ClampedFloatParameter(float value) : base(value) { } }
    public sealed class MinFloatParameter : VolumeParameter<float> { public MinFloatParameter(float value) : base(value) { } }

    public class VolumeComponent : Object { }

    public sealed class VolumeProfile : Object
    {
        public readonly List<VolumeComponent> components = new List<VolumeComponent>();
        public T Add<T>(bool overrides = false) where T : VolumeComponent, new()
        {
            // The overrides flag is ignored; in URP, passing true marks every parameter of the new
            // component as overridden.
            var c = new T();
            components.Add(c);
            return c;
        }
        public bool TryGet<T>(out T component) where T : VolumeComponent
        {
            component = components.OfType<T>().FirstOrDefault();
            return component != null;
        }
    }

    public sealed class Volume : MonoBehaviour
    {
        public VolumeProfile profile;
    }
}

namespace UnityEngine.Rendering.Universal
{
    public sealed class Bloom : VolumeComponent { public MinFloatParameter intensity = new MinFloatParameter(0f); }
    public sealed class ChromaticAberration : VolumeComponent { public ClampedFloatParameter intensity = new ClampedFloatParameter(0f); }
}
