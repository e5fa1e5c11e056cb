/// <summary>
/// A friend's best distance in one tier; created marks that its race marker has been placed.
/// </summary>
public class FriendRecord
{
    public Friend friend;
    public float value;
    public bool created;

    public FriendRecord(Friend friend, float value)
    {
        this.friend = friend;
        this.value = value;
    }
}
