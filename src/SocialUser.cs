/// <summary>
/// Plain data holders for a social-network user and for the signed-in player's own profile, with no
/// behaviour of their own.
/// </summary>
public class SocialUser {

    public string Name{ get; set; }
    public string Id{ get; set; }
    public string ImgUrl { get; set; }
}

public class SocialMe
{
    public string Id { get; set; }
    public string Name { get; set; }
    public string Email { get; set; }
    public string Gender { get; set; }
    public string Locale { get; set; }
    public string HeadUrl { get; set; }

}
