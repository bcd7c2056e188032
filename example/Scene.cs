// The engine's part, as Unity does it for the game's scene: builds the objects the scene holds, sets
// their serialized fields as a scene load does, activates them, runs frames for a few seconds of
// game time and quits. Missing art is blank placeholders.
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Kept inactive while components are added so none wakes yet. Awake and OnEnable run only at the
/// SetActive calls below, after Set has filled the serialized fields, as a scene load does.
/// </summary>
public static class Scene {
    /// <summary>
    /// One frame is a thirtieth of a second of game time, so Run(5f) steps about 150 frames however
    /// long they take on the clock.
    /// </summary>
    private const float FRAME_TIME = 1f / 30f;

    public static GameObject Application;
    public static GameObject Environment;

    public static void Main() {
        Build();
        Run(5f);
        Debug.Log("[Scene] Quitting.");
    }

    public static void Run(float p_seconds) {
        // Each pass hands FRAME_TIME to the loop as that frame's deltaTime. Because the float sum
        // can land just under p_seconds, one extra frame may run.
        for (float time = 0; time < p_seconds; time += FRAME_TIME) {
            PlayerLoop.RunFrame(FRAME_TIME);
        }
    }

    /// <summary>
    /// Sets serialized fields as a scene load does, given pairs of field name and value.
    /// </summary>
    public static void Set(object p_target, params object[] p_fields) {
        // Fields are taken in pairs, name then value. An odd count throws on the missing value,
        // and a misspelled name makes GetField return null, so SetValue throws. A private field
        // declared on a base class is never found, because GetField sees non-public members of the
        // runtime type only.
        for (int i = 0; i < p_fields.Length; i += 2) {
            p_target.GetType().GetField((string)p_fields[i], BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).SetValue(p_target, p_fields[i + 1]);
        }
    }

    public static void Build() {
        Application = new GameObject("Application");
        Application.SetActive(false);
        // Components wake in the order they were added, so RRApplication gets Awake and OnEnable
        // before UpgradeManager and F2PManager.
        Application.AddComponent<RRApplication>();
        Set(Application.AddComponent<UpgradeManager>(),
            "m_debugUpgrades", new BoolableStrings(),
            "m_firstUpgrades", new List<string> { "engine_1", "tires_1", "tank_1" },
            "m_upgradeOrder", new List<string> { "engine_1", "tires_1", "tank_1", "nitro_1", "gearbox_1", "turbo_1" });
        F2PManager f2p = Application.AddComponent<F2PManager>();
        EventTrigger unlockPopup = new GameObject("Unlock Popup Trigger").AddComponent<EventTrigger>();
        // Clicking the trigger opens a modal with the localized unlock title and text. Only button
        // 0 calls BuyGame on the F2PManager above; other buttons do nothing.
        unlockPopup.onPointerClick = () => ModalManager.AddModal(TextLocalization.Localize("unlock_game_title"), TextLocalization.Localize("unlock_game_text"), null, 2, p_button => {
            if (p_button == 0) f2p.BuyGame();
        });
        Set(f2p, "m_callTrigger", unlockPopup,
            "m_freeCups", new List<string> { "01_california" },
            "m_freeCities", new List<string> { "01_san_francisco" },
            "m_freeRaces", new List<string> { "01_san_francisco_1", "01_san_francisco_2" });

        Environment = new GameObject("Environment");
        Environment.SetActive(false);
        Environment.AddComponent<Animation>().clip = new AnimationClip { name = "environment_day" };
        Set(Environment.AddComponent<EnvironmentManager>(),
            "m_backgroundMesh", Renderer("Background"),
            "m_SkyMesh", Renderer("Sky"),
            "m_CloudMesh", Renderer("Clouds"),
            "m_snowMeshs", new[] { Renderer("Snow Near"), Renderer("Snow Far") },
            "m_defaultSign", new GameObject("Sign"),
            "m_defaultFinishLine", new GameObject("Finish Line"),
            "m_defaultDayTexture", new Texture { name = "day" },
            "m_defaultNightTexture", new Texture { name = "night" },
            "m_defaultAlphaTexture", new Texture { name = "alpha" },
            "m_defaultDayTextureSmall", new Texture { name = "day_small" },
            "m_defaultNightTextureSmall", new Texture { name = "night_small" },
            "m_defaultAlphaTextureSmall", new Texture { name = "alpha_small" },
            "m_defaultEnvironmentAnimation", new AnimationClip { name = "environment_default" });

        // Application is activated first, so all its components wake before any of Environment's.
        Application.SetActive(true);
        Environment.SetActive(true);
    }

    /// <summary>
    /// Each call makes a new active object holding one MeshRenderer with its own Material named
    /// after it, so no two renderers here share a material.
    /// </summary>
    private static MeshRenderer Renderer(string p_name) {
        MeshRenderer renderer = new GameObject(p_name).AddComponent<MeshRenderer>();
        renderer.sharedMaterial = new Material { name = p_name };
        return renderer;
    }
}
