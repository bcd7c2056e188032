/*
 * Checks how the profile moves between the local PlayerPrefs store and the cloud store. The tests
 * cover first start, saving, loading after a restart or on a fresh device, merging saves from two
 * devices, and a cloud that cannot be opened or answers late. UserProfilePersistence.Load is
 * called again to stand in for a new start, and Device.Local and Device.Cloud read each store
 * directly. LaterCloud holds every cloud answer in a queue until the test drains it, so the order
 * of two overlapping saves can be controlled.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Xunit;

public class PersistenceTests {
    [Fact]
    public void FirstStartCreatesProfileAndPushesItToTheCloud() {
        Device.New();
        Assert.Equal(0, UserProfilePersistence.Load().UserProfile.RevisionNumber);
        Assert.NotNull(Device.Cloud());

        // An empty string and a cut-off JSON object under "user_profile" must both load as a
        // profile with no races instead of throwing.
        PlayerPrefs.SetString("user_profile", "");
        Assert.Empty(UserProfilePersistence.Load().UserProfile.Races);
        PlayerPrefs.SetString("user_profile", "{\"RevisionNumber\":");
        Assert.Empty(UserProfilePersistence.Load().UserProfile.Races);
    }

    [Fact]
    public void ChangeSavedIsInBothStoresAndLoadedAfterRestart() {
        Device.New();
        UserProfilePersistence.Load().SetNumberOfTokens(42);
        Assert.Equal(42, Device.Local().NumberOfTokens);
        Assert.Equal(42, Device.Cloud().NumberOfTokens);

        // Instance is the object the earlier Load returned. Loading again afterwards shows that 43
        // was written through to storage, not only kept in memory.
        UserProfilePersistence.Instance.SetNumberOfTokens(43);
        Assert.Equal(43, Device.Cloud().NumberOfTokens);
        Assert.Equal(43, UserProfilePersistence.Load().UserProfile.NumberOfTokens);
    }

    [Fact]
    public void FreshDeviceLoadsCloudProgress() {
        Device.New();
        UserProfilePersistence.Load().AddPlayerRaceToUserProfile(ProfileTests.Race("r1", 2), true);
        // Only the local store is wiped, so the race seen after the next Load can have come only
        // from the cloud copy.
        new PlayerPrefsPersistenceProvider().ResetData();

        Assert.Equal(2, Assert.Single(UserProfilePersistence.Load().UserProfile.Races).BestPosition);
    }

    [Fact]
    public void SavesFromTwoDevicesAreMergedInTheLaterOnesStore() {
        Device.New();
        UserProfilePersistence deviceA = UserProfilePersistence.Load();
        // Switching the local file stands in for a second device that shares the same cloud. The
        // save made here leaves r2 in the cloud without deviceA knowing of it.
        Device.UseLocalStore("b.json");
        UserProfilePersistence.Load().AddPlayerRaceToUserProfile(ProfileTests.Race("r2", 1), true);
        Device.UseLocalStore("prefs.json");
        // deviceA still holds its old profile, so this save must merge r2 from the cloud with its
        // own r1, giving 2 races in memory and in both stores.
        deviceA.AddPlayerRaceToUserProfile(ProfileTests.Race("r1", 1), true);

        Assert.Equal(2, deviceA.UserProfile.Races.Count);
        Assert.Equal(2, Device.Local().Races.Count);
        Assert.Equal(2, Device.Cloud().Races.Count);
    }

    [Fact]
    public void CloudSaveThatCannotBeOpenedLeavesLocalProfileInUse() {
        Device.New();
        UserProfilePersistence.Load().SetNumberOfTokens(7);
        // A plain file named "file" makes the path under it impossible to create as a directory,
        // so the cloud save cannot be opened.
        File.WriteAllText(Path.Combine(Device.Folder, "file"), "");
        Environment.SetEnvironmentVariable("PLAYGAMES_SAVE_DIR", Path.Combine(Device.Folder, "file", "cloud"));

        UserProfilePersistence persistence = UserProfilePersistence.Load();
        Assert.Equal(7, persistence.UserProfile.NumberOfTokens);
        persistence.SetNumberOfTokens(8);
        Assert.Equal(8, persistence.UserProfile.NumberOfTokens);
        Assert.Equal(8, Device.Local().NumberOfTokens);
    }

    /// <summary>
    /// A cloud store that answers only when the test runs its pending calls, as a real network does.
    /// </summary>
    private class LaterCloud : IUserProfilePersistenceProvider {
        /// <summary>
        /// Each queued action delivers one answer, and the test runs them in order.
        /// </summary>
        public readonly Queue<Action> Pending = new Queue<Action>();
        private UserProfile m_stored = new UserProfile();

        public UserProfile Load(Action<UserProfile> p_callback) {
            Pending.Enqueue(() => p_callback(m_stored));
            // Returning null means there is no answer yet, so callers must wait for the callback.
            return null;
        }

        public void Save(UserProfile p_profile, Action<UserProfile> p_callback) {
            // The stored copy is marked as synced at the revision it was saved with, the way a
            // cloud answer reports its sync point.
            Pending.Enqueue(() => p_callback(m_stored = new UserProfile(p_profile) { LastSyncRevisionNumber = p_profile.RevisionNumber }));
        }

        public void ResetData() {
        }
    }

    [Fact]
    public void SaveStartedBeforeTheLastOneAnswersWaitsForIt() {
        Device.New();
        LaterCloud cloud = new LaterCloud();
        UserProfilePersistenceManager manager = new UserProfilePersistenceManager(new PlayerPrefsPersistenceProvider(), cloud);
        UserProfile first = null, second = null;
        manager.SaveProfile(new UserProfile { NumberOfTokens = 1 }, p_profile => first = p_profile);
        // The second save is issued while the first is still unanswered. Both callbacks must still
        // get their own token count, and the local store must end at the later value, 2.
        manager.SaveProfile(new UserProfile { NumberOfTokens = 2 }, p_profile => second = p_profile);
        while (cloud.Pending.Count > 0) cloud.Pending.Dequeue()();

        Assert.Equal(new[] { 1, 2 }, new[] { first.NumberOfTokens, second.NumberOfTokens });
        Assert.Equal(2, Device.Local().NumberOfTokens);
    }
}
