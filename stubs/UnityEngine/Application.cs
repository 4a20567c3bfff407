// Stand-in for the Unity engine's Application, Debug, Time, Random, rendering, WWW and Android bridge: not Unity itself.
using System;
using System.IO;

namespace UnityEngine
{
    public enum RuntimePlatform { OSXEditor = 0, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxEditor = 16, WebGLPlayer = 17 }

    public static class Application
    {
        public static string persistentDataPath { get { return Engine.PersistentDataPath; } }
        /// <summary>
        /// Always LinuxEditor in this stub, whatever machine it runs on; Unity reports the platform
        /// actually running.
        /// </summary>
        public static RuntimePlatform platform { get { return RuntimePlatform.LinuxEditor; } }
        public static bool runInBackground { get; set; }

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        // There is no browser here: the URL is printed and kept.
        public static void OpenURL(string url)
        {
            Engine.LastOpenedURL = url;
            System.Console.WriteLine("Application.OpenURL: " + url);
        }
    }

    public static class Debug
    {
        public static void Log(object message) { System.Console.WriteLine(message); }
        public static void LogWarning(object message) { System.Console.WriteLine("Warning: " + message); }
        public static void LogError(object message) { System.Console.WriteLine("Error: " + message); }
    }

    public static class Time
    {
        public static float time { get; internal set; }
    }

    public static class Random
    {
        private static readonly System.Random random = new System.Random();

        public static int Range(int min, int max)
        {
            lock (random) return random.Next(min, max);
        }
    }

    public class Texture : Object
    {
    }

    public class Texture2D : Texture
    {
        private readonly byte[] data;

        public Texture2D(int width, int height) { }

        internal Texture2D(byte[] data)
        {
            this.data = data;
        }

        /// <summary>
        /// Gives the file's bytes as read, or null for a texture made by size, not pixel data as
        /// Unity does.
        /// </summary>
        public byte[] GetRawTextureData() { return data; }
    }

    public class Material : Object
    {
        public Texture mainTexture { get; set; }
    }

    public class Renderer : Component
    {
        private readonly Material sharedMaterial = new Material();

        public Material material { get { return sharedMaterial; } }
        public bool enabled { get; set; } = true;
        public bool isVisible { get { return enabled && gameObject.activeSelf && !destroyed; } }
    }

    // Reads a "file:///" + absolute path URL into a texture that keeps the file's bytes.
    public class WWW
    {
        public WWW(string url)
        {
            try { textureNonReadable = new Texture2D(File.ReadAllBytes(url.Substring("file:///".Length))); }
            catch (Exception e) { error = e.Message; }
            isDone = true;
        }

        public bool isDone { get; private set; }
        public string error { get; private set; }
        public Texture2D textureNonReadable { get; private set; }
    }

    // There is no Android device here: these compile, and throw when called.
    public class AndroidJavaObject
    {
        public AndroidJavaObject(string className) { throw NoDevice(); }

        public T Call<T>(string methodName, params object[] args) { throw NoDevice(); }
        public T Get<T>(string fieldName) { throw NoDevice(); }
        public T GetStatic<T>(string fieldName) { throw NoDevice(); }
        public T CallStatic<T>(string methodName, params object[] args) { throw NoDevice(); }

        private static Exception NoDevice() { return new NotSupportedException("No Android device in this engine stand-in"); }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
    }
}
