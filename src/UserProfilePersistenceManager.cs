/*
 * Saving bumps the revision, writes the local copy, then reads the remote one and either pushes
 * local to it or merges both and writes the merge to each side. Loading reads local then remote
 * and pushes the chosen profile to remote unless remote is ahead. Both paths end by copying the
 * remote's LastSyncRevisionNumber into the local profile, saving it when the two differ, and then
 * dispatching through an event that is cleared after firing. A null passed to any callback means
 * failure, and without a remote provider both paths use the local profile alone.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

/// <summary>
/// Coordinates the local and remote providers and merges profiles by revision numbers. One callback
/// list and one cache exist per direction: overlapping loads share them, and a save waits for the
/// one before it to be dispatched.
/// </summary>
public class UserProfilePersistenceManager {

	private IUserProfilePersistenceProvider m_localProvider;
	private IUserProfilePersistenceProvider m_remoteProvider;

	/// <summary>
	/// Scratch state between the asynchronous steps; ProfileCache is a struct held in a field, so
	/// the steps assign its members in place, and copying it into a local variable would leave the
	/// field unchanged.
	/// </summary>
	private ProfileCache m_loadCache;
	private ProfileCache m_saveCache;
	/// <summary>
	/// True from the start of a save until its dispatch; SaveProfile calls made meanwhile wait in
	/// m_pendingSaves.
	/// </summary>
	private bool m_saving;
	private readonly Queue<Action> m_pendingSaves = new Queue<Action>();

    private event Action<UserProfile> m_onProfileLoaded;
    private event Action<UserProfile> m_onProfileSaved;

    private struct ProfileCache {
        public UserProfile	LocalProfile;
        public UserProfile	RemoteProfile;
        /// <summary>
        /// Profile chosen during a load and pushed to remote; it is what gets dispatched if that
        /// push fails.
        /// </summary>
        public UserProfile	WorkingProfile;

        public void Clear() {
            LocalProfile = null;
            RemoteProfile = null;
            WorkingProfile = null;
        }
    }

    private enum ConflictStatus {
        LocalAhead,
        RemoteAhead,
        Conflicted
    }

    public UserProfilePersistenceManager(IUserProfilePersistenceProvider p_localProvider, IUserProfilePersistenceProvider p_remoteProvider) {
        m_localProvider = p_localProvider;
        m_remoteProvider = p_remoteProvider;
    }

	#region Save profile
    public void SaveProfile(UserProfile p_profile, Action<UserProfile> p_profileStoredCallback) {
        // The cache holds one save at a time, so each waits until DispatchProfileSaved has called
        // the callback of the one before it.
        if (m_saving) {
            m_pendingSaves.Enqueue(() => SaveProfile(p_profile, p_profileStoredCallback));
            return;
        }
        m_saving = true;
        // Only one save runs at a time, so this event holds just this caller's callback.
        m_onProfileSaved += p_profileStoredCallback;

        UserProfile newProfile = new UserProfile(p_profile);
        // Example: revision 5 becomes 6 while the local last sync stays 5, so a remote at revision
        // 5 is seen as LocalAhead below.
        newProfile.RevisionNumber++;

        m_localProvider.Save(newProfile, SPOnLocalProfileSaved);
    }

    private void SPOnLocalProfileSaved(UserProfile p_savedLocalProfile) {
        if (p_savedLocalProfile == null) {
            Debug.Log("[UserProfilePersistenceManager] An error occurred saving local profile. Skipping remote save.");
            DispatchProfileSaved(null);
            return;
        }

        if (m_remoteProvider == null) {
            Debug.Log("[UserProfilePersistenceManager] Sucessfully saved local profile. No remote provider available.");
            DispatchProfileSaved(p_savedLocalProfile);
            return;
        }

        Debug.Log("[UserProfilePersistenceManager] Sucessfully saved local profile. Saving remote profile.");
        // Kept for the remote steps, which run in later callbacks.
        m_saveCache.LocalProfile = p_savedLocalProfile;
        m_remoteProvider.Load(SPOnRemoteProfileLoaded);
    }

    private void SPOnRemoteProfileLoaded(UserProfile p_remoteProfile) {
        if (p_remoteProfile != null) {
            ConflictStatus l_conflictStatus = GetConflictStatus(m_saveCache.LocalProfile, p_remoteProfile);

            switch (l_conflictStatus) {
                case ConflictStatus.LocalAhead: {
                    // Remote is unchanged since the last sync, so local simply overwrites it.
                    m_remoteProvider.Save(m_saveCache.LocalProfile, SPOnRemoteProfileSaved);
                } break;

                case ConflictStatus.Conflicted: {
                    UserProfile mergedProfile = UserProfile.Merge(m_saveCache.LocalProfile, p_remoteProfile);
                        // The merge is written locally first; the remote then gets the provider's
                        // saved result, or the merge itself if the local write returned null.
                        m_localProvider.Save(mergedProfile, (savedLocalProfile) => { 
                            m_saveCache.LocalProfile = mergedProfile;
                            if (savedLocalProfile != null)
                                m_remoteProvider.Save(savedLocalProfile, SPOnRemoteProfileSaved);
                            else
                                m_remoteProvider.Save(mergedProfile, SPOnRemoteProfileSaved);
                            return;
                        });
                } break;

                // RemoteAhead lands here: the remote copy is left as it is and the already saved
                // local profile is reported.
                default: {
                    Debug.Log("[UserProfilePersistenceManager] Unexpected conflict status " + l_conflictStatus + ". Not updating remote profile.");
                    DispatchProfileSaved(m_saveCache.LocalProfile);
                } break;
            }
        } else {
            Debug.Log("[UserProfilePersistenceManager] Error loading remote profile. Dispatching event with local profile.");
            DispatchProfileSaved(m_saveCache.LocalProfile);
        }
    }

    private void SPOnRemoteProfileSaved(UserProfile p_remoteProfile) {
        if (m_saveCache.LocalProfile != null) {
            if (p_remoteProfile != null) {
                Debug.Log("[UserProfilePersistenceManager] Successfully saved remote profile.");
                // The profile the remote returns carries the sync number the local copy adopts
                // before the dispatch.
                UpdateLocalProfile(m_saveCache.LocalProfile, p_remoteProfile, DispatchProfileSaved);
            } else {
                Debug.Log("[UserProfilePersistenceManager] Error: returned saved remote profile null. Dispatching local profile.");
                DispatchProfileSaved(m_saveCache.LocalProfile);
            }
        } else {
            Debug.Log("[UserProfilePersistenceManager] Error: local profile cache is null after saving remote profile. Dispatching remote profile.");
            DispatchProfileSaved(p_remoteProfile);
        }
    }

    private void DispatchProfileSaved(UserProfile p_profile) {
        if (p_profile != null)
            Debug.Log("[UserProfilePersistenceManager] Profile saved! Dispatching event.");
        else
            Debug.Log("[UserProfilePersistenceManager] An error occurred while trying to save the profile.");

        m_onProfileSaved.SafeCall(p_profile);
        // Cleared after firing so this save's callback is not called again by the next save.
        m_onProfileSaved = null;
        m_saveCache.Clear();
        // m_saving is cleared before the queued save runs, so it starts at once instead of
        // queueing itself again; a SaveProfile made from inside the callback above was queued,
        // since m_saving was still true then, and runs here.
        m_saving = false;
        if (m_pendingSaves.Count > 0)
            m_pendingSaves.Dequeue()();
    }
    #endregion

    #region Load profile
	public void LoadProfile(Action<UserProfile> p_profileLoadedCallback) {
        // Each overlapping load starts its own provider reads, but every callback added so far
        // receives whichever result dispatches first.
        m_onProfileLoaded += p_profileLoadedCallback;

        m_localProvider.Load(LPOnLocalProfileLoaded);
	}

    private void DispatchProfileLoaded(UserProfile p_profile) {
        if (p_profile != null)
            Debug.Log("[UserProfilePersistenceManager] Profile loaded! Dispatching event.");
        else
            Debug.Log("[UserProfilePersistenceManager] An error occurred while trying to load the profile.");

        m_onProfileLoaded.SafeCall(p_profile);
        m_onProfileLoaded = null;
        m_loadCache.Clear();
    }

    private void LPOnLocalProfileLoaded(UserProfile p_localProfile) {
        if (p_localProfile == null) {
            Debug.Log("[UserProfilePersistenceManager] Null local profile loaded. Creating new profile.");
            // A blank profile stands in so the revision comparison below always has a local side.
            p_localProfile = new UserProfile();
        }

        m_loadCache.LocalProfile = p_localProfile;

        if (m_remoteProvider == null) {
            Debug.Log("[UserProfilePersistenceManager] No remote persistence provider, using locally loaded profile.");
            DispatchProfileLoaded(m_loadCache.LocalProfile);
        } else {
            m_remoteProvider.Load(LPOnRemoteProfileLoaded);
        }
	}
		
	private void LPOnRemoteProfileLoaded(UserProfile p_remoteProfile) {
        UserProfile l_infoProfile = null;
        bool l_needsUpdating = false;

        if (p_remoteProfile == null) {
            Debug.Log("[UserProfilePersistenceManager] Null remote profile loaded. Using local profile.");
            l_infoProfile = m_loadCache.LocalProfile;
            // No readable remote copy, so the local profile is pushed to remote.
            l_needsUpdating = true;		
		} else {

			Debug.LogFormat("[UserProfilePersistenceManager] Local (rev: {0}, lastSync: {1}) and remote (rev: {2}, lastSync: {3}) profile loaded. Resolving...", m_loadCache.LocalProfile.RevisionNumber, m_loadCache.LocalProfile.LastSyncRevisionNumber, p_remoteProfile.RevisionNumber, p_remoteProfile.LastSyncRevisionNumber);
			ConflictStatus l_status = GetConflictStatus(m_loadCache.LocalProfile, p_remoteProfile);
            switch (l_status) {
                case ConflictStatus.LocalAhead: {
                    Debug.Log("[UserProfilePersistenceManager] Using local profile.");
                    l_infoProfile = m_loadCache.LocalProfile;
                    l_needsUpdating = true;
                } break;

                case ConflictStatus.RemoteAhead: {
                    Debug.Log("[UserProfilePersistenceManager] Using remote profile.");
                    // Remote wins and is dispatched as is; nothing is written to either side on
                    // this path.
                    l_infoProfile = p_remoteProfile;
                } break;

                case ConflictStatus.Conflicted: {
                    l_infoProfile = UserProfile.Merge(m_loadCache.LocalProfile, p_remoteProfile);
                    l_needsUpdating = true;
                } break;
            }
        }

        if (l_needsUpdating) {
            Debug.Log("[UserProfilePersistenceManager] Local or merged profile selected, updating remote profile before dispatching loaded profile.");
            m_loadCache.WorkingProfile = l_infoProfile;
            // The chosen profile is kept in WorkingProfile because the save callback receives only
            // the remote's result.
            m_remoteProvider.Save(l_infoProfile, LPOnRemoteProfileUpdated);
        } else {
            DispatchProfileLoaded(l_infoProfile);
        }
	}

    private void LPOnRemoteProfileUpdated(UserProfile p_remoteProfile) {
        if (p_remoteProfile != null) {
            // LocalProfile is set before the remote load starts, so it is null here only if a
            // dispatch from an overlapping load cleared the shared cache.
            if (m_loadCache.LocalProfile != null) {
                // The working profile, not the original local one, is brought to the remote's sync
                // number and saved locally.
                UpdateLocalProfile(m_loadCache.WorkingProfile, p_remoteProfile, DispatchProfileLoaded);
            } else {
                Debug.Log("[UserProfilePersistenceManager] Updated remote profile received, but cached local profile is missing. Caching remote profile and loading local profile again.");
                // Stored for LPOnLocalProfileLoadedForUpdate before the load, which may answer at once.
                m_loadCache.RemoteProfile = p_remoteProfile;
                m_localProvider.Load(LPOnLocalProfileLoadedForUpdate);
            }
        } else {
            Debug.Log("[UserProfilePersistenceManager] Error: updated remote profile returned null. Dispatching cached loaded profile.");
            DispatchProfileLoaded(m_loadCache.WorkingProfile);
        }
    }

    private void LPOnLocalProfileLoadedForUpdate(UserProfile p_localProfile) {
        if (m_loadCache.RemoteProfile != null) {
            UpdateLocalProfile(p_localProfile, m_loadCache.RemoteProfile, DispatchProfileLoaded);
        } else {
            Debug.Log("[UserProfilePersistenceManager] Error: cannot update local profile to reflect remote changes, loaded remote profile null. Dispatching loaded local profile.");
            DispatchProfileLoaded(p_localProfile);
        }
    }
    #endregion
		
	#region Private methods
    private void UpdateLocalProfile(UserProfile p_localProfile, UserProfile p_remoteProfile, Action<UserProfile> p_callback) {
        if (p_localProfile.LastSyncRevisionNumber != p_remoteProfile.LastSyncRevisionNumber) {
            Debug.Log("[UserProfilePersistenceManager] Updating local profile with new last sync revision number: " + p_remoteProfile.LastSyncRevisionNumber);
            // Mutates the given profile before saving. Example: local sync 5 and remote sync 6 set
            // local to 6 and save it; equal numbers skip the write and pass the profile straight
            // on.
            p_localProfile.LastSyncRevisionNumber = p_remoteProfile.LastSyncRevisionNumber;
            m_localProvider.Save(p_localProfile, p_callback);
        } else {
            Debug.Log("[UserProfilePersistenceManager] Updating local profile: remote and local profiles' LastSyncRevisionNumber are the same. No action taken.");
            p_callback.SafeCall(p_localProfile);
        }
    }
	/// <summary>
	/// Local sync equal to remote revision means remote is unchanged since the last sync, so local
	/// wins; it is checked first, as after any sync both hold the same sync number. Otherwise equal
	/// sync numbers mean remote moved on alone, so remote wins. Example: local sync 4 and remote
	/// rev 4 give LocalAhead. Anything else is a merge.
	/// </summary>
	private ConflictStatus GetConflictStatus(UserProfile p_localProfile, UserProfile p_remoteProfile) {	
		if (p_localProfile.LastSyncRevisionNumber == p_remoteProfile.RevisionNumber) {
            return ConflictStatus.LocalAhead;
		}
		
		// Example: local sync 4 against remote rev 7 with sync 4 gives RemoteAhead.
		if (p_localProfile.LastSyncRevisionNumber == p_remoteProfile.LastSyncRevisionNumber) {
            return ConflictStatus.RemoteAhead;
		}
		
		// Example: local sync 4 against remote rev 7 with sync 6 gives Conflicted.
		return ConflictStatus.Conflicted;
	}
	#endregion
}
