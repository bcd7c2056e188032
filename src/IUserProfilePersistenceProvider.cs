using System;

/// <summary>
/// A store of the profile. Load and Save answer through their callbacks; null means it failed.
/// </summary>
public interface IUserProfilePersistenceProvider {
    UserProfile Load(Action<UserProfile> p_profileLoadedCallback);

    void Save(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback);

    void ResetData();
}
