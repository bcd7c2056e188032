/*
 * Computes a car's driving values by adding per-upgrade bonuses to a cloned CarData and to nitro,
 * slope and drift data, which fall back to shared defaults from RRApplication resources when
 * unset. Bonuses live in a float list indexed by UpgradeType, zero-filled on first read unless
 * SetUpgradeValues supplied one. Setting NitroData fixes RemainingNitroUses from the bonuses
 * present at that moment, and OverrideCarModelValues writes into the clone, so BaseCarData must be
 * set before either. EnemyCarPropertyManager layers a driver multiplier and a smoothed rubber-band
 * bonus over the speed readings.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using com.branevia.retroracers.model.item.game.car;

public class BaseCarPropertyManager : ICarPropertyManager {
	
	#region Private Fields

	/// <summary>
	/// Clone made by the BaseCarData setter; the override methods edit this clone.
	/// </summary>
	private CarData m_baseCarData;

	private NitroEngineData m_nitroData;

	private SlopeEngineData m_slopeData;

	private DriftFrictionData m_driftFrictionData;

	/// <summary>
	/// One bonus per UpgradeType, indexed by the enum's integer value; null until Startup or
	/// SetUpgradeValues fills it.
	/// </summary>
	private List<float> m_currentBonuses;

    private CarModel m_carModel;

	#endregion

	#region Constructors

	public BaseCarPropertyManager() {
	}

	public BaseCarPropertyManager(CarData p_baseCarData, NitroEngineData p_nitrodata) {
		BaseCarData = p_baseCarData;
		NitroData = p_nitrodata;
	}

	#endregion

	#region Properties

	public CarData BaseCarData {
		get {
			return m_baseCarData;
		}
		set {
			// Instantiate makes a new object, so OverrideCarModelValues changes only this
			// manager's copy and not the CarData passed in.
			m_baseCarData = (CarData)UnityEngine.Object.Instantiate(value);
		}
	}

	public NitroEngineData NitroData {
		get {
			// When unset or set to null, this falls back to the shared base data and caches it in
			// the field, so later reads return that same object.
			return m_nitroData ?? (m_nitroData = RRApplication.Instance.Resources.BaseNitroData);
		}
		set {
			m_nitroData = value;
			// The uses count is taken now from the current bonuses, so upgrades set later do not
			// change it until NitroData is assigned again.
			RemainingNitroUses = GetNitroUses();
		}
	}

	public int RemainingNitroUses {
		get;
		set;
	}

	public SlopeEngineData SlopeData {
		get {
			return m_slopeData ?? (m_slopeData = RRApplication.Instance.Resources.BaseSlopeEngineData);
		}
		set {
			m_slopeData = value;
		}
	}

	public DriftFrictionData DriftFrictionData {
		get {
			return m_driftFrictionData ?? (m_driftFrictionData = RRApplication.Instance.Resources.DriftFrictionData);
		}
		set {
			m_driftFrictionData = value;
		}
	}

	private List<float> CurrentBonuses {
		get {
			if (m_currentBonuses == null)
				Startup();
			return m_currentBonuses;
		}
		set {
			m_currentBonuses = value;
		}
	}

    public CarModel CarModel
    {
        get
        {
            return m_carModel;
        }

        set
        {
            m_carModel = value;
        }
    }

    #endregion

    public void SetCarModel(CarModel p_carModel)
    {
        m_carModel = p_carModel;
        OverrideCarModelValues(p_carModel);
    }
    public void OverrideCarModelValues(CarModel p_model)
    {
        // Writes through the field, so BaseCarData must already be set; upgrade bonuses are still
        // added on top by the getters below.
        m_baseCarData.MaxSpeedInKPH = p_model.MaxSpeedInKPH;
        m_baseCarData.ZeroToMaxSpeedInSeconds = p_model.ZeroToMaxSpeedInSeconds;
        m_baseCarData.TurningStrength = p_model.TurningStrength;
        m_baseCarData.MaxFuel = p_model.TankCapacity;
    }

    private void Startup() {
		// Capacity is the number of UpgradeType values, and the loop adds exactly that many zeros,
		// giving one slot per enum value.
		m_currentBonuses = new List<float>(Enum.GetValues(typeof(UpgradeType)).Length);

		for (int i = 0; i < m_currentBonuses.Capacity; i++) {
			m_currentBonuses.Add(0);
		}
	}

	public void SetUpgradeValues(List<float> p_values) {
		// The reference is stored as given; it must hold an entry at every index GetUpgradeValue
		// is asked for, or the list indexer throws.
		m_currentBonuses = p_values;
	}

	public float GetUpgradeValue(UpgradeType p_type) {
		return CurrentBonuses[(int)p_type];
	}

	#region Methods to Get Car Values

	#region Car 
	/// <returns>The current speed in Km/H multiplied by the Speed Masking Factor.</returns>
	public virtual float GetCurrentSpeedKPHMasked(CarEngine p_engine) {
		return p_engine.CurrentSpeedKPH * RRApplication.Instance.Configuration.SpeedMaskingFactor;
	}

	public virtual float GetNormalizedSpeed(CarEngine p_engine) {
		// A zero max speed yields Infinity or NaN rather than an exception.
		return p_engine.CurrentSpeedKPH / p_engine.MaxSpeedInKPH;
	}

	/// <summary>
	/// Gets the current speed in Meters/Second.
	/// </summary>
	/// <returns>The current speed in Meters/Second.</returns>
	public virtual float GetCurrentSpeed(CarEngine p_engine) {
		return p_engine.CurrentSpeed;
	}

	/// <returns>The current speed in Km/H.</returns>
	public virtual float GetCurrentSpeedKPH(CarEngine p_engine) {
		return p_engine.CurrentSpeedKPH;
	}

	public float GetMaxSpeedWithNitroKPH() {
		return NitroData.MaxSpeedWhileUsingBoost + GetUpgradeValue(UpgradeType.MaxSpeedWithNitro);
	}

	public float GetMaxTurningStrength() {
		return BaseCarData.TurningStrength + GetUpgradeValue(UpgradeType.Steering);
	}

	public float GetTurningStrength(CarEngine p_engine) {
		if (BaseCarData == null)
			return 0;

		// Fraction of the threshold, clamped to 1 above it. Example: threshold 40 and 20 km/h give
		// 0.5, so the steering sum is scaled by TurningCurve at 0.5; 60 km/h evaluates the curve
		// at 1.
		float l_speedPercent = (p_engine.CurrentSpeedKPH > BaseCarData.SpeedThreshold) ? 1 : (p_engine.CurrentSpeedKPH / BaseCarData.SpeedThreshold);
		return (BaseCarData.TurningStrength + GetUpgradeValue(UpgradeType.Steering)) *
			BaseCarData.TurningCurve.Evaluate(l_speedPercent);
	}

	public float GetCarZeroToMax() {
		return BaseCarData.ZeroToMaxSpeedInSeconds + GetUpgradeValue(UpgradeType.CarAcceleration);
	}

	public float GetSteeringAccelFactor() {
		return BaseCarData.SteeringAccelFactor;		
	}

	public float GetDriftingAccelFactor() {
		return BaseCarData.DriftingAccelFactor;
	}

	public float GetCarMaxSpeed() {
		// 0.2777778 is 1/3.6, the km/h to m/s factor; 100 km/h gives about 27.8 m/s.
		return GetCarMaxSpeedKPH() * 0.2777778f;
	}

	public float GetCarMaxSpeedKPH() {
		return BaseCarData.MaxSpeedInKPH + GetUpgradeValue(UpgradeType.MaxSpeed);
	}

	public float GetMaxFuel()
	{
		return m_baseCarData.MaxFuel + GetUpgradeValue(UpgradeType.MaxFuel);
	}
		
	public AnimationCurve GetGearCurve() {
		return BaseCarData.GearCurve;
	}

	public float GetBrakingSpeedThreshold() {
		return BaseCarData.BrakingSpeedThreshold;
	}

	public float GetBrakingForce() {
		return BaseCarData.BrakingForce;
	}

	public float GetLesserBrakingForce() {
		return BaseCarData.LesserBrakingForce;
	}

	public AnimationCurve GetTurningCurve() {
		return BaseCarData.TurningCurve;
	}

	public float GetSpeedThreshold() {
		return BaseCarData.SpeedThreshold;
	}

	public float GetRelativeCurveForce() {
		return BaseCarData.RelativeCurveForce;
	}

	public float GetMultiplierOnCollisionFromTheBack() {
		return BaseCarData.BoostMultiplierOnCollisionFromTheBack;
	}
	#endregion

	#region Boost
	public float GetNitroMaxSpeedKPH() {
		return NitroData.MaxSpeedBuffInKPH + GetUpgradeValue(UpgradeType.NitroMaxSpeed);
	}

	public float GetNitroDuration() {
		return NitroData.NitroDuration + GetUpgradeValue(UpgradeType.NitroDuration);
	}

	public int GetNitroUses() {
		// The bonus may be fractional, and flooring the sum means 2 + 1.5 gives 3 uses.
		return Mathf.FloorToInt(NitroData.NumberOfUses + GetUpgradeValue(UpgradeType.NitroUses));
	}

	public AnimationCurve GetNitroAccelerationCurve() {
		return NitroData.AccelerationCurve;
	}

	public float GetNitroZeroToMax() {
		return NitroData.ZeroToMaxBuffInSeconds;
	}

	public float GetNitroStabilizationSpeed() {
		return NitroData.StabilizationSpeed;
	}
	#endregion
	
	#endregion
}

/// <summary>
/// Without a Driver it behaves as the base class; with one, speeds are scaled by the driver's
/// multiplier and raised by a rubber-band bonus in m/s that eases toward its target.
/// </summary>
public class EnemyCarPropertyManager : BaseCarPropertyManager {
	
	private float m_currentRubberBandBonus;

	#region Constructors

	public EnemyCarPropertyManager(){}
	
	#endregion
	
	#region Properties

	public EnemyDriver Driver { get; set; }

	public float CurrentRubberBandBonus {
		get {
			return m_currentRubberBandBonus;
		}
	}
	
	#endregion

	public override float GetCurrentSpeed(CarEngine p_engine) {
		if (Driver == null)
			return base.GetCurrentSpeed(p_engine);
		
		float l_rubberbandBonus = RRApplication.Instance.RubberBanding.GetRubberBandBonus(p_engine.Controller as EnemyCar);
		// Each call moves the stored bonus a fraction deltaTime*0.5 toward the target, so the
		// easing rate depends on how often this is called. Example: stored 0, target 4, deltaTime
		// 0.02 give t 0.01 and a new value of 0.04.
		m_currentRubberBandBonus = Mathf.Lerp(m_currentRubberBandBonus, l_rubberbandBonus, TimeManager.deltaTime * 0.5f);
		return base.GetCurrentSpeed(p_engine) * Driver.GetSpeedMultiplier() + m_currentRubberBandBonus;
	}

	public override float GetCurrentSpeedKPH(CarEngine p_engine) {
		// Converts the m/s bonus back to km/h and applies the driver's multiplier so both speed
		// readings agree; it uses the value last stored by GetCurrentSpeed.
		float l_speedMultiplier = Driver == null ? 1f : Driver.GetSpeedMultiplier();
		return base.GetCurrentSpeedKPH(p_engine) * l_speedMultiplier + m_currentRubberBandBonus / 0.2777778f;
	}
}
