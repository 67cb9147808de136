using System.Collections.Generic;

/// <summary>
/// The config files downloaded from the server, by file name (loaded from DB at start).
/// </summary>
public class CloudConfig
{
	public Dictionary<string, string> LocalMap = new Dictionary<string, string>();
}
