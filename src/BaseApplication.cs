using UnityEngine;
using System.Collections;
using System.Threading;
using System;

public abstract class BaseApplication {

	protected float m_startAppTime;
	protected float m_playTime;
	private bool backKeyPress;
	private State mOldGameState;
	public static BaseApplication BaseSingleton
	{
		get;
		private set;
	}

	protected System.Collections.Generic.Dictionary<int, State> m_stageMap = new System.Collections.Generic.Dictionary<int, State>();

	public StateEnum CurStateEnum {
		get;
		set;
	}
	public int Height {
		get;
		set;
	}
	public int HeightWhenWideMode = 960;
	public int Width {
		get;
		set;
	}
	public int WidthWhenNotWideMode = 640;

	public float Factor3D {
		get;
		set;
	}

	public bool IsWideMode {
		get;
		set;
	}
	private int m_changeStateNextFrame = -1;
	public State mCurGameState {
		get;
		private set;
	}

	public MonoBehaviour mCoroutineStarter {
		private get;
		set;
	}

	public BaseApplication() {
		if (BaseSingleton == null) {
			BaseSingleton = this;
		}
		else {
			throw new System.Exception();
		}

		if (Application.platform == RuntimePlatform.WindowsEditor) {
			Application.targetFrameRate = 0;
		} else {
			Application.targetFrameRate = 50;
		}

		Screen.sleepTimeout = SleepTimeout.NeverSleep;
	}

	public abstract void CalcWH ();

	public abstract void Init ();

	public virtual void OnApplicationQuit() 
	{
		DB.SetFloat("PlayTime", GetPlayTime());
	}
	public float GetPlayTime()
	{
		float lastSingleTime = (Time.realtimeSinceStartup - m_startAppTime);
		return (int)(m_playTime + lastSingleTime);
	}
	public float GetSinglePlayTime()
	{
		Debug.Log ((Time.realtimeSinceStartup - m_startAppTime) + "秒!");
		return (int)(Time.realtimeSinceStartup - m_startAppTime);
	}
	public virtual void OnApplicationPause (bool bPause)
	{
		Debug.Log ("App Paused = " + bPause);
		if (bPause) {
			DB.SetFloat ("PlayTime",GetPlayTime());
		} else {
			m_playTime = DB.GetFloat("PlayTime");
			m_startAppTime = Time.realtimeSinceStartup;
		}
	}

	public void StartCoroutine(IEnumerator coroutine) {
		if (mCoroutineStarter == null) {
			Debug.LogError("Can't start coroutine because mCoroutineStarter undefine");
			return;
		}

		mCoroutineStarter.StartCoroutine(coroutine);
	}

	public void StopCoroutine(IEnumerator coroutine) {
		mCoroutineStarter.StopCoroutine(coroutine);
	}

	private struct ThreadBind
	{
		public Thread thread;
		public Action callback;
		public Action threadProc;
		public bool isEnd;

		public void Proc()
		{
			this.threadProc();
		}
		
	}

	System.Collections.Generic.List<ThreadBind> m_threadBinds = new System.Collections.Generic.List<ThreadBind>();

	public void RunAsync(Action threadProc, Action threadEndCb)
	{
		// editor mode return directly
		#if UNITY_EDITOR
		threadProc();
		threadEndCb();
		return;
		#endif

		if(GameEnviroment.Instance.EnableAsyncOperation)
		{
			ThreadBind thread = new ThreadBind();
			thread.threadProc = threadProc;
			thread.callback = threadEndCb;
			thread.thread = new Thread(thread.Proc);
			thread.thread.IsBackground = true;
			lock (m_threadBinds)
				m_threadBinds.Add(thread);
			thread.thread.Start();
		}
		else
		{
			if(threadProc != null)
				threadProc();
			if(threadEndCb != null)
				threadEndCb();
		}
	}

    public void RunInMainThread(Action threadEndCb)
    {
		if(GameEnviroment.Instance.EnableAsyncOperation)
		{
			ThreadBind thread = new ThreadBind();
			thread.callback = threadEndCb;
			thread.isEnd = true;
			lock (m_threadBinds)
				m_threadBinds.Add(thread);
		}
		else
		{
			if(threadEndCb != null)
				threadEndCb();
		}
    }

	public void OnGUI() {
		if (mCurGameState != null) {
			mCurGameState.OnGUI();
		}

		if (Event.current.type == EventType.Repaint) {
			
			UIWindowManager.Singleton.OnGUI ();
		}
		DoOnGUI ();
	}

	protected virtual void DoOnGUI() {
		
	}

	public void FixedUpdate() {
		if (mCurGameState != null) {
			mCurGameState.FixedUpdate();
		}

		DoFixedUpdate();
	}

	public void ChangeStateNextFrame(int changeToState) {
		m_changeStateNextFrame = changeToState;
	}

	public void ChangeState(int changeToState) {

		State newState = CreateState(changeToState);
		if (mCurGameState != null) {
			if (mCurGameState == newState)
				mCurGameState.DeInitState();
			else
				mOldGameState = mCurGameState;
		}
		
		mCurGameState = newState;
		mCurGameState.InitState();
	}

	protected State CreateState(int statEnum) {
		CurStateEnum = (StateEnum)statEnum;
		
		State state;
		if(m_stageMap.TryGetValue(statEnum, out state))
			return state;

		state =  DoCreateState(statEnum);
		
		state.OnCreate();
		m_stageMap.Add(statEnum, state);
		
		return state;
	}

	protected virtual State DoCreateState(int statEnum) {
		
		return null;
	}

	protected virtual void DoUpdate() {
		if (m_changeStateNextFrame > -1) {
			ChangeState(m_changeStateNextFrame);
			m_changeStateNextFrame = -1;
		}

		Timer.s_currentGameTime += Time.deltaTime;
		Timer.s_deltaGameTime = Time.deltaTime;

		Timer.s_currentTime = Time.deltaTime + Timer.s_currentTime;
		Timer.s_deltaTime = Time.deltaTime;
		Timer.Update();


		if (CameraEffectManager.Singleton != null) {
			CameraEffectManager.Singleton.Update();
		}

		if (FlyEffectManager.Singleton != null) {
			FlyEffectManager.Singleton.Update();
		}

		if(EffectAnimationManager.Singleton != null) {
			EffectAnimationManager.Singleton.Update();
		}
	}

	public float SnapX (float x )
	{
		float midLength =  (float)Width/ (float)Screen.width;
		
		if (x > 0)
			return Mathf.Floor( x /midLength)*midLength;
		else
			return -Mathf.Floor(Mathf.Abs(x)/midLength)*midLength;
	}
	
	public float SnapY (float y )
	{
		float midLength =  (float)Height / (float)Screen.height;
		return Mathf.Floor(y/midLength)*midLength;
	}



	protected virtual void DoFixedUpdate() {
		if (FlyEffectManager.Singleton != null) {
			FlyEffectManager.Singleton.FixedUpdate();
		}

		ResourceManager.Singleton.Update();

		if (PaymentManager.GetInstance() != null) 
		{
			PaymentManager.GetInstance().Update();
		}

		WindowHelper.Update();

		GameObjectPool.Instance.PoolUpdate();
	}

	public void Update() {
		try 
		{
			if (mOldGameState != null)
			{
				mOldGameState.DeInitState();
				mOldGameState = null;
				
				Resources.UnloadUnusedAssets();
				GC.Collect();
			}

			if (mCurGameState != null) {
				mCurGameState.Update();
			}

			DoUpdate();

			if (UIWindowManager.Singleton != null) {
				UIWindowManager.Singleton.Update ();
			}

			if (UIDrawer.Singleton != null) {
				UIDrawer.Singleton.Update();
			}

			if (backKeyPress == false && Input.GetKeyDown (KeyCode.Escape)) {
				 backKeyPress = true;
			} 

			if (backKeyPress && Input.GetKeyUp (KeyCode.Escape)) {
				if (mCurGameState != null) {
					mCurGameState.OnBackKey ();
				}
				backKeyPress = false;
           }

			lock (m_threadBinds)
			if(m_threadBinds.Count > 0)
			{
				for(int i = m_threadBinds.Count - 1; i >= 0; --i)
				{
					if(m_threadBinds[i].isEnd || !m_threadBinds[i].thread.IsAlive)
					{
						if(m_threadBinds[i].callback != null)
							m_threadBinds[i].callback();
						
						m_threadBinds.RemoveAt(i);
					}
				}
			}
		} catch (Exception e) 
		{
			Debug.LogError(e);
		}

	}

}
