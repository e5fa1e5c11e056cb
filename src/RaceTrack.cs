/*
 * Describes a track and ranks it for lists. Active tracks come first, then ones that can be
 * unlocked or that the current sponsored event uses, then other enabled tracks, then disabled
 * ones. Activation is stored by appending the prefab name to one protected preference string,
 * which IsActive searches, and it also reports progress to three achievements.
 */
using UnityEngine;

[System.Serializable]
public class RaceTrack
{
    [Header("Info")]
    public int shortID;
    public bool enabled;
    public string NameID;
    public float Length;
    public int unlockTaskCount;
    public int purchasePriceSC;
    public int purchasePriceHC;

    [Header("Assets")]
    public string PrefabName;
    public Sprite TrackLogoSprite;
    public Sprite TrackShapeSprite;
    public Sprite TrackEndlessSprite;

    /// <summary>
    /// The offsets keep the groups apart while shortID orders tracks within each. For shortID 3 the
    /// result is 3 if active, 103 if unlockable, 1003 if only enabled and 2003 if disabled.
    /// </summary>
    public float sortingID
    {
        get
        {
            if (IsActive)
            {
                return shortID;
            }
            else if (IsUnlockable || (SponsoredEventManager.Instance.CurrentEvent != null && SponsoredEventManager.Instance.CurrentEvent.TrackName == PrefabName))
            {
                return shortID + 100;
            }
            else if (enabled)
            {
                return shortID + 1000;
            }

            return shortID + 2000;
        }
    }

    public bool IsEnabled { get { return enabled; } }
    public bool IsActive
    {
        get
        {
            if (enabled)
            {
                string activeTracks = Protection.ProtectedPlayerPrefs.GetString("ActiveTracks", string.Empty);
                // A track needing zero tasks counts as active without being stored. Otherwise its
                // prefab name must occur in the saved string.
                return activeTracks.Contains(PrefabName) || unlockTaskCount == 0 ? true : false;
            }
            return false;
        }
    }
    public bool IsUnlockable
    {
        get
        {
            if (enabled)
            {
                // Compares against the shared TrackMission.TaskCounter. Tracks needing zero tasks
                // are unlockable too, but sortingID checks IsActive first.
                return TrackMission.TaskCounter >= unlockTaskCount ? true : false;
            }
            return false;
        }
    }

    public void Activate()
    {
        string activeTracks = Protection.ProtectedPlayerPrefs.GetString("ActiveTracks", string.Empty);
        // Names are appended with no separator, and calling again appends the same name again.
        Protection.ProtectedPlayerPrefs.SetString("ActiveTracks", activeTracks + PrefabName);
        SocialManager.Instance.AchievementSetActualStep("On The Right Track", 1);
        SocialManager.Instance.AchievementSetActualStep("Half Way There", 1);
        SocialManager.Instance.AchievementSetActualStep("Is There No More?", 1);
    }
}

public class UpcomingTrack
{
    public string NameID;
}
