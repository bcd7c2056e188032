/*
 * Checks UserProfile and ProfileUnlockable directly, with no scene and no storage: merging two
 * profiles, copying, serialising and rejecting foreign data. The assembly attribute here switches
 * off parallel test runs for every test class, since they all share singletons, PlayerPrefs and
 * environment variables. Race is a small builder that the other test classes reuse.
 */
using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using com.branevia.retroracers.model.item.player.race;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProfileTests {
    public static PlayerRace Race(string p_id, int p_bestPosition) {
        return new PlayerRace { BaseGameItemId = p_id, BestPosition = p_bestPosition };
    }

    [Fact]
    public void UnlockableMergeKeepsWhatEitherSideHas() {
        // Merging is an OR of the flags, so each side may supply one of them.
        ProfileUnlockable merged = ProfileUnlockable.Merge(new ProfileUnlockable { Unlocked = true }, new ProfileUnlockable { SeenUnlock = true });
        Assert.True(merged.Unlocked && merged.SeenUnlock);
    }

    [Fact]
    public void ProfilesMergeCopyAndRoundTrip() {
        UserProfile local = new UserProfile { RevisionNumber = 3, NumberOfTokens = 5, UnlockedFullGame = true, MusicOn = false };
        local.Races.Add(Race("r1", 2));
        UserProfile remote = new UserProfile { RevisionNumber = 4, NumberOfTokens = 9 };
        remote.Races.Add(Race("r1", 1));
        remote.Races.Add(Race("r2", 3));

        // Local has revision 3 and remote revision 4. The merge takes revision and tokens from the
        // remote (4 and 9), keeps local's UnlockedFullGame and MusicOn values, and holds r1 only
        // once.
        UserProfile merged = UserProfile.Merge(local, remote);
        Assert.Equal(new[] { 4, 9 }, new[] { merged.RevisionNumber, merged.NumberOfTokens });
        Assert.True(merged.UnlockedFullGame);
        Assert.False(merged.MusicOn);
        Assert.Equal(new[] { "r1", "r2" }, merged.Races.Select(p_race => p_race.BaseGameItemId));

        UserProfile copy = UserProfile.Deserialize(UserProfile.Serialize(new UserProfile(merged)));
        Assert.Equal(merged.Races, copy.Races);
        Assert.Equal(new[] { 4, 9 }, new[] { copy.RevisionNumber, copy.NumberOfTokens });
        Assert.True(copy.UnlockedFullGame);

        using MemoryStream stream = new MemoryStream();
        // A Version object serialised with BinaryFormatter is valid data of the wrong type.
        // Deserialize must raise SerializationException for it, not hand back a broken profile.
        new BinaryFormatter().Serialize(stream, new Version(1, 2));
        Assert.Throws<SerializationException>(() => UserProfile.Deserialize(stream.ToArray()));
    }
}
