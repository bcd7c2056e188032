using System;
using com.branevia.retroracers.model.item.player.base_item;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;

/// <summary>
/// The current profile, loaded when first used through the persistence manager, with PlayerPrefs as
/// the local store and Google Play saved games as the cloud store.
/// </summary>
public class UserProfilePersistence {
    private static UserProfilePersistence m_instance;

    private readonly UserProfilePersistenceManager m_manager;

    public static UserProfilePersistence Instance {
        get { return m_instance ?? Load(); }
    }

    public UserProfile UserProfile { get; private set; }

    public string LastCarUnlockedId { get; set; }

    private UserProfilePersistence() {
        m_manager = new UserProfilePersistenceManager(new PlayerPrefsPersistenceProvider(), new GooglePlayPersistenceProvider());
        m_manager.LoadProfile(p_profile => UserProfile = p_profile);
    }

    /// <summary>
    /// Loads the profile from the stores anew, as a start of the game does.
    /// </summary>
    internal static UserProfilePersistence Load() {
        m_instance = new UserProfilePersistence();
        return m_instance;
    }

    /// <summary>
    /// Saves the current profile and keeps the profile that the save answers.
    /// </summary>
    public void SaveCurrent() {
        m_manager.SaveProfile(UserProfile, p_profile => {
            if (p_profile != null) UserProfile = p_profile;
        });
    }

    private void Change(Action<UserProfile> p_change, bool p_save) {
        p_change(UserProfile);
        if (p_save) SaveCurrent();
    }

    public void SetNumberOfTokens(int p_tokens, bool p_save = true) {
        Change(p_profile => p_profile.NumberOfTokens = p_tokens, p_save);
    }

    public void SetPendingUpgrade(bool p_pending, bool p_save = true) {
        Change(p_profile => p_profile.HasPendingUpgrade = p_pending, p_save);
    }

    public void SetClassicTuneUnlocked(bool p_unlocked, bool p_save = true) {
        Change(p_profile => p_profile.ClassicTuneUnlockable.Unlocked = p_unlocked, p_save);
    }

    public void SetFinalCarUnlocked(bool p_unlocked, bool p_save = true) {
        Change(p_profile => p_profile.FinalCarUnlockable.Unlocked = p_unlocked, p_save);
    }

    public void SetPixelCameraUnlocked(bool p_unlocked, bool p_save = true) {
        Change(p_profile => p_profile.PixelCameraUnlockable.Unlocked = p_unlocked, p_save);
    }

    public void SetUnlockedFullGame(bool p_unlocked, bool p_save = true) {
        Change(p_profile => p_profile.UnlockedFullGame = p_unlocked, p_save);
    }

    /// <summary>
    /// Logging in is where the player chooses to be logged in again at the next start.
    /// </summary>
    public void SetLoggedToFacebook(bool p_loggedIn, bool p_save = true) {
        Change(p_profile => p_profile.IsLoggedToFacebook = p_profile.FacebookAutoLogin = p_loggedIn, p_save);
    }

    public void SetFacebookAutoLogin(bool p_autoLogin, bool p_save = true) {
        Change(p_profile => p_profile.FacebookAutoLogin = p_autoLogin, p_save);
    }

    public void AddPlayerCupToUserProfile(PlayerCup p_cup, bool p_save) {
        Change(p_profile => p_profile.Cups.Add(p_cup), p_save);
    }

    public void AddPlayerCityToUserProfile(PlayerCity p_city, bool p_save) {
        Change(p_profile => p_profile.Cities.Add(p_city), p_save);
    }

    public void AddPlayerRaceToUserProfile(PlayerRace p_race, bool p_save) {
        Change(p_profile => p_profile.Races.Add(p_race), p_save);
    }

    public void AddPlayerCarModelToUserProfile(PlayerCarModel p_car, bool p_save) {
        LastCarUnlockedId = p_car.BaseGameItemId;
        Change(p_profile => p_profile.Cars.Add(p_car), p_save);
    }
}
