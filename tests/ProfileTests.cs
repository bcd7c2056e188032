using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class ProfileTests {
    [Fact]
    public void UnlockableMergeKeepsWhatEitherSideHas() {
        ProfileUnlockable merged = ProfileUnlockable.Merge(new ProfileUnlockable { Unlocked = true }, new ProfileUnlockable { SeenUnlock = true });
        Assert.True(merged.Unlocked && merged.SeenUnlock);
    }
}
