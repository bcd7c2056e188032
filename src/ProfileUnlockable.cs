/*
 * Serializable pair of flags for one unlockable feature: whether it is unlocked and whether its
 * unlock has been seen. Merge keeps a flag set if either profile set it.
 */
using UnityEngine;
using System.Runtime.Serialization.Formatters.Binary;
using System;

[Serializable]
public class ProfileUnlockable
{
    public bool Unlocked;
    public bool SeenUnlock;

    public ProfileUnlockable()
	{
		
	}

	public ProfileUnlockable(ProfileUnlockable p_other)
	{
		Unlocked = p_other.Unlocked;
		SeenUnlock = p_other.SeenUnlock;
	}

	public static ProfileUnlockable Merge(ProfileUnlockable p_unlockableA, ProfileUnlockable p_unlockableB)
	{
		return new ProfileUnlockable()
		{
			Unlocked = p_unlockableA.Unlocked || p_unlockableB.Unlocked,
		    SeenUnlock = p_unlockableA.SeenUnlock || p_unlockableB.SeenUnlock
		};
	}
}
