// Stand-in for the Unity engine's value types and static services (not the engine): vectors,
// colours, rectangles, Mathf, the screen, the application, input axes and the debug log.
// Application.OpenURL prints what it would open; input axes read 0 unless the host sets them.
using System.Collections.Generic;

namespace UnityEngine
{
    public struct Vector2
    {
        public float x, y;

        public Vector2(float x, float y)
        {
            this.x = x;
            this.y = y;
        }

        public static implicit operator Vector3(Vector2 v) => new(v.x, v.y, 0);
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

        public float magnitude => (float)System.Math.Sqrt(x * x + y * y + z * z);

        public static Vector3 operator *(Vector3 v, float d) => new(v.x * d, v.y * d, v.z * d);
    }

    public struct Color
    {
        public float r, g, b, a;

        public Color(float r, float g, float b, float a = 1)
        {
            this.r = r;
            this.g = g;
            this.b = b;
            this.a = a;
        }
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

    public struct RaycastHit
    {
        public float distance;
    }

    public static class Mathf
    {
        public static float Clamp(float value, float min, float max) => value < min ? min : value > max ? max : value;

        public static float Clamp01(float value) => Clamp(value, 0, 1);

        public static float Min(float a, float b) => a < b ? a : b;
    }

    public static class Screen
    {
        public static int width => 1920;

        public static int height => 1080;
    }

    public static class Application
    {
        public static string version { get; set; } = "";

        public static void OpenURL(string url) => System.Console.WriteLine("[Browser] opens " + url);
    }

    public static class Input
    {
        private static readonly Dictionary<string, float> Axes = new();

        public static float GetAxis(string axisName) => Axes.GetValueOrDefault(axisName);

        /// <summary>The host's hand on the device: the value the axis reads until set again.</summary>
        public static void SetAxis(string axisName, float value) => Axes[axisName] = value;
    }

    public static class Debug
    {
        public static void Log(object message) => System.Console.WriteLine("[Unity] " + message);

        public static void LogWarning(object message) => System.Console.WriteLine("[Unity warning] " + message);

        public static void LogError(object message) => System.Console.WriteLine("[Unity error] " + message);
    }

    /// <summary>Only the type: CommandList.cs names it in a using alias.</summary>
    public static class Random
    {
    }

    public class Camera : Component
    {
    }
}
