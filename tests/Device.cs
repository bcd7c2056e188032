using System;
using System.IO;
using System.Reflection;
using Facebook.Unity;
using GooglePlayGames;
using UnityEngine;
using VoxelBusters.NativePlugins;

/// <summary>
/// A new device for each test: an empty scene, its own PlayerPrefs file and cloud save folder.
/// </summary>
static class Device {
    public static string Folder;

    public static void New() {
        Restart();
        Environment.SetEnvironmentVariable("FACEBOOK_ACCOUNT", null);
        PlayGamesPlatform.Instance.UnlockedAchievements.Clear();
        NPBinding.Billing.PaidProductIds.Clear();
        ModalManager.Modals.Clear();
        Folder = Directory.CreateTempSubdirectory("game-test").FullName;
        UseLocalStore("prefs.json");
        Environment.SetEnvironmentVariable("PLAYGAMES_SAVE_DIR", Path.Combine(Folder, "cloud"));
    }

    /// <summary>
    /// Ends the game's process: the scene, the Facebook session and the FacebookManager go.
    /// </summary>
    public static void Restart() {
        PlayerLoop.UnloadScene();
        FB.LogOut();
        typeof(FacebookManager).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
    }

    public static void UseLocalStore(string p_file) {
        Environment.SetEnvironmentVariable("PLAYERPREFS_PATH", Path.Combine(Folder, p_file));
    }

    public static UserProfile Local() {
        return new PlayerPrefsPersistenceProvider().Load(null);
    }

    public static UserProfile Cloud() {
        UserProfile loaded = null;
        ((IUserProfilePersistenceProvider)new GooglePlayPersistenceProvider()).Load(p_profile => loaded = p_profile);
        return loaded;
    }
}
