/*
 * Keeps the user profile as a JSON string under one PlayerPrefs key, using LitJson. Load is
 * synchronous: it hands the profile to the callback and also returns it, replacing a missing key,
 * an empty string or unparsable JSON with a new UserProfile, so it never yields null. Save reports
 * null for a null profile or empty JSON, and the same instance once written.
 */
using UnityEngine;
using System;
using LitJson;

public class PlayerPrefsPersistenceProvider : IUserProfilePersistenceProvider {
	
	private const string USER_PROFILE_KEY = "user_profile";
	
	public UserProfile Load(Action<UserProfile> p_profileLoadedCallback) {
		UserProfile profile = null;
		if (!PlayerPrefs.HasKey(USER_PROFILE_KEY)) {
			Debug.LogWarning("PlayerPrefsPersistenceProvider::Load() Couldn't find a saved UserProfile in PlayerPrefs. Creating a new one instead.");
			profile = new UserProfile();
		} else {
			string serializedData = PlayerPrefs.GetString(USER_PROFILE_KEY);
			if (string.IsNullOrEmpty(serializedData)) {
				Debug.LogError("PlayerPrefsPersistenceProvider::Load() Couldn't load a saved UserProfile in PlayerPerfs. Creating a new one instead.");
				profile = new UserProfile();
			} else {
				try {
					profile = JsonMapper.ToObject<UserProfile>(serializedData);
				} catch (JsonException) {
				}
				
				if (profile == null) {
					Debug.LogError("PlayerPrefsPersistenceProvider::Load() Couldn't convert UserProfile from Json. Creating a new one instead.");
					profile = new UserProfile();
				}
			}
		}
		
		p_profileLoadedCallback.SafeCall(profile);
		return profile;
	}
	
	public void Save(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback) {
		if (p_profile == null) {
			Debug.LogError("PlayerPrefsPersistenceProvider::Save() Won't save a null profile. Ask to ResetData() instead.");
			p_profileStoredCallback.SafeCall(null);
			return;
		}
		
		string serializedData = JsonMapper.ToJson(p_profile);
		if(string.IsNullOrEmpty(serializedData)) {
			Debug.LogError("PlayerPrefsPersistenceProvider::Save() Couldn't convert profile do Json.");
			p_profileStoredCallback.SafeCall(null);
			return;
		}
			
		PlayerPrefs.SetString(USER_PROFILE_KEY, serializedData);
		// Flushes to disk now rather than waiting for the application to quit.
		PlayerPrefs.Save();
		
		p_profileStoredCallback.SafeCall(p_profile);
	}
	
	public void ResetData() {
		if (!PlayerPrefs.HasKey(USER_PROFILE_KEY)) {
			Debug.LogError("PlayerPrefsPersistenceProvider::ResetData() No UserProfile to reset.");
			return;
		}

		PlayerPrefs.DeleteKey(USER_PROFILE_KEY);
		PlayerPrefs.Save ();
		Debug.Log("PlayerPrefsPersistenceProvider::ResetData() Data reset.");
	}
}
