/// <summary>
/// userName and userID are set only when result is true; error is the sign-in error text.
/// </summary>
public class SocialLoginResult
{
    public bool result;
    public string error;
    public string userName;
    public string userID;
}
