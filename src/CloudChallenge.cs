/// <summary>
/// One row of the daily challenge ranking: who (user id, name, head) and how far (the level reached
/// and the score, packed as level * 10,000,000 + score).
/// </summary>
public class CloudChallenge
{
	public string UserId { get; set; }
	public string ChallengeName { get; set; }
	public string HeadUrl { get; set; }
	public int ChallengeLevel { get; set; }
	public int ChallengeScore { get; set; }
}
