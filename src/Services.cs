/*
 * Gathers small services the game calls. SocialManager, a singleton made on first use, sends its
 * two achievement ids to Play Games and logs whether each report went through. TelemetryManager
 * writes each event to the log with its id. BoolableStrings keeps two parallel serialized lists: a
 * string and its selected flag at the same index.
 */
using System;
using System.Collections.Generic;
using GooglePlayGames;
using UnityEngine;

/// <summary>
/// Reports the game's achievements to Google Play Games.
/// </summary>
public class SocialManager {
    private const string OST_ACHIEVEMENT_ID = "achievement_ost_unlocked";
    private const string RETRO_ACHIEVEMENT_ID = "achievement_retro_unlocked";

    private static SocialManager m_instance;

    public static SocialManager Instance {
        // Made on the first read and reused after, so every caller shares one instance.
        get { return m_instance ?? (m_instance = new SocialManager()); }
    }

    public void ReportOstUnlockedAchievement() {
        ReportAchievement(OST_ACHIEVEMENT_ID);
    }

    public void ReportRetroUnlockedAchievement() {
        ReportAchievement(RETRO_ACHIEVEMENT_ID);
    }

    private void ReportAchievement(string p_achievementId) {
        // The callback only logs the outcome; a report that fails is not tried again.
        PlayGamesPlatform.Instance.UnlockAchievement(p_achievementId, p_success => {
            Debug.Log("[SocialManager] Achievement " + p_achievementId + (p_success ? " reported." : " not reported."));
        });
    }
}

/// <summary>
/// The game's telemetry events, written to the log: there is no analytics service here.
/// </summary>
public static class TelemetryManager {
    public static void DispatchCarUnlocked(string p_carId) {
        Debug.Log("[TelemetryManager] car_unlocked: " + p_carId);
    }

    public static void DispatchCupUnlocked(string p_cupId) {
        Debug.Log("[TelemetryManager] cup_unlocked: " + p_cupId);
    }
}

/// <summary>
/// Strings, each with a selected flag, as the inspector lists them.
/// </summary>
[Serializable]
public class BoolableStrings {
    [SerializeField]
    private List<string> m_values = new List<string>();

    [SerializeField]
    private List<bool> m_selected = new List<bool>();

    public int Count {
        get { return m_values.Count; }
    }

    public string this[int p_index] {
        get { return m_values[p_index]; }
    }

    public bool IsSelected(int p_index) {
        return m_selected[p_index];
    }

    public void Clear() {
        m_values.Clear();
        m_selected.Clear();
    }

    public void AddRange(IEnumerable<string> p_values) {
        foreach (string value in p_values) {
            m_values.Add(value);
            // New strings always start unselected; nothing here sets a flag to true.
            m_selected.Add(false);
        }
    }
}
