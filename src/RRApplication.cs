using System;
using System.Collections;
using LitJson;
using UnityEngine;

/// <summary>
/// Starts the game: loads the settings and base data, loads the profile, validates the player's
/// items, starts Facebook (which logs in again a player who chose it), and raises
/// onInitializationComplete once every component has started.
/// </summary>
public class RRApplication : MonoBehaviour {
    public static RRApplication Instance { get; private set; }

    public event Action onInitializationComplete;

    public Configuration Configuration { get; private set; }

    public ApplicationResources Resources { get; private set; }

    public RubberBanding RubberBanding {
        get { return Configuration.RubberBanding; }
    }

    private void Awake() {
        Instance = this;
        Configuration = JsonMapper.ToObject<Configuration>(UnityEngine.Resources.Load<TextAsset>("Configuration").text);
        Resources = JsonMapper.ToObject<ApplicationResources>(UnityEngine.Resources.Load<TextAsset>("BaseData").text);
        UserProfilePersistence.Load();
    }

    private void Start() {
        PlayerItemValidator.Validate();
        FacebookManager.Instance.Init();
        StartCoroutine(CompleteInitialization());
    }

    private IEnumerator CompleteInitialization() {
        // One frame on, every component's Start has run and subscribed.
        yield return null;
        Debug.Log("[RRApplication] Initialization complete.");
        onInitializationComplete.SafeCall();
    }
}

/// <summary>
/// The game's settings, read from Resources/Configuration.
/// </summary>
public class Configuration {
    public float SpeedMaskingFactor;
    public float RainAdditionalCurveFactor;
    public float InputFilterRainAdditionalDuration;
    public float SnowAdditionalCurveFactor;
    public float InputFilterSnowAdditionalDuration;
    public RubberBanding RubberBanding;
}

/// <summary>
/// The cars' shared base data, read from Resources/BaseData.
/// </summary>
public class ApplicationResources {
    public NitroEngineData BaseNitroData;
    public SlopeEngineData BaseSlopeEngineData;
    public DriftFrictionData DriftFrictionData;
}

/// <summary>
/// Gives an enemy car that falls behind the player a speed bonus (m/s) so it can catch up.
/// </summary>
public class RubberBanding {
    public float SpeedBonusPerMeterBehind;
    public float MaxSpeedBonus;

    public float GetRubberBandBonus(EnemyCar p_car) {
        return Mathf.Clamp(p_car.DistanceBehindPlayer * SpeedBonusPerMeterBehind, 0f, MaxSpeedBonus);
    }
}
