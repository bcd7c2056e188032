using System;
using System.Collections.Generic;
using LitJson;
using UnityEngine;

/// <summary>
/// The game's strings in the profile's language, from Resources/Localization; a key with no string
/// reads as itself.
/// </summary>
public static class TextLocalization {
    private static Dictionary<string, string> m_strings = new Dictionary<string, string>();

    public static void Init() {
        Dictionary<string, Dictionary<string, string>> languages = JsonMapper.ToObject<Dictionary<string, Dictionary<string, string>>>(Resources.Load<TextAsset>("Localization").text);
        if (!languages.TryGetValue(UserProfilePersistence.Instance.UserProfile.SelectedLanguage, out m_strings)) {
            m_strings = new Dictionary<string, string>();
        }
    }

    public static string Localize(string p_key) {
        string text;
        return m_strings.TryGetValue(p_key, out text) ? text : p_key;
    }
}

/// <summary>
/// Keeps the modals for the game's UI to show, in order, and logs each.
/// </summary>
public static class ModalManager {
    public class Modal {
        public string Title;
        public string Text;
        public Texture Icon;
        public int Buttons;
        public Action<int> OnButton;
    }

    public static readonly List<Modal> Modals = new List<Modal>();

    public static void AddModal(string p_title, string p_text, Texture p_icon, int p_buttons, Action<int> p_onButton) {
        Modals.Add(new Modal { Title = p_title, Text = p_text, Icon = p_icon, Buttons = p_buttons, OnButton = p_onButton });
        Debug.Log("[ModalManager] " + p_title + ": " + p_text);
    }
}
