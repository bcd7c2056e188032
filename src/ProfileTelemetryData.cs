/*
 * Serializable session counters kept inside UserProfile: the start and stop times as tick counts,
 * whether a session is running, and how many races it has held.
 */
using System;

using UnityEngine;

using com.branevia.retroracers.model.item.game.cup;
using com.branevia.retroracers.model.item.player.cup;
using com.branevia.retroracers.model.item.player.city;
using com.branevia.retroracers.model.item.game.race;
using com.branevia.retroracers.model.item.player.race;
using com.branevia.retroracers.model.item.player.upgrade;

using System.Runtime.Serialization.Formatters.Binary;
using com.branevia.retroracers.model.item.player.base_item;
using com.branevia.retroracers.model.item.game.base_item;
using com.branevia.retroracers.model.item.game.car;

[Serializable]
public class ProfileTelemetryData
{
    public long SessionStartedTicks;
    public long SessionStoppedTicks;
    public bool SessionRunning;
    public int SessionRaceCount;

    public ProfileTelemetryData()
    {

    }

    /// <summary>
    /// A null source leaves every field at its default, which lets UserProfile copy a profile that
    /// has no telemetry.
    /// </summary>
    public ProfileTelemetryData(ProfileTelemetryData p_other)
    {
        if(p_other != null)
        {
            SessionStartedTicks = p_other.SessionStartedTicks;
            SessionStoppedTicks = p_other.SessionStoppedTicks;
            SessionRunning = p_other.SessionRunning;
            SessionRaceCount = p_other.SessionRaceCount;
        }
    }
}
