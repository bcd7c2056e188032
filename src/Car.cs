/*
 * Holds the car-side types the game reads: ScriptableObject assets of tuning numbers and curves
 * for a car and its nitro, the running engine's speed and controller, an enemy car's distance to
 * the player and an enemy driver's speed multiplier. An interface takes rain and snow transitions,
 * each given a duration. TimeManager passes the engine's frame time through, so game code reads it
 * from one place.
 */
using UnityEngine;

public interface ICarPropertyManager {
}

public interface IWeatherEventHandler {
    void StartRain(float p_transitionDuration);
    void StopRain(float p_transitionDuration);
    void StartSnow(float p_transitionDuration);
    void StopSnow(float p_transitionDuration);
}

public class CarData : ScriptableObject {
    public float MaxSpeedInKPH;
    public float ZeroToMaxSpeedInSeconds;
    public float TurningStrength;
    public float MaxFuel;
    public float SpeedThreshold;
    public AnimationCurve TurningCurve;
    public AnimationCurve GearCurve;
    public float SteeringAccelFactor;
    public float DriftingAccelFactor;
    public float BrakingSpeedThreshold;
    public float BrakingForce;
    public float LesserBrakingForce;
    public float RelativeCurveForce;
    public float BoostMultiplierOnCollisionFromTheBack;
}

public class NitroEngineData : ScriptableObject {
    public float MaxSpeedWhileUsingBoost;
    public float MaxSpeedBuffInKPH;
    public float NitroDuration;
    public int NumberOfUses;
    public AnimationCurve AccelerationCurve;
    public float ZeroToMaxBuffInSeconds;
    public float StabilizationSpeed;
}

public class SlopeEngineData : ScriptableObject {
}

public class DriftFrictionData : ScriptableObject {
}

/// <summary>
/// A car's engine as it runs: its speed in m/s and what drives it.
/// </summary>
public class CarEngine : MonoBehaviour {
    public float CurrentSpeed { get; set; }

    public float CurrentSpeedKPH {
        // CurrentSpeed is in meters per second; multiplying by 3.6 gives km/h, so 10 m/s reads as
        // 36.
        get { return CurrentSpeed * 3.6f; }
    }

    /// <summary>
    /// Kept in km/h, so compare it with CurrentSpeedKPH, not with CurrentSpeed.
    /// </summary>
    public float MaxSpeedInKPH { get; set; }

    public MonoBehaviour Controller { get; set; }
}

public class EnemyCar : MonoBehaviour {
    /// <summary>
    /// Meters the car is behind the player; negative when ahead.
    /// </summary>
    public float DistanceBehindPlayer { get; set; }
}

public class EnemyDriver : ScriptableObject {
    [SerializeField]
    private float m_speedMultiplier = 1f;

    public float GetSpeedMultiplier() {
        return m_speedMultiplier;
    }
}

/// <summary>
/// The game's clock.
/// </summary>
public static class TimeManager {
    public static float deltaTime {
        get { return Time.deltaTime; }
    }
}
