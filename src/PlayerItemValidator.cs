/*
 * Rebuilds what the player owns from their race results. It totals the tokens stored on owned
 * races and grants every cup and city that this total pays for. Within each granted city it opens
 * races in order, and it grants prize cars for golden results. It then flags pending upgrades,
 * sets the three profile unlockables and stores the token total. Every grant first checks the
 * player's item container, so a second Validate adds nothing already owned, and later steps see
 * items added earlier in the same pass.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;

using com.branevia.retroracers.model.item.player.base_item;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;

using com.branevia.retroracers.model.item.game.car;
using com.branevia.platform;

public static class PlayerItemValidator
{
    /// <summary>
    /// Worst finishing position that still opens the next race in a city, and the divisor that
    /// spreads a race's token prize over positions in GetTokensCollected.
    /// </summary>
    public const int MIN_RACE_POSITION_REQUIREMENT = 5;
    public const int MIN_BONUS_RACE_POSITION_REQUIREMENT = 3;

    /// <summary>
    /// The token total is computed once, before any grant, and that one value gates every cup and
    /// city in this pass. ValidateCars must run before ValidateUnlocks, because the final-car
    /// unlock looks for the "explorer" car that ValidateCars may have just given.
    /// </summary>
    public static void Validate(bool p_notifyChanges = true)
    {
        int numberOfTokens = GetUpdatedNumberOfTokens();

        ValidateCups(numberOfTokens);
        ValidateCars();
        ValidateUpgrades();
        ValidateUnlocks();

        UserProfilePersistence.Instance.SetNumberOfTokens(numberOfTokens, p_notifyChanges);
    }

    private static void ValidateUnlocks()
    {
        // Each unlock is checked against its stored Unlocked flag, so its achievement is reported
        // only on the pass that first sets it.
        if (PlayerItemUtils.HasFinishedGame() && !UserProfilePersistence.Instance.UserProfile.ClassicTuneUnlockable.Unlocked)
        {
            UserProfilePersistence.Instance.SetClassicTuneUnlocked(true);
            SocialManager.Instance.ReportOstUnlockedAchievement();
        }

        // Owning the "explorer" car is what sets the final-car flag; ValidateCars gives that car
        // once every cup is finished.
        PlayerCarModel finalCar = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerCarModel>("explorer");

        if(finalCar != null && !UserProfilePersistence.Instance.UserProfile.FinalCarUnlockable.Unlocked)
        {
            UserProfilePersistence.Instance.SetFinalCarUnlocked(true);
            SocialManager.Instance.ReportOstUnlockedAchievement();
        }

        if (PlayerItemUtils.HasCompletedGame() && !UserProfilePersistence.Instance.UserProfile.PixelCameraUnlockable.Unlocked)
        {
            UserProfilePersistence.Instance.SetPixelCameraUnlocked(true);
            SocialManager.Instance.ReportRetroUnlockedAchievement();
        }
    }

    private static void ValidateCars()
    { 
        // Starts true and is ANDed with each cup's results, so one cup lacking all-gold or bonus
        // gold keeps the explorer car back. With no cups at all it stays true.
        bool hasFinishedCups = true;
        UserProfilePersistence.Instance.LastCarUnlockedId = null;
        // The starting car is requested on every pass; GiveCar returns early once it is owned.
        GiveCar("cruiser");

        List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();

		for(int i = 0; i < cups.Count; i++)
        {
            bool hasAllGold = PlayerItemUtils.IsCupGolden(cups[i]);
            bool hasBonusGold = PlayerItemUtils.IsBonusCityGolden(cups[i]);

            if(hasAllGold)
            {
				GiveCar(cups[i].PrizeCar);
            }     

            if (hasBonusGold)
            {
                City city = GetBonusCity(cups[i]);
                GiveCar(city.PrizeCar);
            }

            hasFinishedCups = hasFinishedCups && hasAllGold && hasBonusGold;
        }

        if(hasFinishedCups)
        {
            // Also requires as many PlayerCups as there are cups, so gold results alone do not
            // finish the game while a cup is still unowned.
            List<PlayerCup> playerCups = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerCup>();
            hasFinishedCups = hasFinishedCups && playerCups.Count == cups.Count;
        }
       
        if(hasFinishedCups)
        {
            GiveCar("explorer");
        }
    }

    private static void ValidateUpgrades()
    {
        // Pending means more upgrades are deserved than are held: 4 deserved and 3 owned sets it,
        // while equal counts clear it.
        int numberOfUpgrades = PlayerItemUtils.GetNumberOfDeservedUpgrades();
        int availableUpgrades = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerUpgrade>().Count;

        bool hasPendingUpgrades = numberOfUpgrades > availableUpgrades;
        UserProfilePersistence.Instance.SetPendingUpgrade(hasPendingUpgrades, false);
    }

	/// <summary>
	/// Returns the first city flagged IsBonus, in CityIds order, or null when none is.
	/// </summary>
	private static City GetBonusCity(Cup cup)
	{
		for(int i = 0; i < cup.CityIds.Count; i++)
		{
            City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[i]);

            if (city.IsBonus)
            {
                return city;
			}
		}

        return null;
	}

    private static void GiveCar(string p_carId, bool p_save = true)
    {
        // Empty ids are skipped, so a cup or city with no prize car gives nothing.
        if (string.IsNullOrEmpty(p_carId))
        {
            return;
        }

        // Owned cars are skipped, so each car is added, and its telemetry sent, only once across
        // repeated validations.
        if (PlayerItemContainer.Instance.HasPlayerItem(p_carId))
        {
            return;
        }

        // The starting car, or any id containing "cruiser", sends no unlock telemetry.
        if(!p_carId.Contains("cruiser"))
        {
            TelemetryManager.DispatchCarUnlocked(p_carId);
        }
        
        CarModel car = GameItemContainer.Instance.GetGameItem<CarModel>(p_carId);
        Debug.Log("giving car: " + p_carId);
        PlayerCarModel playerCar = new PlayerCarModel(car);
        UserProfilePersistence.Instance.AddPlayerCarModelToUserProfile(playerCar, p_save);
    }

    private static bool ValidateCups(int p_tokens)
    {
		List<Cup> cups = GameItemContainer.Instance.GetItemsOfType<Cup>();
        bool hasChanged = false;

        for(int i = 0; i < cups.Count; i++)
        {
            // A cup the token total cannot pay for is skipped along with all its cities and races.
            if(cups[i].TokenCost > p_tokens)
            {
                continue;
            }

			PlayerCup playerCup = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerCup>(cups[i].ItemId);

            if (playerCup == null)
            {
                hasChanged = true;

                // he doesn't; give him a new one.
                Cup cup = cups[i];
                playerCup = new PlayerCup(cup);
                UserProfilePersistence.Instance.AddPlayerCupToUserProfile(playerCup, true);
                Debug.Log(string.Format("Giving PlayerCup:{0}", cup.ItemId));
                TelemetryManager.DispatchCupUnlocked(cup.ItemId);
            }

            // ValidateCities is placed before the OR so that short-circuiting never skips it once
            // hasChanged is true.
            hasChanged = ValidateCities(cups[i], p_tokens) || hasChanged;
        }

        return hasChanged;
    }

    private static bool ValidateCities(Cup cup, int p_tokens)
    {
        bool hasChanged = false;

        for(int j = 0; j < cup.CityIds.Count; j++)
        {
            City city = GameItemContainer.Instance.GetGameItem<City>(cup.CityIds[j]);

            if(city.TokenCost > p_tokens)
            {
                continue;
            }

			PlayerCity playerCity = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerCity>(city.ItemId); ;

            if (playerCity == null)
            {
                hasChanged = true;

                // he doesn't; give him a new one.
                playerCity = new PlayerCity(city);
                UserProfilePersistence.Instance.AddPlayerCityToUserProfile(playerCity, true);
            }
                                                               
            hasChanged = ValidateRaces(city) || hasChanged;
        }

        return hasChanged;
    }

    private static bool ValidateRaces(City p_city)
    {
        bool hasChanged = false;

        for(int i = 0; i < p_city.RacesIds.Count; i++)
        {
            Race race = GameItemContainer.Instance.GetGameItem<Race>(p_city.RacesIds[i]);

			PlayerRace playerRace = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerRace>(race.ItemId);

            if(playerRace != null)
            {
                // The player already has this race, continue with the other one.
                continue;
            }

			// Index of the race before this one. At i = 0 the clamp gives 0, the race itself, but
			// that case is let through by the i == 0 test below.
			string previousRaceId = p_city.RacesIds[Mathf.Clamp(i - 1, 0, p_city.RacesIds.Count)];

			Race previousRace = GameItemContainer.Instance.GetGameItem<Race>(previousRaceId);

			PlayerRace previousPlayerRace = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerRace>(previousRace.ItemId);

            // The previous race needs a recorded best position from 1 to
            // MIN_RACE_POSITION_REQUIREMENT. A best of 4 opens this race, while a best of 6, or 0
            // for no result, keeps it locked.
            bool canPlayRace = previousPlayerRace != null && 
                                   previousPlayerRace.BestPosition != 0 && !(previousPlayerRace.BestPosition > MIN_RACE_POSITION_REQUIREMENT);

			// The first race of a reached city is granted whenever it is unowned; any other race
			// only when the one before it qualifies.
			if (i == 0 || canPlayRace)
            {
                // he doesn't; give him a new one.
				hasChanged = true;
				playerRace = new PlayerRace(race);
                UserProfilePersistence.Instance.AddPlayerRaceToUserProfile(playerRace, true);
                continue;
            }
        }

        return hasChanged;
    }

	/// <summary>
	/// Scales the prize down linearly by position, multiplying before the integer division and
	/// clamping to 0..prize. With a prize of 100: 1st gives 100, 3rd gives 100 - 2*100/5 = 60, 6th
	/// gives 0, and 7th, at -20, is clamped to 0.
	/// </summary>
	public static int GetTokensCollected(string p_raceId, int p_position)
	{
        Race race = GameItemContainer.Instance.GetGameItem<Race>(p_raceId);

		int reward = race.TokenPrize;

		return Mathf.Clamp(reward - ((p_position - 1) * reward / PlayerItemValidator.MIN_RACE_POSITION_REQUIREMENT), 0, reward);
	}
						
    /// <summary>
    /// Sums TokensCollected over every owned race, giving 0 when there are none; Validate uses this
    /// sum rather than any stored count.
    /// </summary>
    public static int GetUpdatedNumberOfTokens()
    {
        int tokens = 0;

		var playerRaces = PlayerItemContainer.Instance.GetPlayerItemsByType<PlayerRace>();

        for (int i = 0; i < playerRaces.Count; i++)
        {
            tokens += playerRaces[i].TokensCollected;
        }

        return tokens;
    }

    /// <summary>
    /// A pro score needs tokens equal to the race's full TokenPrize and every coin in the race. The
    /// flag is saved only when the player already owns that race.
    /// </summary>
    public static void ValidateProScore(Race p_race, int p_tokensEarned, int p_coinsCollected)
    {
        if (p_tokensEarned != p_race.TokenPrize || p_coinsCollected != p_race.NumberOfCoins)
            return;

        PlayerRace race = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerRace>(p_race.ItemId);
        if (race != null)
        {
            race.HasProScore = true;
            UserProfilePersistence.Instance.SaveCurrent();
        }
    }
}
