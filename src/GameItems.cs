/*
 * Defines the game's static data items, each a serializable class deriving from BaseGameItem and
 * keyed by its ItemId: car models with their stats, cups, cities, races with their prizes, and
 * upgrades with their bonuses. Items refer to one another only by id strings, so joining them
 * means looking up another item by ItemId.
 */
using System;
using System.Collections.Generic;

namespace com.branevia.retroracers.model.item.game.base_item {
    /// <summary>
    /// An item of the game's data, named by its id.
    /// </summary>
    [Serializable]
    public class BaseGameItem {
        public string ItemId;
    }
}

namespace com.branevia.retroracers.model.item.game.car {
    [Serializable]
    public class CarModel : base_item.BaseGameItem {
        public float MaxSpeedInKPH;
        public float ZeroToMaxSpeedInSeconds;
        public float TurningStrength;
        public float TankCapacity;
    }
}

namespace com.branevia.retroracers.model.item.game.cup {
    [Serializable]
    public class Cup : base_item.BaseGameItem {
        /// <summary>
        /// Ids of City items, which in turn list their Race ids in RacesIds.
        /// </summary>
        public List<string> CityIds;
        public string PrizeCar;
        public int TokenCost;
    }
}

namespace com.branevia.retroracers.model.item.game.city {
    [Serializable]
    public class City : base_item.BaseGameItem {
        public List<string> RacesIds;
        public string PrizeCar;
        public bool IsBonus;
        public int TokenCost;
    }
}

namespace com.branevia.retroracers.model.item.game.race {
    [Serializable]
    public class Race : base_item.BaseGameItem {
        public int TokenPrize;
        public int NumberOfCoins;
    }
}

namespace com.branevia.retroracers.model.item.game.upgrade {
    [Serializable]
    public class Upgrade : base_item.BaseGameItem {
        public int BitMaskValue;
        /// <summary>
        /// One upgrade can carry several bonuses, each naming the value it changes by its
        /// UpgradeType.
        /// </summary>
        public List<UpgradeValues> UpgradeNumbers;

        /// <summary>
        /// A bonus the upgrade adds to one of the car's values.
        /// </summary>
        [Serializable]
        public class UpgradeValues {
            public UpgradeType Type;
            public float Value;
        }
    }
}
