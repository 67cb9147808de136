/// <summary>
/// One friend of the cloud user as kept in the user's "Friends" list: the friend's user id, the id on
/// the social platform (empty for a friend made in the game), and the public data last read.
/// </summary>
public class CloudFriendData
{
	public string UserId { get; set; }
	public string SocialPlateformId { get; set; }
	public string DisplayName { get; set; }
	public string HeadUrl { get; set; }
	public int AvailabeStage { get; set; }
}
