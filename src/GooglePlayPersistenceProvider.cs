/*
 * Stores the user profile as one Play Games saved game, opened with automatic conflict resolution
 * that keeps the copy with the longest recorded playtime. Load and Save are both asynchronous:
 * each first opens the save, then reads or commits binary data, and reports through
 * OnProfileLoaded or OnProfileStored, passing null on any failure. The callbacks and
 * m_storedProfile are single shared fields, so a second Load or Save started before the first
 * finishes replaces the earlier callback.
 */
using System;
using GooglePlayGames;
using GooglePlayGames.BasicApi;
using GooglePlayGames.BasicApi.SavedGame;
using UnityEngine;

public class GooglePlayPersistenceProvider : IUserProfilePersistenceProvider {
	private const string SAVE_FILENAME = "horizon_save";

	/// <summary>
	/// Handed to OnProfileStored once the commit succeeds; set only after the open has succeeded.
	/// </summary>
	private UserProfile m_storedProfile;

    #region IUserProfilePersistenceProvider

    UserProfile IUserProfilePersistenceProvider.Load(Action<UserProfile> p_profileLoadedCallback)
    {
        // Returns null: the profile is answered through the callback once the save is read.
        OnProfileLoaded = p_profileLoadedCallback;
        OpenSavedGame(OnSavedGameOpened);
        return null;
    }

    public Action<UserProfile> OnProfileLoaded { get; set; }
	public Action<UserProfile> OnProfileStored { get; set; }
    
    public void Save(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback) {
        OnProfileStored = p_profileStoredCallback;
        // The cloud copy is the sync point: what it stores carries its revision as the last sync.
        UserProfile storedProfile = new UserProfile(p_profile) { LastSyncRevisionNumber = p_profile.RevisionNumber };
        OpenSavedGame((p_status, p_game) => {
            if (p_status != SavedGameRequestStatus.Success) {
                Debug.Log("[GooglePlayPersistenceProvider] Error opening save game: " + p_status);
                OnProfileStored.SafeCall(null);
                return;
            }
            m_storedProfile = storedProfile;
            // Playtime metadata comes from TotalRaceTime, which is what UseLongestPlaytime
            // compares, so the save with more race time wins conflicts.
            SaveGame(p_game, UserProfile.Serialize(storedProfile), TimeSpan.FromSeconds(storedProfile.TotalRaceTime));
        });
    }

    public void ResetData() {
    }
    #endregion

    private void ShowSelectUI()
    {
        uint maxNumToDisplay = 5;
        bool allowCreateNew = false;
        bool allowDelete = true;

        ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
        savedGameClient.ShowSelectSavedGameUI("Select saved game",
                                              maxNumToDisplay,
                                              allowCreateNew,
                                              allowDelete,
                                              OnSavedGameSelected);
    }

    private void OnSavedGameSelected(SelectUIStatus status, ISavedGameMetadata game)
    {
    }

    private void OpenSavedGame(Action<SavedGameRequestStatus, ISavedGameMetadata> p_onOpened) {
		Debug.Log("[GooglePlayPersistenceProvider] Opening save game...");

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// Opened again for every load and save; reads may be served from the local cache before
		// the network.
		savedGameClient.OpenWithAutomaticConflictResolution(SAVE_FILENAME,
		                                                    DataSource.ReadCacheOrNetwork,
		                                                    ConflictResolutionStrategy.UseLongestPlaytime,
		                                                    p_onOpened);
	}

	private void OnSavedGameOpened(SavedGameRequestStatus p_status, ISavedGameMetadata p_game) {
		if (p_status == SavedGameRequestStatus.Success) {
			Debug.Log("[GooglePlayPersistenceProvider] Successfully opened save game.");
            LoadGameData(p_game);
		} else {
			Debug.Log("[GooglePlayPersistenceProvider] Error opening save game: " + p_status);
            // A failed open ends the load with null, just as a failed read does.
            OnProfileLoaded.SafeCall(null);
		}
	}

	private void LoadGameData(ISavedGameMetadata p_game) {
		Debug.Log("[GooglePlayPersistenceProvider] Loading game data...");

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;
		// Reading needs the metadata from a successful open, which is why loading goes through
		// OnSavedGameOpened first.
		savedGameClient.ReadBinaryData(p_game, OnSavedGameDataRead);
	}

	private void OnSavedGameDataRead(SavedGameRequestStatus status, byte[] data) {
        if (status == SavedGameRequestStatus.Success)
        {
            Debug.Log("[GooglePlayPersistenceProvider] Game data successfully loaded.");
            // Only this success path deserializes; every failure, and a save that holds no data
            // yet, passes null to OnProfileLoaded.
            UserProfile profile = data.Length > 0 ? UserProfile.Deserialize(data) : null;
            OnProfileLoaded.SafeCall(profile);
        }
        else
        {
            Debug.Log("[GooglePlayPersistenceProvider] Error loading game data: " + status);
            OnProfileLoaded.SafeCall(null);
        }
    }

	private void SaveGame(ISavedGameMetadata p_game, byte[] p_savedData, TimeSpan p_totalPlaytime) {
		Debug.Log("[GooglePlayPersistenceProvider] ");

		ISavedGameClient savedGameClient = PlayGamesPlatform.Instance.SavedGame;

		SavedGameMetadataUpdate.Builder builder = new SavedGameMetadataUpdate.Builder();
		// The description records the local time of the save.
		builder = builder
			.WithUpdatedPlayedTime(p_totalPlaytime)
			.WithUpdatedDescription("Saved game at " + System.DateTime.Now);

		SavedGameMetadataUpdate updatedMetadata = builder.Build();
		// The profile bytes and the metadata are committed together; OnSavedGameWritten reports
		// the result.
		savedGameClient.CommitUpdate(p_game, updatedMetadata, p_savedData, OnSavedGameWritten);
	}
	
	private void OnSavedGameWritten(SavedGameRequestStatus p_status, ISavedGameMetadata p_game) {
		if (p_status == SavedGameRequestStatus.Success) {
			Debug.Log("[GooglePlayPersistenceProvider] Game successfully saved.");
			OnProfileStored.SafeCall(m_storedProfile);
		}
		else {
			Debug.Log("[GooglePlayPersistenceProvider] ");
			OnProfileStored.SafeCall(null);
		}
	}
}
