using System.Collections.Generic;

/// <summary>
/// Orders records by distance, shortest first, so a tier's best record is its last.
/// </summary>
public class FriendRecordComparer : IComparer<FriendRecord>
{
    public int Compare(FriendRecord x, FriendRecord y)
    {
        return x.value.CompareTo(y.value);
    }
}
