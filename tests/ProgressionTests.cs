/*
 * Checks how PlayerItemValidator turns race results into owned items, tokens, prize cars,
 * unlockables and achievements, and how UpgradeManager picks active and offered upgrades. Play
 * writes results straight into the profile's races and then runs Validate, so each assertion sees
 * what one validation pass produced. Races chooses race ids through cups, then cities, then the
 * bonus flag, so a test can play a whole cup or every regular or bonus race at once.
 * StartUpgradeManager builds an UpgradeManager with its serialized lists filled before the
 * component wakes.
 */
using System.Collections.Generic;
using System.Linq;
using com.branevia.platform;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;
using GooglePlayGames;
using UnityEngine;
using Xunit;

public class ProgressionTests {
    /// <summary>
    /// Read each time it is used, so it always returns the profile that the latest Load put in
    /// place.
    /// </summary>
    private static UserProfile Profile {
        get { return UserProfilePersistence.Instance.UserProfile; }
    }

    /// <summary>
    /// Plays the given races, each to the position given, with all its tokens and coins.
    /// </summary>
    private static void Play(IEnumerable<string> p_raceIds, int p_position) {
        foreach (string raceId in p_raceIds) {
            PlayerRace race = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerRace>(raceId);
            // A race that is not owned yet is added to the profile by hand, so results can be
            // recorded even for races that validation has not opened.
            if (race == null) Profile.Races.Add(race = new PlayerRace { BaseGameItemId = raceId });
            race.BestPosition = p_position;
            race.TokensCollected = 5;
            race.CoinsCollected = 10;
        }
        // Validation runs once, after every race is written, so unlocks that need several results
        // are judged on the full set.
        PlayerItemValidator.Validate();
    }

    private static IEnumerable<string> Races(bool p_bonus, params string[] p_cupIds) {
        // Passing no cup ids means every cup counts. Passing the bonus flag selects either only
        // bonus cities or only regular ones.
        return GameItemContainer.Instance.GetItemsOfType<Cup>().Where(p_cup => p_cupIds.Length == 0 || p_cupIds.Contains(p_cup.ItemId))
            .SelectMany(p_cup => p_cup.CityIds).Select(GameItemContainer.Instance.GetGameItem<City>)
            .Where(p_city => p_city.IsBonus == p_bonus).SelectMany(p_city => p_city.RacesIds);
    }

    private static bool Has(string p_itemId) {
        return PlayerItemContainer.Instance.HasPlayerItem(p_itemId);
    }

    [Fact]
    public void ValidateOpensCupsCitiesAndRacesAsTokensAndPositionsAllow() {
        Device.New();
        UserProfilePersistence.Load();
        PlayerItemValidator.Validate();
        Assert.True(Has("cruiser") && Has("01_california") && Has("01_san_francisco") && Has("01_san_francisco_1"));
        Assert.False(Has("01_san_francisco_2") || Has("01_los_angeles"));

        Play(new[] { "01_san_francisco_1" }, 6);
        // The local store holds 5 after this pass, the TokensCollected that Play set. Validate
        // therefore also saves what it counted.
        Assert.Equal(5, Device.Local().NumberOfTokens);
        Assert.True(Has("01_los_angeles_1"));
        Assert.False(Has("01_san_francisco_2") || Has("01_los_angeles_2") || Has("01_death_valley"));

        // Sixth place opened the next city's first race but not San Francisco's second race. Fifth
        // place opens that one.
        Play(new[] { "01_san_francisco_1" }, 5);
        Assert.True(Has("01_san_francisco_2"));
    }

    [Fact]
    public void ValidateGivesPrizeCarsUnlocksAndPendingUpgrades() {
        Device.New();
        UserProfilePersistence.Load();
        // The set is held by reference, so the assertions below see achievements unlocked by later
        // passes.
        HashSet<string> achievements = PlayGamesPlatform.Instance.UnlockedAchievements;

        Play(Races(false), 5);
        Assert.True(Profile.ClassicTuneUnlockable.Unlocked && Has("03_utah"));
        Assert.Equal(new[] { "achievement_ost_unlocked" }, achievements);
        // Fifth place in every regular race is not enough for a prize car or an upgrade offer.
        Assert.False(Has("roadster") || Profile.HasPendingUpgrade);

        Play(Races(false, "01_california"), 1);
        Assert.True(Has("roadster") && Profile.HasPendingUpgrade);
        Assert.False(Has("buggy") || Has("explorer"));
        // Taking the upgrade by hand is what clears the pending offer in the next pass.
        Profile.Upgrades.Add(new PlayerUpgrade { BaseGameItemId = "engine_1" });
        Play(Races(true, "01_california"), 1);
        Assert.True(Has("buggy"));
        Assert.False(Profile.HasPendingUpgrade || Profile.PixelCameraUnlockable.Unlocked);

        Play(Races(false).Concat(Races(true)), 1);
        Assert.True(new[] { "coupe", "jeep", "van", "pickup", "explorer" }.All(Has));
        Assert.Equal("explorer", UserProfilePersistence.Instance.LastCarUnlockedId);
        Assert.True(Device.Local().FinalCarUnlockable.Unlocked && Profile.PixelCameraUnlockable.Unlocked);
        Assert.Contains("achievement_retro_unlocked", achievements);
    }

    [Fact]
    public void TokensCollectedAndProScore() {
        Device.New();
        UserProfilePersistence.Load();
        // Position maps to tokens on 02_reno_1: 1st gives 5, 3rd gives 3 and 7th gives 0.
        Assert.Equal(new[] { 5, 3, 0 }, new[] { 1, 3, 7 }.Select(p_position => PlayerItemValidator.GetTokensCollected("02_reno_1", p_position)));

        Play(new[] { "01_san_francisco_1", "01_san_francisco_2" }, 1);
        Race first = GameItemContainer.Instance.GetGameItem<Race>("01_san_francisco_1");
        PlayerItemValidator.ValidateProScore(first, 5, 10);
        // Play recorded 5 tokens and 10 coins for both races. The second call passes 9 coins and
        // must not award the pro score.
        PlayerItemValidator.ValidateProScore(GameItemContainer.Instance.GetGameItem<Race>("01_san_francisco_2"), 5, 9);
        Assert.Equal(new[] { true, false }, Device.Local().Races.Take(2).Select(p_race => p_race.HasProScore));
    }

    private static UpgradeManager StartUpgradeManager(bool p_debug, BoolableStrings p_debugUpgrades) {
        GameObject gameObject = new GameObject("Upgrades");
        // Unity runs Awake only when the object is activated, so the private fields set below are
        // in place before the component reads them.
        gameObject.SetActive(false);
        UpgradeManager manager = gameObject.AddComponent<UpgradeManager>();
        Scene.Set(manager, "m_activateDebugUpgrades", p_debug, "m_debugUpgrades", p_debugUpgrades,
            "m_firstUpgrades", new List<string> { "engine_1", "tires_1", "tank_1", "nitro_1" },
            "m_upgradeOrder", new List<string> { "engine_1", "tires_1", "tank_1", "nitro_1", "gearbox_1", "turbo_1" });
        gameObject.SetActive(true);
        // One frame lets the manager's start-up run before the test reads it.
        PlayerLoop.RunFrame(0.02f);
        return manager;
    }

    [Fact]
    public void UpgradeManagerActivatesOwnedOrDebugUpgradesAndOffersTheNext() {
        Device.New();
        UserProfilePersistence.Load();
        Profile.Upgrades.Add(new PlayerUpgrade { BaseGameItemId = "engine_1" });
        Profile.Upgrades.Add(new PlayerUpgrade { BaseGameItemId = "nitro_1" });
        UpgradeManager manager = StartUpgradeManager(false, new BoolableStrings());
        Assert.Equal(new[] { "engine_1", "nitro_1" }, manager.ActiveUpgrades);
        // 9 is 1 + 8, bits 0 and 3, which match the positions of engine_1 and nitro_1 in
        // m_upgradeOrder.
        Assert.Equal(9, manager.ActiveUpgradesMask);
        Assert.Equal(new[] { 10f, 0, 0, 0, 0, 0, 0.5f, 1 }, manager.GetUpgradeValues());
        // The next three unowned upgrades are offered in m_upgradeOrder order: tires, tank,
        // gearbox. turbo_1 comes fourth and is left out.
        Assert.Equal(new[] { "tires_1", "tank_1", "gearbox_1" }, manager.GetAvailableUpgrades().Select(p_upgrade => p_upgrade.ItemId));
        Profile.Upgrades.Clear();
        // With nothing owned, the offer again starts at the front of the order.
        Assert.Equal(new[] { "engine_1", "tires_1", "tank_1" }, manager.GetAvailableUpgrades().Select(p_upgrade => p_upgrade.ItemId));

        BoolableStrings debugUpgrades = new BoolableStrings();
        Scene.Set(debugUpgrades, "m_values", new List<string> { "tires_1", "turbo_1" }, "m_selected", new List<bool> { false, true });
        Profile.Upgrades.Add(new PlayerUpgrade { BaseGameItemId = "engine_1" });
        manager = StartUpgradeManager(true, debugUpgrades);
        // In debug mode only the selected entries count. tires_1 is listed but not selected, and
        // the owned engine_1 is ignored.
        Assert.Equal(new[] { "turbo_1" }, manager.ActiveUpgrades);
        Assert.Equal(new[] { 0f, 0, 0, 0, 15, 15, 0, 0 }, manager.GetUpgradeValues());

        manager.UpdateDebugList();
        // UpdateDebugList replaces the debug list with the full upgrade order. turbo_1, at index
        // 5, comes out unselected.
        Assert.Equal(manager.GetUpgradeOrder(), Enumerable.Range(0, debugUpgrades.Count).Select(p_index => debugUpgrades[p_index]));
        Assert.False(debugUpgrades.IsSelected(5));
    }
}
