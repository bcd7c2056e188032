using System.Collections.Generic;
using System.Linq;
using LitJson;
using UnityEngine;
using com.branevia.retroracers.model.item.game.base_item;
using com.branevia.retroracers.model.item.game.car;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;
using com.branevia.retroracers.model.item.player.base_item;
using com.branevia.retroracers.model.item.player.race;

namespace com.branevia.platform {
    /// <summary>
    /// The game's items, read once from Resources/GameItems.
    /// </summary>
    public class GameItemContainer {
        private class GameItemData {
            public List<CarModel> Cars;
            public List<Cup> Cups;
            public List<City> Cities;
            public List<Race> Races;
            public List<Upgrade> Upgrades;
        }

        private static GameItemContainer m_instance;

        private readonly List<BaseGameItem> m_items = new List<BaseGameItem>();

        public static GameItemContainer Instance {
            get { return m_instance ?? (m_instance = new GameItemContainer()); }
        }

        private GameItemContainer() {
            GameItemData data = JsonMapper.ToObject<GameItemData>(Resources.Load<TextAsset>("GameItems").text);
            m_items.AddRange(data.Cars);
            m_items.AddRange(data.Cups);
            m_items.AddRange(data.Cities);
            m_items.AddRange(data.Races);
            m_items.AddRange(data.Upgrades);
        }

        public T GetGameItem<T>(string p_itemId) where T : BaseGameItem {
            return m_items.OfType<T>().FirstOrDefault(p_item => p_item.ItemId == p_itemId);
        }

        public List<T> GetItemsOfType<T>() where T : BaseGameItem {
            return m_items.OfType<T>().ToList();
        }
    }

    /// <summary>
    /// The items of the current profile, found by type and by the game item they name.
    /// </summary>
    public class PlayerItemContainer {
        private static PlayerItemContainer m_instance;

        public static PlayerItemContainer Instance {
            get { return m_instance ?? (m_instance = new PlayerItemContainer()); }
        }

        private IEnumerable<BasePlayerItem> Items {
            get {
                UserProfile profile = UserProfilePersistence.Instance.UserProfile;
                return profile.Cups.Concat<BasePlayerItem>(profile.Cities).Concat(profile.Races).Concat(profile.Upgrades).Concat(profile.Cars);
            }
        }

        public T GetPlayerItemByTypeId<T>(string p_itemId) where T : BasePlayerItem {
            return Items.OfType<T>().FirstOrDefault(p_item => p_item.BaseGameItemId == p_itemId);
        }

        public List<T> GetPlayerItemsByType<T>() where T : BasePlayerItem {
            return Items.OfType<T>().ToList();
        }

        public bool HasPlayerItem(string p_itemId) {
            return Items.Any(p_item => p_item.BaseGameItemId == p_itemId);
        }
    }

    /// <summary>
    /// Progression rules over the game's items and the player's race results.
    /// </summary>
    public static class PlayerItemUtils {
        /// <summary>
        /// Every race of the cup's regular cities won.
        /// </summary>
        public static bool IsCupGolden(Cup p_cup) {
            return AllFinishedWithin(GetRaceIds(p_cup, false), 1);
        }

        /// <summary>
        /// The cup has a bonus city and every race of it is won.
        /// </summary>
        public static bool IsBonusCityGolden(Cup p_cup) {
            List<string> raceIds = GetRaceIds(p_cup, true);
            return raceIds.Count > 0 && AllFinishedWithin(raceIds, 1);
        }

        /// <summary>
        /// Every race of every cup's regular cities finished within the position required.
        /// </summary>
        public static bool HasFinishedGame() {
            return Cups.All(p_cup => AllFinishedWithin(GetRaceIds(p_cup, false), PlayerItemValidator.MIN_RACE_POSITION_REQUIREMENT));
        }

        /// <summary>
        /// Every cup golden, and every bonus city.
        /// </summary>
        public static bool HasCompletedGame() {
            // A cup with no bonus city has no bonus race to win.
            return Cups.All(p_cup => IsCupGolden(p_cup) && AllFinishedWithin(GetRaceIds(p_cup, true), 1));
        }

        /// <summary>
        /// One upgrade for each golden cup.
        /// </summary>
        public static int GetNumberOfDeservedUpgrades() {
            return Cups.Count(IsCupGolden);
        }

        private static List<Cup> Cups {
            get { return GameItemContainer.Instance.GetItemsOfType<Cup>(); }
        }

        private static List<string> GetRaceIds(Cup p_cup, bool p_bonus) {
            return p_cup.CityIds.Select(GameItemContainer.Instance.GetGameItem<City>)
                .Where(p_city => p_city.IsBonus == p_bonus)
                .SelectMany(p_city => p_city.RacesIds).ToList();
        }

        private static bool AllFinishedWithin(List<string> p_raceIds, int p_position) {
            return p_raceIds.All(p_raceId => {
                PlayerRace race = PlayerItemContainer.Instance.GetPlayerItemByTypeId<PlayerRace>(p_raceId);
                return race != null && race.BestPosition != 0 && race.BestPosition <= p_position;
            });
        }
    }
}
