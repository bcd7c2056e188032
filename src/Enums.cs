public static class SpeedConverterUtils {
    public enum SpeedUnity {
        KilometersPerHour,
        MilesPerHour
    }
}

public enum EInputType {
    Default
}

public enum TutorialSteps {
    None
}

/// <summary>
/// The car values an upgrade can raise; each indexes its bonus in the upgrade value lists.
/// </summary>
public enum UpgradeType {
    MaxSpeed,
    CarAcceleration,
    Steering,
    MaxFuel,
    MaxSpeedWithNitro,
    NitroMaxSpeed,
    NitroDuration,
    NitroUses
}
