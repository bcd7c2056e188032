/*
 * Serializable save of one player: owned cups, cities, races, upgrades and cars, congratulation
 * lists, token and race counters, settings and unlock flags. Profiles are turned to and from bytes
 * with BinaryFormatter, and reading goes through a binder that accepts only the profile's own
 * types. Merge combines two profiles: it keeps the larger counter, the union of item lists, any
 * flag set on either side, and this device's settings. The copy constructor and
 * CreateNewAndCopyTelemetryData build new profiles from an existing one.
 */
using UnityEngine;
using System;
using System.IO;
using System.Collections.Generic;

using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;

using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using com.branevia.retroracers.model.item.player.base_item;
using com.branevia.retroracers.model.item.game.base_item;
using com.branevia.retroracers.model.item.game.car;

[Serializable]
public class UserProfile
{
    /// <summary>
    /// This field and the two revision numbers below are all merged by taking the larger value.
    /// </summary>
    public int UserProfileVersion;

    public int RevisionNumber;

    public int LastSyncRevisionNumber;

	public List<PlayerCity> Cities;

    public List<PlayerRace> Races;

    public List<PlayerCup> Cups;

    public List<PlayerUpgrade> Upgrades;

    public List<PlayerCarModel> Cars;

    public int NumberOfTokens;

    public List<string> CongratsFinished;

    public List<string> CongratsGolden = new List<string>();

    public List<string> CongratsCompleted;

    public List<string> CongratsPending;

    public SpeedConverterUtils.SpeedUnity FavoriteSpeedUnity;

    public EInputType InputType;

	public bool SystemLanguageSet;

    /// <summary>
    /// The constructor sets no language, so a new profile starts with "en" from this initializer.
    /// </summary>
    public string SelectedLanguage = "en";

    public string LastChosenCar = string.Empty;

	public string LastUnlockedCup;
    public string LastPlayedCup;

    public bool IsLoggedToFacebook;

    public bool FacebookAutoLogin;

    public bool ShouldDoSocialLogin = true;

    public bool ShownCreditsBeforeGameOver;

    public bool HasSeenUnlockAnimation;

    public bool HasPendingUpgrade;

    public bool HasPlayedTutorial;

    public bool HasFinishedFirstRace;

    public bool MusicOn;

    public bool SFXOn;

    public bool SpeechOn;

    public bool ClassicTuneOn;

    public bool PixelCameraOn;

    /// <summary>
    /// Set by PlayerItemValidator.ValidateUnlocks once its condition is met; Merge keeps each one
    /// set if either profile has it.
    /// </summary>
    public ProfileUnlockable ClassicTuneUnlockable;

    public ProfileUnlockable FinalCarUnlockable;

    public ProfileUnlockable PixelCameraUnlockable;

    public int TotalRaceCount;

    public float TotalRaceTime;

    public ProfileTelemetryData TelemetryData = new ProfileTelemetryData();

    public bool UnlockedFullGame;

    public TutorialSteps Tutorial;

    /// <summary>
    /// Gives a new profile empty item and congratulation lists, new unlockables and telemetry, so
    /// nothing that Merge or the copy constructor reads is null. Both cup fields start on
    /// "01_california".
    /// </summary>
    public UserProfile()
    {
        NumberOfTokens = 0;
        TelemetryData = new ProfileTelemetryData();
        Cups = new List<PlayerCup>();
        Cities = new List<PlayerCity>();
        Races = new List<PlayerRace>();
        Cars = new List<PlayerCarModel>();

		Upgrades = new List<PlayerUpgrade>();
        CongratsFinished = new List<string>();
        CongratsGolden = new List<string>();
        CongratsCompleted = new List<string>();
        CongratsPending = new List<string>();
        LastChosenCar = string.Empty;
		LastUnlockedCup = "01_california";
        LastPlayedCup = "01_california";
        HasSeenUnlockAnimation = false;
        FavoriteSpeedUnity = SpeedConverterUtils.SpeedUnity.MilesPerHour;
        HasPendingUpgrade = false;
        MusicOn = true;
        SFXOn = true;
        SpeechOn = true;
        ClassicTuneOn = false;
        PixelCameraOn = false;
        ClassicTuneUnlockable = new ProfileUnlockable();
        FinalCarUnlockable = new ProfileUnlockable();
        PixelCameraUnlockable = new ProfileUnlockable();
        HasPlayedTutorial = false;
        Tutorial = TutorialSteps.None;
    }

    /// <summary>
    /// Copies every field. The lists are new, so adding to or removing from one profile's list
    /// leaves the other's alone, but their items are not cloned. Telemetry and unlockables get
    /// their own instances; the ProfileUnlockable copy reads its source's fields, so p_other must
    /// have all three unlockables.
    /// </summary>
    public UserProfile(UserProfile p_other)
    {
        UserProfileVersion = p_other.UserProfileVersion;

        RevisionNumber = p_other.RevisionNumber;

        LastSyncRevisionNumber = p_other.LastSyncRevisionNumber;

        TotalRaceCount = p_other.TotalRaceCount;

        TotalRaceTime = p_other.TotalRaceTime;

		NumberOfTokens = p_other.NumberOfTokens;

        TelemetryData = new ProfileTelemetryData(p_other.TelemetryData);

		Cups = new List<PlayerCup>(p_other.Cups);

		Cities = new List<PlayerCity>(p_other.Cities);

        Races = new List<PlayerRace>(p_other.Races);

		Cars = new List<PlayerCarModel>(p_other.Cars);

		Upgrades = new List<PlayerUpgrade>(p_other.Upgrades);

        CongratsFinished = new List<string>(p_other.CongratsFinished);

        CongratsGolden = new List<string>(p_other.CongratsGolden);
 
        CongratsCompleted = new List<string>(p_other.CongratsCompleted);
 
        CongratsPending = new List<string>(p_other.CongratsPending);

        InputType = p_other.InputType;

        SelectedLanguage = p_other.SelectedLanguage;

        SystemLanguageSet = p_other.SystemLanguageSet;

        IsLoggedToFacebook = p_other.IsLoggedToFacebook;

        FacebookAutoLogin = p_other.FacebookAutoLogin;

        ShownCreditsBeforeGameOver = p_other.ShownCreditsBeforeGameOver;

        LastChosenCar = p_other.LastChosenCar;

        LastUnlockedCup = p_other.LastUnlockedCup;

        LastPlayedCup = p_other.LastPlayedCup;

        HasSeenUnlockAnimation = p_other.HasSeenUnlockAnimation;

        FavoriteSpeedUnity = p_other.FavoriteSpeedUnity;

        HasPendingUpgrade = p_other.HasPendingUpgrade;

        MusicOn = p_other.MusicOn;

        SFXOn = p_other.SFXOn;

        SpeechOn = p_other.SpeechOn;

        ClassicTuneOn = p_other.ClassicTuneOn;

        PixelCameraOn = p_other.PixelCameraOn;

        ClassicTuneUnlockable = new ProfileUnlockable(p_other.ClassicTuneUnlockable);

        FinalCarUnlockable = new ProfileUnlockable(p_other.FinalCarUnlockable);

        PixelCameraUnlockable = new ProfileUnlockable(p_other.PixelCameraUnlockable);

        HasFinishedFirstRace = p_other.HasFinishedFirstRace;

        HasPlayedTutorial = p_other.HasPlayedTutorial;

        Tutorial = p_other.Tutorial;

        UnlockedFullGame = p_other.UnlockedFullGame;

        ShouldDoSocialLogin = p_other.ShouldDoSocialLogin;
    }

    /// <summary>
    /// Resets progress while keeping session telemetry. The result has constructor defaults plus a
    /// copy of p_profile's telemetry, or plain defaults when p_profile is null.
    /// </summary>
    public static UserProfile CreateNewAndCopyTelemetryData(UserProfile p_profile)
    {
        UserProfile profile = new UserProfile();

        if(p_profile != null)
        {
            profile.TelemetryData = new ProfileTelemetryData(p_profile.TelemetryData);
        }

        return profile;
    }

    /// <summary>
    /// Writes the profile's whole object graph, nested items and lists included, to one byte array.
    /// </summary>
    public static byte[] Serialize(UserProfile p_profile)
    {
        byte[] data;

        IFormatter formatter = new BinaryFormatter();

        using (MemoryStream stream = new MemoryStream())
        {
            formatter.Serialize(stream, p_profile);
            data = stream.ToArray();
        }

        return data;
    }

    /// <summary>
    /// Reads only through ProfileBinder, so bytes naming any type outside its table end in a
    /// SerializationException instead of a profile.
    /// </summary>
    public static UserProfile Deserialize(byte[] p_data)
    {
        UserProfile profile = null;

        IFormatter formatter = new BinaryFormatter { Binder = new ProfileBinder() };

        using (MemoryStream stream = new MemoryStream(p_data))
        {
            profile = (UserProfile)formatter.Deserialize(stream);
        }

        return profile;
    }

    /// <summary>
    /// Field by field, counters and revisions take the larger value: local 40 tokens and remote 55
    /// give 55. Item and congratulation lists are unioned by MergeLists, progress flags and
    /// unlockables are ORed, and the tutorial step takes the later enum value. Settings, chosen
    /// car, last cups, login state and telemetry come from the local profile. Both profiles, their
    /// lists and their unlockables must be non-null.
    /// </summary>
    public static UserProfile Merge(UserProfile p_localProfile, UserProfile p_remoteProfile)
    {
        // TelemetryData is the local profile's own instance, not a copy, so later changes made
        // through either profile show in both.
        return new UserProfile()
        {
            //Meta
            UserProfileVersion = Mathf.Max(p_localProfile.UserProfileVersion, p_remoteProfile.UserProfileVersion),

            RevisionNumber = Mathf.Max(p_localProfile.RevisionNumber, p_remoteProfile.RevisionNumber),

            LastSyncRevisionNumber = Mathf.Max(p_localProfile.LastSyncRevisionNumber, p_remoteProfile.LastSyncRevisionNumber),

            //Normal Serialized Data
            NumberOfTokens = Mathf.Max(p_localProfile.NumberOfTokens, p_remoteProfile.NumberOfTokens),

            TotalRaceCount = Mathf.Max(p_localProfile.TotalRaceCount, p_remoteProfile.TotalRaceCount),

            TotalRaceTime = Mathf.Max(p_localProfile.TotalRaceTime, p_remoteProfile.TotalRaceTime),

            TelemetryData = p_localProfile.TelemetryData,

            Tutorial = p_localProfile.Tutorial > p_remoteProfile.Tutorial ? p_localProfile.Tutorial : p_remoteProfile.Tutorial,


            Cities = MergeLists(p_localProfile.Cities, p_remoteProfile.Cities),

            Races = MergeLists(p_localProfile.Races, p_remoteProfile.Races),

            Cups = MergeLists(p_localProfile.Cups, p_remoteProfile.Cups),

            Upgrades = MergeLists(p_localProfile.Upgrades, p_remoteProfile.Upgrades),

            Cars = MergeLists(p_localProfile.Cars, p_remoteProfile.Cars),

            CongratsFinished = MergeLists(p_localProfile.CongratsFinished, p_remoteProfile.CongratsFinished),

            CongratsCompleted = MergeLists(p_localProfile.CongratsCompleted, p_remoteProfile.CongratsCompleted),

            CongratsPending = MergeLists(p_localProfile.CongratsPending, p_remoteProfile.CongratsPending),

            CongratsGolden = MergeLists(p_localProfile.CongratsGolden, p_remoteProfile.CongratsGolden),

            //Local Data
            FavoriteSpeedUnity = p_localProfile.FavoriteSpeedUnity,

            InputType = p_localProfile.InputType,

            LastChosenCar = p_localProfile.LastChosenCar,

            SelectedLanguage = p_localProfile.SelectedLanguage,

            LastUnlockedCup = p_localProfile.LastUnlockedCup,

            LastPlayedCup = p_localProfile.LastPlayedCup,

            IsLoggedToFacebook = p_localProfile.IsLoggedToFacebook,

            FacebookAutoLogin = p_localProfile.FacebookAutoLogin,

            ShouldDoSocialLogin = p_localProfile.ShouldDoSocialLogin,

            ShownCreditsBeforeGameOver = p_localProfile.ShownCreditsBeforeGameOver || p_remoteProfile.ShownCreditsBeforeGameOver,

            SystemLanguageSet = p_localProfile.SystemLanguageSet || p_remoteProfile.SystemLanguageSet,

            HasSeenUnlockAnimation = p_localProfile.HasSeenUnlockAnimation || p_remoteProfile.HasSeenUnlockAnimation,

            HasFinishedFirstRace = p_localProfile.HasFinishedFirstRace || p_remoteProfile.HasFinishedFirstRace,

            HasPendingUpgrade = p_localProfile.HasPendingUpgrade || p_remoteProfile.HasPendingUpgrade,

            HasPlayedTutorial = p_localProfile.HasPlayedTutorial || p_remoteProfile.HasPlayedTutorial,

            MusicOn = p_localProfile.MusicOn,

            SFXOn = p_localProfile.SFXOn,

            SpeechOn = p_localProfile.SpeechOn,

            ClassicTuneOn = p_localProfile.ClassicTuneOn,

            PixelCameraOn = p_localProfile.PixelCameraOn,

            UnlockedFullGame = p_localProfile.UnlockedFullGame || p_remoteProfile.UnlockedFullGame,

            ClassicTuneUnlockable = ProfileUnlockable.Merge(p_localProfile.ClassicTuneUnlockable, p_remoteProfile.ClassicTuneUnlockable),

            PixelCameraUnlockable = ProfileUnlockable.Merge(p_localProfile.PixelCameraUnlockable, p_remoteProfile.PixelCameraUnlockable),

            FinalCarUnlockable = ProfileUnlockable.Merge(p_localProfile.FinalCarUnlockable, p_remoteProfile.FinalCarUnlockable)
        };
    }

    /// <summary>
    /// Lets the formatter build only the types that a profile holds, so saved bytes can make no other object.
    /// </summary>
    private sealed class ProfileBinder : SerializationBinder
    {
        /// <summary>
        /// Every type a saved profile's graph may contain: the profile and its nested classes,
        /// their item and string lists, and the enums stored as fields. A new serialized field of
        /// any other type must be added here, or loading fails.
        /// </summary>
        private static readonly Type[] m_profileTypes = {
            typeof(UserProfile), typeof(ProfileTelemetryData), typeof(ProfileUnlockable), typeof(List<string>),
            typeof(PlayerCity), typeof(PlayerRace), typeof(PlayerCup), typeof(PlayerUpgrade), typeof(PlayerCarModel),
            typeof(List<PlayerCity>), typeof(List<PlayerRace>), typeof(List<PlayerCup>), typeof(List<PlayerUpgrade>), typeof(List<PlayerCarModel>),
            typeof(SpeedConverterUtils.SpeedUnity), typeof(EInputType), typeof(TutorialSteps)
        };

        public override Type BindToType(string p_assemblyName, string p_typeName)
        {
            // Names only this game's assembly and mscorlib, under which the formatter writes List, so no other assembly is loaded.
            Type type = Type.GetType(p_typeName + ", " + p_assemblyName, p_name => p_name.Name == "mscorlib" ? typeof(List<>).Assembly
                : p_name.Name == typeof(UserProfile).Assembly.GetName().Name ? typeof(UserProfile).Assembly : null, null);
            // An unrecognised name resolves to null, which IndexOf never finds, so it is rejected
            // the same way as a known type outside the table.
            if (Array.IndexOf(m_profileTypes, type) < 0)
                throw new SerializationException("[UserProfile] A profile holds no " + p_typeName);
            return type;
        }
    }

    /// <summary>
    /// Order-keeping union: the longer list is copied whole, duplicates included, then each item of
    /// the shorter list is appended unless Contains finds one equal by the element type's Equals. A
    /// = [x, y, z] and B = [y, w] give [x, y, z, w]. On equal counts p_listB counts as the longer
    /// list, so from Merge the remote order comes first.
    /// </summary>
    private static List<T> MergeLists<T>(List<T> p_listA, List<T> p_listB)
    {
        List<T> largerList = p_listA.Count > p_listB.Count ? p_listA : p_listB;
        List<T> smallerList = p_listA.Count > p_listB.Count ? p_listB : p_listA;

        List<T> mergedList = new List<T>(largerList);

        for(int i = 0; i < smallerList.Count; i++)
        {
            if (!mergedList.Contains(smallerList[i]))
            {
                mergedList.Add(smallerList[i]);
            }
        }

        return mergedList;
    }
}
