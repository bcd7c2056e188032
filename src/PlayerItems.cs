/*
 * Defines what the player's profile holds for each game item. A BasePlayerItem keeps only the id
 * of the game item it was made from, and each subclass pairs with one game item type. Equality and
 * hashing use that id together with the exact runtime type, so sets and merges treat items of
 * different kinds with the same id as different. The parameterless constructors build an item with
 * no game item, leaving its id null.
 */
using System;
using com.branevia.retroracers.model.item.game.base_item;
using com.branevia.retroracers.model.item.game.car;
using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.game.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.game.upgrade;

namespace com.branevia.retroracers.model.item.player.base_item {
    /// <summary>
    /// What the player holds of a game item. Two player items are equal when they name the same
    /// game item, so merged profile lists keep one of each.
    /// </summary>
    [Serializable]
    public class BasePlayerItem {
        public string BaseGameItemId;

        public BasePlayerItem() {
        }

        /// <summary>
        /// Copies only the id; a null p_item throws here.
        /// </summary>
        public BasePlayerItem(BaseGameItem p_item) {
            BaseGameItemId = p_item.ItemId;
        }

        public override bool Equals(object p_other) {
            BasePlayerItem other = p_other as BasePlayerItem;
            // The type check keeps a PlayerCup and a PlayerCity with the same id apart. Subclass
            // fields are not compared, so two PlayerRace items for one race with different best
            // positions are equal, and a merge keeps whichever it meets first.
            return other != null && other.GetType() == GetType() && other.BaseGameItemId == BaseGameItemId;
        }

        public override int GetHashCode() {
            // Hashes the id only, matching Equals. Items of different types with one id share a
            // hash, but Equals still tells them apart. All items with a null id hash to 0.
            return BaseGameItemId == null ? 0 : BaseGameItemId.GetHashCode();
        }
    }

    [Serializable]
    public class PlayerCarModel : BasePlayerItem {
        public PlayerCarModel() {
        }

        public PlayerCarModel(CarModel p_car) : base(p_car) {
        }
    }
}

namespace com.branevia.retroracers.model.item.player.cup {
    [Serializable]
    public class PlayerCup : base_item.BasePlayerItem {
        public PlayerCup() {
        }

        public PlayerCup(Cup p_cup) : base(p_cup) {
        }
    }
}

namespace com.branevia.retroracers.model.item.player.city {
    [Serializable]
    public class PlayerCity : base_item.BasePlayerItem {
        public PlayerCity() {
        }

        public PlayerCity(City p_city) : base(p_city) {
        }
    }
}

namespace com.branevia.retroracers.model.item.player.race {
    /// <summary>
    /// The player's results on a race; a best position of 0 means not finished.
    /// </summary>
    [Serializable]
    public class PlayerRace : base_item.BasePlayerItem {
        public int BestPosition;
        public int TokensCollected;
        public int CoinsCollected;
        public int FuelRemaining;
        public bool HasProScore;

        public PlayerRace() {
        }

        public PlayerRace(Race p_race) : base(p_race) {
        }
    }
}

namespace com.branevia.retroracers.model.item.player.upgrade {
    [Serializable]
    public class PlayerUpgrade : base_item.BasePlayerItem {
        public PlayerUpgrade() {
        }

        public PlayerUpgrade(Upgrade p_upgrade) : base(p_upgrade) {
        }
    }
}
