/*
 * Keeps the friend list and one record list per tier, and hands out the records of a tier whose
 * distance falls in a window. Add registers friends, AddRecordForTierByPlayerID attaches a record
 * to a known friend, and InitTier must run before GetRecords for a tier, since it sorts that tier,
 * clears the created flags and resets the scan start. GetRecords then marks every record it
 * returns as created, so each record is handed out at most once until InitTier runs again.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class FriendRecordsContainer {


    /// <summary>
    /// Scan start for GetRecords; one value shared by all tiers, reset only by InitTier.
    /// </summary>
    private int index = 0;
    public List<Friend> friends = new List<Friend>();
    public static int TIER_COUNT = 5;
    /// <summary>
    /// One list per tier, indexed 0 to TIER_COUNT - 1; the constructor fills every slot with an
    /// empty list.
    /// </summary>
    private List<FriendRecord>[] sortedTierRecords = new List<FriendRecord>[TIER_COUNT];

    public FriendRecordsContainer() {
        for(int i = 0; i<TIER_COUNT; i++){
            sortedTierRecords[i] = new List<FriendRecord>();
        }
    }

    /// <summary>
    /// Fallback photo, loaded from Resources on first need and then reused for every friend added
    /// without a photo.
    /// </summary>
    private Texture2D def_image;


    /// <summary>
    /// A repeated ID is ignored, so the first name and photo given for an ID stay.
    /// </summary>
    public void Add(string ID, string name, string photoPath, Texture2D photoData) {
        for(int i=0; i<friends.Count; i++) {
            if (friends[i].ID == ID) {
                return;
            }
        }
        if (photoData != null) {
            friends.Add(new Friend(ID, name, photoPath, photoData));
        } else {
            if(def_image == null){
                def_image = Resources.Load("user_default") as Texture2D;
                Logger.Log("user_default image is loaded " + def_image);
            }
            Logger.Log("user_default image is set " + def_image);
            friends.Add(new Friend(ID, name, photoPath, def_image));
        }
    }

    /// <summary>
    /// Fills _out with in-range records of the tier not yet handed out. Distance is the stored
    /// value divided by GameMode.YARD, so a value of 3 * YARD reads as 3. The scan begins at index
    /// and stops at the first record past to, so later records are not checked in that call. index
    /// moves to the first record returned, letting the next call skip what came before it.
    /// </summary>
    public void GetRecords(float from, float to, ref List<FriendRecord> _out, int tier)
    {
        _out.Clear();
        bool set = false;
        for (int i = index; i < sortedTierRecords[tier].Count; ++i)
        {
            var distance = sortedTierRecords[tier][i].value / GameMode.YARD;
            if (distance > to)
            {
                break;
            }
            if (sortedTierRecords[tier][i].created==false && distance >= from && distance <= to)
            {
                _out.Add(sortedTierRecords[tier][i]);
                if (!set)
                {
                    index = i;
                }
                set = true;
                sortedTierRecords[tier][i].created = true;
            }
        }
    }

    /// <summary>
    /// Keeps one record per friend per tier. An ID not in friends is dropped. Records are not
    /// sorted here.
    /// </summary>
    public void AddRecordForTierByPlayerID(string playerID, int tier, float distance)
    {
        for(var i = 0; i < sortedTierRecords[tier].Count; ++i)
        {
            if (sortedTierRecords[tier][i].friend.ID == playerID)
            {
                return;
            }
        }
        for (int i = 0; i < friends.Count; i++)
        {
            if (friends[i].ID == playerID)
            {
                sortedTierRecords[tier].Add(new FriendRecord(friends[i], distance));
                break;
            }
        }
    }

    /// <summary>
    /// Returns the last record in list order, which after InitTier is the last in
    /// FriendRecordComparer order; null when the tier has no records.
    /// </summary>
    public FriendRecord GetBestByTier(int tier) {
        if (sortedTierRecords[tier] == null || sortedTierRecords[tier].Count == 0) {
            return null;
        }

        return sortedTierRecords[tier][sortedTierRecords[tier].Count - 1];
    }

    /// <summary>
    /// Drops friends and all tier records; ClearScores keeps the friends.
    /// </summary>
    public void Clear() {
        friends.Clear();
        for (int i=0; i<TIER_COUNT; i++)
        {
            sortedTierRecords[i].Clear();
        }
    }

    public void ClearScores() {
        for (int i = 0; i < TIER_COUNT; i++){
            sortedTierRecords[i].Clear();
        }
    }

    public void DebugLog(int tier)
    {
        for(var i = 0; i < sortedTierRecords[tier].Count; ++i)
        {
            Logger.Log(sortedTierRecords[tier][i].friend.name + " tier " + tier + " distance: " + sortedTierRecords[tier][i].value);
        }
    }
    

    /// <summary>
    /// Must run before GetRecords on this tier: it clears created flags so records can be handed
    /// out again, and sorts them.
    /// </summary>
    public void InitTier(int tier)
    {
        for(var i = 0; i < sortedTierRecords[tier].Count; ++i)
        {
            sortedTierRecords[tier][i].created = false;
        }
        sortedTierRecords[tier].Sort(new FriendRecordComparer());
        index = 0;
    }
    
}
