/// <summary>
/// A bucket whose objects carry a file body (the uploaded head pictures); its objects are saved like
/// any other, then their Body is uploaded and published.
/// </summary>
public class CloudFileBucket : CloudBucket
{
	public CloudFileBucket(string name, BucketScope scope = BucketScope.Application) : base(name, scope)
	{
	}
}
