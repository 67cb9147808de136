/*
 * Hosts an application object built by a subclass: Awake creates it, hands it this component for
 * coroutines, creates the ResourceManager and calls Init, then the frame, GUI, quit and pause
 * callbacks are forwarded to it.
 */
using UnityEngine;

public abstract class BaseAppLauncher : MonoBehaviour {

	BaseApplication mApp;
	protected abstract BaseApplication CreateApp();

	// Use this for initialization
	void Awake () {

        //不显示GUI
        useGUILayout = false;
        mApp = CreateApp();
		mApp.mCoroutineStarter = this;
		GlobalVars.InitFinished = false;
		
		// Keeps GlobalObject alive across scene loads.
		DontDestroyOnLoad(GameObject.Find("GlobalObject"));	
		new ResourceManager();
		mApp.Init();

	}

	void Start()
	{
	}
	
	// Update is called once per frame
	void Update () {
		mApp.Update();
	}

	void OnGUI()
	{
		mApp.OnGUI();
	}

	void FixedUpdate()
	{
		mApp.FixedUpdate();
	}

	void OnApplicationQuit()
    {
        if (mApp != null)
        {
            mApp.OnApplicationQuit();
        }
	}

    public void OnApplicationPause(bool pause)
    {
        if (mApp != null)
        {
            mApp.OnApplicationPause(pause);
        }
    }
}
