// Stand-in for Unity's rendering, audio, camera and platform services (Renderer, Material, Light,
// Camera, Texture2D, Font, Sprite, AudioSource, AudioClip, Screen, SystemInfo, PlayerPrefs,
// QualitySettings, Cursor, OnDemandRendering). Nothing is drawn or played: art is a blank
// placeholder and a clip "plays" for its length in simulated time.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public class Material : Object
    {
        public Color color = Color.white;
        public Texture mainTexture;
        public Material(Material source) { name = source.name; color = source.color; mainTexture = source.mainTexture; }
        public Material(string name) { this.name = name; }
        /// <summary>
        /// The property name is ignored and color always changes; Unity sets the named shader
        /// property, so there only the main colour's name changes color.
        /// </summary>
        public void SetColor(string property, Color value) { color = value; }
    }

    public class Renderer : Component
    {
        Material[] shared = new Material[0];
        Material[] instances;
        public bool enabled = true;

        public Material[] sharedMaterials { get => shared; set { shared = value ?? new Material[0]; instances = null; } }

        /// <summary>This renderer's own copies of its materials, made on first use, so a tint stays on this renderer.</summary>
        public Material[] materials
        {
            get
            {
                if (instances == null) instances = shared.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
                return (Material[])instances.Clone();
            }
            set { shared = value ?? new Material[0]; instances = null; }
        }

        public Material material
        {
            get => materials.FirstOrDefault();
            set { shared = new[] { value }; instances = null; }
        }

        public Material sharedMaterial { get => shared.FirstOrDefault(); set => sharedMaterials = new[] { value }; }
    }

    public class MeshRenderer : Renderer { }

    public enum LightShadows { None, Hard, Soft }

    public class Light : Behaviour
    {
        public LightShadows shadows = LightShadows.Soft;
        public float spotAngle = 30;
    }

    public class Camera : Behaviour
    {
        public float fieldOfView = 60;

        public static Camera main => Engine.LiveObjects().Where(g => !g.IsPrefab && g.activeInHierarchy && g.tag == "MainCamera")
            .Select(g => g.GetComponent<Camera>()).FirstOrDefault(c => c != null && c.enabled);

        /// <summary>Screen point (pixels, z = distance along the view) of a world point, plain perspective.</summary>
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            Vector3 v = Quaternion.Inverse(transform.rotation) * (p - transform.position);
            float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            if (Math.Abs(v.z) < 1e-6f) v.z = 1e-6f;
            return new Vector3(Screen.width / 2f + v.x * f / v.z, Screen.height / 2f + v.y * f / v.z, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 s)
        {
            float f = Screen.height / 2f / (float)Math.Tan(fieldOfView * Mathf.Deg2Rad / 2);
            Vector3 v = new Vector3((s.x - Screen.width / 2f) * s.z / f, (s.y - Screen.height / 2f) * s.z / f, s.z);
            return transform.position + transform.rotation * v;
        }
    }

    public class Texture : Object
    {
        public int width, height;
    }

    public enum TextureFormat { RGB24, RGBA32, ARGB32 }

    public class Texture2D : Texture
    {
        Color[] pixels;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, false) { }
        /// <summary>
        /// format and mipChain are ignored; Unity keeps the format and adds mip levels when
        /// mipChain is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat format, bool mipChain)
        {
            this.width = width; this.height = height;
            pixels = new Color[width * height];
        }
        /// <summary>Nothing is rendered, so a screen grab reads a blank screen.</summary>
        public void ReadPixels(Rect source, int destX, int destY) { Array.Clear(pixels, 0, pixels.Length); }
        /// <summary>
        /// Does nothing, where Unity uploads the pixels to the GPU; GetPixels returns the full-size
        /// pixels whatever mipLevel is asked, where Unity returns that level.
        /// </summary>
        public void Apply() { }
        public Color[] GetPixels(int mipLevel) => (Color[])pixels.Clone();
    }

    public class Sprite : Object { }
    public class Font : Object { public Font(string name) { this.name = name; } }

    public class AudioClip : Object
    {
        public float length;
        public static AudioClip Create(string name, float length) => new AudioClip { name = name, length = length };
    }

    public class AudioSource : Behaviour
    {
        public AudioClip clip;
        public float pitch = 1, volume = 1;
        float playingUntil = -1;

        /// <summary>True while the clip's length (at this pitch) has not yet passed in simulated time.</summary>
        public bool isPlaying => clip != null && Time.time < playingUntil;
        public void Play()
        {
            if (clip == null) return;
            playingUntil = Time.time + clip.length / Math.Max(0.01f, Math.Abs(pitch));
        }
        public void Stop() { playingUntil = -1; }
    }

    public static class Screen
    {
        /// <summary>
        /// Writable fields fixed at 1920 by 1080; Unity's are read-only and report the real window
        /// size.
        /// </summary>
        public static int width = 1920, height = 1080;
    }

    public enum DeviceType { Unknown, Handheld, Console, Desktop }

    public static class SystemInfo
    {
        public static string deviceUniqueIdentifier =>
            Md5Hex(Environment.MachineName + string.Join("", System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .Select(n => n.GetPhysicalAddress().ToString())));
        /// <summary>
        /// deviceModel, deviceType and the graphics and sensor answers below are fixed, where Unity
        /// reports the actual device.
        /// </summary>
        public static string deviceModel => "PC";
        public static DeviceType deviceType => DeviceType.Desktop;
        /// <summary>In Unity's form for Linux, e.g. "Linux 6.1 Debian 12 64bit".</summary>
        public static string operatingSystem => "Linux " + Environment.OSVersion.Version.ToString(2) + " 64bit";
        public static int systemMemorySize => (int)(GC.GetGCMemoryInfo().TotalAvailableMemoryBytes / (1024 * 1024));
        public static string graphicsDeviceName => "Null Device";
        public static int graphicsMemorySize => 0;
        public static int graphicsShaderLevel => 0;
        public static int maxTextureSize => 16384;
        public static int processorCount => Environment.ProcessorCount;
        public static string processorType => System.Runtime.InteropServices.RuntimeInformation.ProcessArchitecture.ToString();
        public static bool supportsAccelerometer => false;
        public static bool supportsGyroscope => false;
        public static bool supportsLocationService => false;
        public static bool supportsImageEffects => false;
        public static bool supportsShadows => false;

        static string Md5Hex(string s) =>
            string.Concat(System.Security.Cryptography.MD5.HashData(System.Text.Encoding.UTF8.GetBytes(s)).Select(b => b.ToString("x2")));
    }

    /// <summary>
    /// Key/value settings kept in a file between runs (UNITY_PLAYERPREFS names it; by default
    /// prefs.txt under Application.persistentDataPath), one "type key value" line each.
    /// </summary>
    public static class PlayerPrefs
    {
        static Dictionary<string, object> values;

        public static string FilePath => Environment.GetEnvironmentVariable("UNITY_PLAYERPREFS")
            ?? Path.Combine(Application.persistentDataPath, "prefs.txt");

        static Dictionary<string, object> Values
        {
            get
            {
                if (values != null) return values;
                values = new Dictionary<string, object>();
                if (File.Exists(FilePath))
                    foreach (string line in File.ReadAllLines(FilePath))
                    {
                        string[] p = line.Split('\t');
                        if (p.Length < 3) continue;
                        string v = Uri.UnescapeDataString(p[2]);
                        values[Uri.UnescapeDataString(p[1])] = p[0] == "i" ? int.Parse(v, CultureInfo.InvariantCulture)
                            : p[0] == "f" ? float.Parse(v, CultureInfo.InvariantCulture) : (object)v;
                    }
                return values;
            }
        }

        /// <summary>Forgets what was read, so the next access reads the file again (a new run).</summary>
        public static void Reload() { values = null; }

        public static int GetInt(string key, int def = 0) => Values.TryGetValue(key, out object v) && v is int i ? i : def;
        public static float GetFloat(string key, float def = 0) => Values.TryGetValue(key, out object v) && v is float f ? f : def;
        public static string GetString(string key, string def = "") => Values.TryGetValue(key, out object v) && v is string s ? s : def;
        public static void SetInt(string key, int value) => Values[key] = value;
        public static void SetFloat(string key, float value) => Values[key] = value;
        public static void SetString(string key, string value) => Values[key] = value ?? "";

        public static void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(FilePath)));
            File.WriteAllLines(FilePath, Values.Select(p =>
                (p.Value is int ? "i" : p.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(p.Key) + "\t" +
                Uri.EscapeDataString(Convert.ToString(p.Value, CultureInfo.InvariantCulture))));
        }
    }

    /// <summary>
    /// Setting these only stores the value; Unity applies it to vertical sync and the cursor.
    /// </summary>
    public static class QualitySettings { public static int vSyncCount = 1; }
    public static class Cursor { public static bool visible = true; }
}

namespace UnityEngine.Rendering
{
    /// <summary>
    /// Only stored; Unity renders one frame in every renderFrameInterval.
    /// </summary>
    public static class OnDemandRendering { public static int renderFrameInterval = 1; }
}
