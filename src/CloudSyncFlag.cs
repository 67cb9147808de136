using System;
using System.Reflection;

/// <summary>
/// Marks a LocalUser field that is kept on the cloud user under CloudKey. UploadMode says how the local
/// value is merged into the server's on upload, DownloadMode how the server's value is merged into the
/// local one on download; both default to UseBetter (the higher value wins).
/// </summary>
[AttributeUsage(AttributeTargets.Field, AllowMultiple = false)]
public class CloudSyncFlag : Attribute
{
	public string CloudKey { get; set; }
	public CloudSyncMode UploadMode { get; set; }
	public CloudSyncMode DownloadMode { get; set; }

	/// <summary>
	/// The field the flag stands on; filled in by CloudSyncManager when it scans LocalUser.
	/// </summary>
	public FieldInfo Property { get; set; }
}
