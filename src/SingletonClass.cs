/// <summary>
/// Singleton and Instance share one static field. The first read of either creates T, and every
/// later read returns that same object.
/// </summary>
public class SingletonClass<T> where T : class, new()
{
	protected SingletonClass()
	{
	}

    private static T _Singleton;

    public static T Singleton
    {
        get
        {
            if (_Singleton == null)
            {
                _Singleton = new T();
            }
            return _Singleton;
        }
    }

    public static T Instance
    {
        get
        {
            if (_Singleton == null)
            {
                _Singleton = new T();
            }
            return _Singleton;
        }
    }
}
