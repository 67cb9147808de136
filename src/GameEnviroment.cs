/*
 * Holds per-build settings edited in the Inspector (version numbers, language, analytics and ad
 * switches, store links, channel and pricing) and exposes them through the static Instance. On
 * Android the channel and SDK names are read from the app's manifest meta-data through JNI calls
 * into the current activity's PackageManager; elsewhere, or when the meta-data value is empty, the
 * ChannelName field is used. OnValidate recomputes the project and library paths whenever the
 * component changes in the editor.
 */
using UnityEngine;

[ExecuteInEditMode]
public class GameEnviroment : MonoBehaviour {
    public static GameEnviroment Instance;

    /// <summary>
    /// used for game auto update, like cloud login, upload data to server......
    /// need increase it when deliver install update patch
    /// </summary>
    public int clientVersionNumber;

    /// <summary>
    /// when clientVerisonNumber changed, usually set it to 0, use new number when need update patch
    /// </summary>
    public string VersionString ="0";

    /// <summary>
    /// use for log out
    /// </summary>
    public string GAVersion="0.0.0";

    public Language CurLanguage;

    public string TA_AppId;
    public string AppUrl;
    public string FbUrl;
    public string FbAppLink;
    public string RateUrl;

	public bool UseShaderEffects;
	public bool OpenDevModeOnMobile;
	/// <summary>
	/// Not serialized, so the cached language string is rebuilt from CurLanguage after each load.
	/// </summary>
	[System.NonSerialized]
	private string m_languageStr;

	public string GA_GameKey;
	public string GA_SecretKey;
	public bool EnableGA;
    public bool EnableTD;
    public bool TestAD;

    public bool UseChallenge = true;

    public string LibPath = string.Empty;
    public string ProjectPath = string.Empty;

    public string ChannelName;
    public int HideStore;

	public bool OffLineMode;
    public Channel EditorChannel;
    public string AdjustId;

    public bool EnableAsyncOperation = true;
    public string Currency = "CNY";
    public float PurchaseRemoveAds = 4.99f;
    public bool PurchaseExtraHeart = true;

    public bool EnableMoveWhenDroping = true;

    public void OnValidate()
    {
        // Example: dataPath "/work/Game/ClientProject/Assets" leaves "/work/Game/", giving LibPath
        // "/work/Game/Libs\".
        string myProjectPath = Application.dataPath;
        myProjectPath = myProjectPath.Replace("ClientProject/Assets", string.Empty);
        LibPath = myProjectPath + @"Libs\";
        ProjectPath = myProjectPath;
    }

	public string GetChannelName()
	{
		// Unlike GetSDKName, the whole JNI chain sits in a try block: any exception falls to the
		// catch, which returns ChannelName, or "error channel" when that field is empty. Fallbacks
		// read Instance, not this component.
		try {
			if (Application.platform == RuntimePlatform.Android)
			{
				AndroidJavaClass up = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
				if (up == null) {
					return string.Empty;
				}

				//获取当前activity
				AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject>("currentActivity");
				AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject>("getPackageName");
				AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject>("getPackageManager");
                                
				//完成name值转换string
				string thePackageName = packageName.Call<string>("toString");
				// Passed to getApplicationInfo so the returned info carries the manifest meta-data
				// bundle.
				int FLAG_GET_META_DATA = 128;
				AndroidJavaObject applicationInfo = packageManager.Call<AndroidJavaObject>("getApplicationInfo", new object[] { thePackageName, FLAG_GET_META_DATA });
				AndroidJavaObject metaData = applicationInfo.Get<AndroidJavaObject>("metaData");
				
				string channel = metaData.Call<string>("getString",new object[] { "LandeTro_Channel"});
				if (string.IsNullOrEmpty (channel)) {
                    return Instance.ChannelName;
				} else {
					return channel;
				}
			}
			else {
                return Instance.ChannelName;
			}
		} catch {
            if (string.IsNullOrEmpty(Instance.ChannelName))
            {
                return "error channel";
            }
            else
            {
                return Instance.ChannelName;
            }
		}
	} 

	public bool CheckIsSDK(string sdk) {
		// On platforms other than Android and iOS GetSDKName returns an empty string, so this is
		// true there only for an empty sdk.
		return GetSDKName ().Equals(sdk);		
	}
	
	public string GetSDKName()
	{
		if (Application.platform == RuntimePlatform.Android) {
			// No try/catch here, so a JNI failure inside GetMetaStringAndroid propagates to the
			// caller.
			string sdkName = GetMetaStringAndroid("sdkName");

			if (string.IsNullOrEmpty (sdkName)) {
                return Instance.ChannelName;
			} else {
				
				return sdkName;
			}
			
		} else if (Application.platform == RuntimePlatform.IPhonePlayer) {
            return Instance.ChannelName;
		}

		return string.Empty;
	}

	public string GetMetaStringAndroid(string key)
	{
		// Uses Android-only classes; GetSDKName calls it only when the platform is Android.
		AndroidJavaClass up = new AndroidJavaClass ("com.unity3d.player.UnityPlayer");
		AndroidJavaObject currentActivity = up.GetStatic<AndroidJavaObject> ("currentActivity");
		AndroidJavaObject packageName = currentActivity.Call<AndroidJavaObject> ("getPackageName");
		AndroidJavaObject packageManager = currentActivity.Call<AndroidJavaObject> ("getPackageManager");
		string thePackageName = packageName.Call<string> ("toString");
		int FLAG_GET_META_DATA = 128;
		AndroidJavaObject applicationInfo = packageManager.Call<AndroidJavaObject>("getApplicationInfo", new object[]{thePackageName, FLAG_GET_META_DATA});
		AndroidJavaObject metaData = applicationInfo.Get<AndroidJavaObject>("metaData");
		string sdkName = metaData.Call<string>("getString", new object[]{key});

		return sdkName;
	}

	[HideInInspector]
	public string LanguageStr
	{
		get 
		{ 
			// Caches on first read: with CurLanguage English the first read stores "English", and
			// later CurLanguage changes are not seen until the setter stores null or empty.
			if (string.IsNullOrEmpty(m_languageStr))
			{
				m_languageStr = CurLanguage.ToString();
			}
			return m_languageStr; 
		}
		set { m_languageStr = value; }
	}

    void Awake()
    {
        Instance = this;
    }

    void Update()
	{
        // ExecuteInEditMode makes Update run in the editor too, where this sets Instance if it is
        // still null.
        if (Instance == null)
        {
            Instance = this;
        }
	}
}
