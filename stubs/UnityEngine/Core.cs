// Stand-in for the Unity engine (UnityEngine): logging, maths, time, PlayerPrefs, Resources and the
// inspector attributes. It is not the engine; it lets the game's scripts run outside Unity.
using System;
using System.Collections.Generic;
using System.IO;
using LitJson;

namespace UnityEngine {
    public static class Debug {
        public static void Log(object p_message) {
            Console.WriteLine(p_message);
        }

        public static void LogWarning(object p_message) {
            Console.WriteLine("Warning: " + p_message);
        }

        public static void LogError(object p_message) {
            Console.WriteLine("Error: " + p_message);
        }

        public static void LogFormat(string p_format, params object[] p_args) {
            Log(string.Format(p_format, p_args));
        }
    }

    public static class Mathf {
        public static int Max(int p_a, int p_b) {
            return Math.Max(p_a, p_b);
        }

        public static float Max(float p_a, float p_b) {
            return Math.Max(p_a, p_b);
        }

        public static int Clamp(int p_value, int p_min, int p_max) {
            return Math.Min(Math.Max(p_value, p_min), p_max);
        }

        public static float Clamp(float p_value, float p_min, float p_max) {
            return Math.Min(Math.Max(p_value, p_min), p_max);
        }

        public static float Lerp(float p_from, float p_to, float p_t) {
            return p_from + (p_to - p_from) * Clamp(p_t, 0f, 1f);
        }

        public static int FloorToInt(float p_value) {
            return (int)Math.Floor(p_value);
        }
    }

    public static class Time {
        /// <summary>Seconds the last frame took, as the frame loop was given it.</summary>
        public static float deltaTime { get; internal set; }
    }

    /// <summary>
    /// Keys kept in a JSON file that Save writes and the next start reads: PLAYERPREFS_PATH names
    /// the file, else PlayerPrefs.json beside the program.
    /// </summary>
    public static class PlayerPrefs {
        private static string m_path;
        private static Dictionary<string, string> m_values;

        private static Dictionary<string, string> Values {
            get {
                string path = Environment.GetEnvironmentVariable("PLAYERPREFS_PATH") ?? Path.Combine(AppContext.BaseDirectory, "PlayerPrefs.json");
                if (path != m_path) {
                    m_path = path;
                    m_values = File.Exists(path) ? JsonMapper.ToObject<Dictionary<string, string>>(File.ReadAllText(path)) : new Dictionary<string, string>();
                }
                return m_values;
            }
        }

        public static bool HasKey(string p_key) {
            return Values.ContainsKey(p_key);
        }

        public static string GetString(string p_key) {
            string value;
            return Values.TryGetValue(p_key, out value) ? value : string.Empty;
        }

        public static void SetString(string p_key, string p_value) {
            Values[p_key] = p_value;
        }

        public static void DeleteKey(string p_key) {
            Values.Remove(p_key);
        }

        public static void Save() {
            File.WriteAllText(m_path, JsonMapper.ToJson(Values));
        }
    }

    public class TextAsset : Object {
        public string text;
    }

    public static class Resources {
        /// <summary>Reads a text asset from the Resources folder beside the program, any extension.</summary>
        public static T Load<T>(string p_path) where T : Object {
            string[] files = Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "Resources"), p_path + ".*");
            return files.Length == 0 ? null : new TextAsset { name = p_path, text = File.ReadAllText(files[0]) } as T;
        }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class SerializeField : Attribute {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public class Space : Attribute {
        public Space(float p_height) {
        }
    }
}
