// Stand-in for the Unity engine (UnityEngine): textures, materials, renderers, animation and
// curves. Nothing is drawn; each keeps what the game sets on it.
using System.Collections.Generic;

namespace UnityEngine {
    public class Texture : Object {
    }

    public class Material : Object {
        private readonly Dictionary<string, Texture> m_textures = new Dictionary<string, Texture>();

        public Material() {
        }

        public Material(Material p_source) {
            name = p_source.name;
            m_textures = new Dictionary<string, Texture>(p_source.m_textures);
        }

        public void SetTexture(string p_property, Texture p_texture) {
            m_textures[p_property] = p_texture;
        }

        public Texture GetTexture(string p_property) {
            Texture texture;
            return m_textures.TryGetValue(p_property, out texture) ? texture : null;
        }
    }

    public class MeshRenderer : Component {
        private Material m_ownMaterial;

        public Material sharedMaterial { get; set; }

        /// <summary>This renderer's own copy of its shared material, made on first use.</summary>
        public Material material {
            get {
                if (m_ownMaterial == null) {
                    // The copy keeps the shared material's name, unlike Unity, which adds
                    // (Instance) to it.
                    m_ownMaterial = new Material(sharedMaterial);
                    sharedMaterial = m_ownMaterial;
                }
                return m_ownMaterial;
            }
        }
    }

    public enum AnimationCullingType {
        AlwaysAnimate
    }

    public enum WrapMode {
        Default,
        Loop
    }

    public class AnimationClip : Object {
    }

    public class Animation : Component {
        private readonly Dictionary<string, AnimationClip> m_clips = new Dictionary<string, AnimationClip>();

        public AnimationClip clip;
        public AnimationCullingType cullingType;
        public WrapMode wrapMode;
        /// <summary>
        /// Nothing reads playAutomatically, so a clip plays only when Play is called, unlike Unity,
        /// which starts the default clip by itself.
        /// </summary>
        public bool playAutomatically = true;
        public bool animatePhysics;

        public bool isPlaying { get; private set; }

        /// <summary>Plays the default clip; false when there is none.</summary>
        public bool Play() {
            // Once true, isPlaying never goes back to false, since nothing ends the clip, unlike
            // Unity, where it turns false when a clip that does not loop finishes.
            isPlaying = clip != null;
            return isPlaying;
        }

        public void AddClip(AnimationClip p_clip, string p_name) {
            m_clips[p_name] = p_clip;
        }
    }

    public struct Keyframe {
        public float time;
        public float value;

        public Keyframe(float p_time, float p_value) {
            time = p_time;
            value = p_value;
        }
    }

    public class AnimationCurve {
        public Keyframe[] keys;

        public AnimationCurve(params Keyframe[] p_keys) {
            keys = p_keys;
        }

        /// <summary>Linear between the keys (the engine eases along tangents), held past the ends.</summary>
        public float Evaluate(float p_time) {
            if (keys.Length == 0) return 0;
            if (p_time <= keys[0].time) return keys[0].value;
            for (int i = 1; i < keys.Length; i++) {
                if (p_time <= keys[i].time) {
                    Keyframe from = keys[i - 1];
                    Keyframe to = keys[i];
                    return from.value + (to.value - from.value) * (p_time - from.time) / (to.time - from.time);
                }
            }
            return keys[keys.Length - 1].value;
        }
    }
}
