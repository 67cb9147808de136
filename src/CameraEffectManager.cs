/*
 * Drives the game's full-screen camera effects each frame: a blur with a color-mask overlay, a
 * field-of-view ease on the map camera, a radial focus blur, a widescreen frame, an earthquake
 * shake, and pooled twirl and shock-wave effects. The Add/Start/Blur methods only enable a
 * component and record parameters plus a start time from Timer.GetSysTimeSinceStartUp; Update,
 * called once per frame, advances every running effect and turns off finished ones. A start time
 * above ShpereSize (0.1) marks an effect as running, and 0 marks it idle, so every effect's
 * lifetime depends on that threshold.
 */
using UnityEngine;

using UnityStandardAssets.ImageEffects;

/// <summary>
/// Pairs an effect component with its timing; startTime 0 means idle, and endStateStartTime is used
/// only by the frame effect's closing phase.
/// </summary>
class CustomCameraEffect {
	public MonoBehaviour effect;
	public float startTime;
	public float endStateStartTime;
}

public class CameraEffectManager {

	public static CameraEffectManager Singleton
	{
		get;
		private set;
	}

	/// <summary>
	/// Running twirl effects and finished ones kept for reuse, so components are added to the
	/// camera only when the free list is empty.
	/// </summary>
	System.Collections.Generic.List<CustomCameraEffect> m_sphereComponents = new System.Collections.Generic.List<CustomCameraEffect>();
	System.Collections.Generic.List<CustomCameraEffect> m_freeSphereComponents = new System.Collections.Generic.List<CustomCameraEffect>();

	System.Collections.Generic.List<CustomCameraEffect> m_shockWavesComponents = new System.Collections.Generic.List<CustomCameraEffect>();
	System.Collections.Generic.List<CustomCameraEffect> m_freeShockWavesComponents = new System.Collections.Generic.List<CustomCameraEffect>();

	CustomCameraEffect m_focusEffect = new CustomCameraEffect();
	CustomCameraEffect m_frameEffect = new CustomCameraEffect();
	CustomCameraEffect m_shakeCameraEffect = new CustomCameraEffect();

	/// <summary>
	/// The map camera's field of view is eased toward m_fovTarget, which is one of these two
	/// values.
	/// </summary>
	public static float BaseFOV = 28.0f;
	public static float FocusFOV = 24.0f;

	public float m_fovTarget = 28.0f;

	const float ShockWaveTime = 0.7f;
	const float ShpereTime = 0.45f;
	const float ShpereSize = 0.1f;
	const float FocusTime = 0.8f;	
	const float FrameEffectStartTime = 0.3f;
	const float FrameEffectEndTime = 0.2f;


	private float m_focusStartDuration;
	private float m_focusEndDuration;
	private float m_focusIntensity;
	private float m_focusDelay;

	public Camera m_map3DCamera;
	float m_xShake;
	float m_yShake;
	float m_shakeSpeed;
	float m_shakeTime;

	/// <summary>
	/// A second instance throws, so only one manager can exist; OnCreate needs
	/// GlobalVars.cameraGame to carry a Blur component.
	/// </summary>
	public CameraEffectManager() {
		
		if (Singleton == null) {
			Singleton = this;
			OnCreate();
		}
		else {
			throw new System.Exception();
		}
	}

	void OnCreate() {
		if (GlobalVars.cameraMap != null) {
			m_map3DCamera = GlobalVars.cameraMap.GetComponent<Camera>();
		}

		m_blurEffect = GlobalVars.cameraGame.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		m_blurEffect.enabled = false;
	}

	/// <summary>
	/// Blur progress from 0 to 1, moved toward the target by Update; it sets the blur iterations,
	/// the spread and the mask alpha.
	/// </summary>
	private float m_curBlurEffectVal = 0.0f;
	private float m_blurEffectTargetVal = 0.0f;

	private UnityStandardAssets.ImageEffects.Blur m_blurEffect;

	UISprite m_colorMaskSprite;

	public void SetColorMask(UISprite mask) {
		m_colorMaskSprite = mask;
	}


	public bool Blured  { get; set;}

	public void BlurGameArea(bool bBlur, bool bFocus = false, bool bShowColorMask=true)
	{
		Debug.Log("dev--EffectManger--BlurGameArea:"+bBlur);

		// Either flag raises the blur target to 1, so showing the color mask alone still fades the
		// blur value up.
		Blured = bBlur|bShowColorMask;
		if (bFocus)
			m_fovTarget = FocusFOV;
		else
			m_fovTarget = BaseFOV;

		if (Blured) {
			m_blurEffectTargetVal = 1.0f;
		}
		else {
			m_blurEffectTargetVal = 0.0f;
		}

		// The Blur component is taken from the camera matching the current app flow; any other
		// flow keeps the component chosen earlier.
		if (bBlur) {

			if (GlobalVars.CurAppFlow == TAppFlow.Map && GlobalVars.cameraMap != null) {
				m_blurEffect = GlobalVars.cameraMap.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
			}
			else if (GlobalVars.CurAppFlow == TAppFlow.GameMain) {
				m_blurEffect = GlobalVars.cameraGame.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
			}
			else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || 
				GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
				GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle ||
				GlobalVars.CurAppFlow == TAppFlow.TreeScreen
			) {
				m_blurEffect = GlobalVars.cameraGame.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
			}

			// In low-memory mode the blur stays off, but the target is still 1, so the mask alpha
			// still fades in.
			if (!GlobalVars.LowMemMode) {
				m_blurEffect.enabled = true;
			}
		}
		else {
			// If the value is still fading out, the blur stays on here and Update turns it off
			// once the value reaches 0.
			if(m_curBlurEffectVal == m_blurEffectTargetVal)
				m_blurEffect.enabled = false;
		}
		if (bShowColorMask && m_colorMaskSprite != null) {
			m_colorMaskSprite.gameObject.SetActive(true);
		}
		if (!bShowColorMask && m_colorMaskSprite != null) {
			m_colorMaskSprite.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Resets blur, mask and field of view at once with no fade, for the camera matching the
	/// current app flow.
	/// </summary>
	public void EndBlurRapid() {
		if(GlobalVars.CurAppFlow == TAppFlow.Map && m_map3DCamera != null) {
			m_blurEffect = m_map3DCamera.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.GameMain) {
			m_blurEffect = GlobalVars.cameraGame.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		}
		else if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || 
			GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge ||
			GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle ||
			GlobalVars.CurAppFlow == TAppFlow.TreeScreen
		) {
			m_blurEffect = GlobalVars.cameraGame.GetComponent<UnityStandardAssets.ImageEffects.Blur>();
		}

		Blured = false;
		m_blurEffect.enabled = false;
		m_curBlurEffectVal = 0.0f;
		m_blurEffectTargetVal = 0.0f;
		m_blurEffect.iterations = 1;
		m_blurEffect.blurSpread = 0.0f;

		if (m_colorMaskSprite != null) {
			m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, 0.0f);
			m_colorMaskSprite.gameObject.SetActive(false);
		}

		if (m_map3DCamera != null) {
			m_map3DCamera.fieldOfView = BaseFOV;
		}
		m_fovTarget = BaseFOV;
	}

	/// <summary>
	/// The shake's X, Y and speed start at these values and fall linearly to zero over shakeTime
	/// seconds in Update.
	/// </summary>
	public void AddShakeCameraEffect(float xShake, float yShake, float shakeSpeed, float shakeTime) {
		m_xShake = xShake;
		m_yShake = yShake;
		m_shakeSpeed = shakeSpeed;
		m_shakeTime = shakeTime;

		if (m_shakeCameraEffect.effect == null) {
			m_shakeCameraEffect.effect = GlobalVars.cameraGame.GetComponent<CameraFilterPack_FX_EarthQuake>();
		}
		m_shakeCameraEffect.startTime = Timer.GetSysTimeSinceStartUp();
		m_shakeCameraEffect.effect.enabled = true;
		CameraFilterPack_FX_EarthQuake effect = m_shakeCameraEffect.effect as CameraFilterPack_FX_EarthQuake;
		effect.X = xShake;
		effect.Y = yShake;
		effect.Speed = shakeSpeed;
	}

	/// <summary>
	/// The frame size starts at 0.8 and Update shrinks it to 0.55 over 0.3 seconds.
	/// </summary>
	public void StartFrameEffect() {
		if (m_frameEffect.effect == null) {
			m_frameEffect.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_TV_WideScreenHorizontal>();
		}
		m_frameEffect.startTime = Timer.GetSysTimeSinceStartUp();
		m_frameEffect.endStateStartTime = 0;
		m_frameEffect.effect.enabled = true;
		(m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal).Size = FocusTime;
	}

	/// <summary>
	/// Does nothing unless the frame effect is running; clearing startTime stops the opening phase,
	/// and the closing phase grows the size back from 0.55.
	/// </summary>
	public void EndFrameEffect() {
		if (m_frameEffect == null || m_frameEffect.startTime < ShpereSize)
			return;

		m_frameEffect.startTime = 0;

		m_frameEffect.endStateStartTime = Timer.GetSysTimeSinceStartUp();
		(m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal).Size = 0.55f;
	}

	/// <summary>
	/// Intensity starts at 0; Update raises it to intensity over startDuration after delay seconds,
	/// then lowers it to 0 over endDuration.
	/// </summary>
	public void AddForcusEffect(int xPos, int yPos, float startDuration = 0.4f, float endDuration = 0.4f, float intensity = 0.13f, float delay = 0.0f) {

		if (m_focusEffect.effect == null) {
			m_focusEffect.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_Blur_Radial_Fast>();
		}
		m_focusEffect.startTime = Timer.GetSysTimeSinceStartUp();
		// A start time under 0.1 would read as idle in Update, so it is bumped to 0.2 to keep the
		// effect running.
		if (m_focusEffect.startTime < ShpereSize)
			m_focusEffect.startTime = FrameEffectEndTime;

		m_focusEffect.effect.enabled = true; 

		CameraFilterPack_Blur_Radial_Fast blur = m_focusEffect.effect as CameraFilterPack_Blur_Radial_Fast;
		blur.Intensity = 0.0f;
		blur.MovX = (float)xPos / BaseApplication.BaseSingleton.Width;
		// Y is flipped and measured from the screen middle, both axes divided by Width: with Width
		// 640 and Height 960, y 480 gives 0.5 and y 0 gives 1.25.
		blur.MovY = -(float)(yPos - BaseApplication.BaseSingleton.Height / 2) / BaseApplication.BaseSingleton.Width + 0.5f;

		m_focusStartDuration = startDuration;
		m_focusEndDuration = endDuration;
		m_focusIntensity = intensity;
		m_focusDelay = delay;

	}

	public void AddShpereEffect(int xPos, int yPos) {

		CustomCameraEffect component;

		// Reuses the last free component when there is one; otherwise a new Twirl is added to the
		// game camera.
		if (m_freeSphereComponents.Count > 0) {
			component = m_freeSphereComponents[m_freeSphereComponents.Count - 1];
			m_freeSphereComponents.RemoveAt(m_freeSphereComponents.Count - 1);
		}
		else {

			component = new CustomCameraEffect();
			component.effect = GlobalVars.cameraGame.AddComponent<Twirl>();
		}
		Twirl twirl = component.effect as Twirl;
		twirl.enabled = true;
		twirl.radius = new Vector2(ShpereSize, ShpereSize);
		twirl.angle = 180.0f;
		// Unlike the focus and shock-wave effects, the Y here is divided by Height: y 0 with
		// Height 960 gives 1.0.
		twirl.center = new Vector2((float)xPos / BaseApplication.BaseSingleton.Width, -(float)( yPos - BaseApplication.BaseSingleton.Height / 2) / BaseApplication.BaseSingleton.Height + 0.5f);
		twirl.shader = Shader.Find("Hidden/Twirt Effect Shader");
		component.startTime = Timer.GetSysTimeSinceStartUp();
		if (component.startTime < ShpereSize)
			component.startTime = FrameEffectEndTime;

		m_sphereComponents.Add(component);
	}

	/// <summary>
	/// Same pooling as the twirl; TimeX is reset to 0 so a reused component starts again, and
	/// Update only ends it after 0.7 seconds.
	/// </summary>
	public void AddShockWavesEffect(int xPos, int yPos) {
		CustomCameraEffect component;
		if (m_freeShockWavesComponents.Count > 0) {
			component = m_freeShockWavesComponents[m_freeShockWavesComponents.Count - 1];
			m_freeShockWavesComponents.RemoveAt(m_freeShockWavesComponents.Count - 1);
		}
		else {

			component = new CustomCameraEffect();
			component.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_Distortion_ShockWave>();
		}
		CameraFilterPack_Distortion_ShockWave shockWave = component.effect as CameraFilterPack_Distortion_ShockWave;
		shockWave.enabled = true;
		shockWave.PosX = (float)xPos / BaseApplication.BaseSingleton.Width;
		shockWave.PosY = -(float)(yPos - BaseApplication.BaseSingleton.Height / 2) / BaseApplication.BaseSingleton.Width + 0.5f;
		shockWave.TimeX = 0.0f;
		component.startTime = Timer.GetSysTimeSinceStartUp();
		if (component.startTime < ShpereSize)
			component.startTime = FrameEffectEndTime;
		m_shockWavesComponents.Add(component);
	}

	/// <summary>
	/// Each effect is stepped from its own stored start time, so several can run in the same frame.
	/// </summary>
	public void Update() {
		if (m_curBlurEffectVal != m_blurEffectTargetVal) {
			if (m_blurEffectTargetVal == 1.0f) {
				// Rises over 0.5 seconds and falls over 0.35 seconds; at 60 fps it rises by about
				// 0.033 per frame.
				m_curBlurEffectVal += Time.deltaTime / 0.5f;
				if (m_curBlurEffectVal > m_blurEffectTargetVal) {
					m_curBlurEffectVal = m_blurEffectTargetVal;
				}
			}

			if (m_blurEffectTargetVal == 0.0f) {
				m_curBlurEffectVal -= Time.deltaTime / 0.35f;
				if (m_curBlurEffectVal < m_blurEffectTargetVal) {
					m_curBlurEffectVal = m_blurEffectTargetVal;
					m_blurEffect.enabled = false;
					if  (m_colorMaskSprite != null) {
						m_colorMaskSprite.gameObject.SetActive(false);
					}
				}
			}

			// Iterations step with the blur value: below 0.1 gives 1, below 0.2 gives 2, and above
			// that 3.
			if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Normal || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge || GlobalVars.CurAppFlow == TAppFlow.GameMode_Riddle) {
				if (m_curBlurEffectVal < ShpereSize) {
					m_blurEffect.iterations = 1;
				}
				else if (m_curBlurEffectVal < FrameEffectEndTime) {
					m_blurEffect.iterations = 2;
				}
				else if (m_curBlurEffectVal < FrameEffectStartTime) {
					m_blurEffect.iterations = 3;
				}
				else {
					m_blurEffect.iterations = 3;

					// From 0.3 up, the spread grows with the value: 0.3 gives (0.3 - 0.2) / 0.8 *
					// 0.5 = 0.0625 and 1.0 gives 0.5.
					m_blurEffect.blurSpread = (m_curBlurEffectVal - FrameEffectEndTime) / FocusTime * 0.5f;
				}
			}
			else if (m_curBlurEffectVal < ShpereSize) {
				m_blurEffect.iterations = 1;
			}
			else if (m_curBlurEffectVal < FrameEffectEndTime) {
				m_blurEffect.iterations = 2;
			}
			else if (m_curBlurEffectVal < FrameEffectStartTime) {
				m_blurEffect.iterations = 3;
			}
			else {
				m_blurEffect.iterations = 3;

				m_blurEffect.blurSpread = (m_curBlurEffectVal - FrameEffectEndTime) / FocusTime * 0.5f;
			}

			if (m_colorMaskSprite != null) {
				if (m_blurEffect.enabled) {
					// Mask alpha follows the blur value: at most 0.4 while the blur is on, 0.5
					// times the value when it is off.
					m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, m_curBlurEffectVal *0.4f);
				}
				else {
					m_colorMaskSprite.color = new Color(m_colorMaskSprite.color.r, m_colorMaskSprite.color.g, m_colorMaskSprite.color.b, m_curBlurEffectVal * 0.5f);
				}
			}
		}

		// Each frame closes a share of deltaTime * 5 of the gap (about 8% at 60 fps), and it stops
		// once within 0.05 degrees.
		if ( m_map3DCamera != null && Mathf.Abs (m_map3DCamera.fieldOfView - m_fovTarget) > 0.05f) {
			m_map3DCamera.fieldOfView = Mathf.Lerp(m_map3DCamera.fieldOfView, m_fovTarget, Time.deltaTime * 5);
		}

		// The twirl shrinks from radius 0.1 and angle 180 to zero over 0.45 seconds; halfway, the
		// radius is 0.05 and the angle 90.
		if (m_sphereComponents.Count > 0) {
			for (int i = 0; i < m_sphereComponents.Count; ++i) {
				CustomCameraEffect component = m_sphereComponents[i];

				if (component.startTime > ShpereSize) {
					float curTime = Timer.GetSysTimeSinceStartUp() - component.startTime;
					if(curTime > ShpereTime) {
						component.startTime = 0.0f;
						(component.effect as Twirl).enabled = false;
					}
					else {
						Twirl twirl = (Twirl)component.effect;

						float xy = ShpereSize - curTime / ShpereTime * ShpereSize;
						twirl.radius = new Vector2(xy, xy);
						twirl.angle = 180.0f - curTime / ShpereTime * 180.0f;
					}
				}
			}

			// At most one finished component moves to the free list per frame; the break also
			// keeps RemoveAt from shifting indexes under the loop.
			for (int i = 0; i < m_sphereComponents.Count; ++i) {
				CustomCameraEffect component = m_sphereComponents[i];
				if (component.startTime < ShpereSize) {
					m_freeSphereComponents.Add(component);
					m_sphereComponents.RemoveAt(i);
					break;
				}
			}
		}

		if (m_shockWavesComponents.Count > 0) {
			for (int i = 0; i < m_shockWavesComponents.Count; ++i) {
				CustomCameraEffect component = m_shockWavesComponents[i];
				// Shock waves only wait out their 0.7 seconds here; their recycling matches the
				// twirl's.
				if (component.startTime > ShpereSize && Timer.GetSysTimeSinceStartUp () - component.startTime > ShockWaveTime) {
					component.startTime = 0;
					component.effect.enabled = false;
				}
			}

			for (int i = 0; i < m_shockWavesComponents.Count; ++i) {
				CustomCameraEffect component = m_shockWavesComponents[i];
				if (component.startTime < ShpereSize) {
					m_freeShockWavesComponents.Add (component);
					m_shockWavesComponents.RemoveAt (i);

					break;
				}
			}
		}

		// With the defaults (delay 0, 0.4 up, 0.4 down, 0.13), the intensity is 0.065 at 0.2
		// seconds, 0.13 at 0.4 and 0.065 at 0.6, and the effect ends after 0.8.
		if (m_focusEffect.startTime > ShpereSize) {
			float curTime = Timer.GetSysTimeSinceStartUp() - m_focusEffect.startTime;
			if (curTime > m_focusEndDuration + m_focusStartDuration + m_focusDelay) {
				m_focusEffect.effect.enabled = false;
				m_focusEffect.startTime = 0.0f;
			}
			else {

				CameraFilterPack_Blur_Radial_Fast blur = m_focusEffect.effect as CameraFilterPack_Blur_Radial_Fast;

				// During the delay, the intensity keeps the 0 set by AddForcusEffect.
				if (curTime >= m_focusDelay) {
					if (curTime < m_focusStartDuration + m_focusDelay) {
						blur.Intensity = m_focusIntensity * (curTime - m_focusDelay) / m_focusStartDuration;
					}
					else {
						blur.Intensity =  m_focusIntensity * (m_focusStartDuration + m_focusEndDuration + m_focusDelay - curTime) / m_focusEndDuration;
					}
				} 	

			}
			
		}

		if (m_frameEffect.startTime > ShpereSize) {

			float curTime = Timer.GetSysTimeSinceStartUp () - m_frameEffect.startTime;
			// The size falls linearly from 0.8 to 0.55 over 0.3 seconds (0.675 at 0.15) and then
			// holds at 0.55 until EndFrameEffect.
			if (curTime > FrameEffectStartTime) {
				(m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal).Size = 0.55f;
			}
			else {
				(m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal).Size = FocusTime - (curTime / FrameEffectStartTime) * 0.25f;
			}
		}

		// The closing phase grows the size from 0.55 back to 0.8 over 0.2 seconds, then leaves it
		// at 0.8 and turns the component off.
		if (m_frameEffect.endStateStartTime > ShpereSize) {
			float curTime = Timer.GetSysTimeSinceStartUp() - m_frameEffect.endStateStartTime;
			if (curTime > FrameEffectEndTime) {
				m_frameEffect.endStateStartTime = 0;
				
				CameraFilterPack_TV_WideScreenHorizontal component = m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal;
				component.Size = FocusTime;
				component.enabled = false;

			}
			else {
				(m_frameEffect.effect as CameraFilterPack_TV_WideScreenHorizontal).Size = 0.55f + (curTime / FrameEffectEndTime) * 0.25f;
			}
		}

		if (m_shakeCameraEffect.startTime > ShpereSize) {
			float curTime = Timer.GetSysTimeSinceStartUp() - m_shakeCameraEffect.startTime;
			if (curTime > m_shakeTime) {
				m_shakeCameraEffect.startTime = 0;
				m_shakeCameraEffect.effect.enabled = false;

			}
			else {
				CameraFilterPack_FX_EarthQuake effect = m_shakeCameraEffect.effect as CameraFilterPack_FX_EarthQuake;
				// Each value falls linearly: X 1 with shakeTime 2 gives 0.75 at 0.5 seconds and 0
				// at the end.
				effect.X = m_xShake - (curTime / m_shakeTime) * m_xShake;
				effect.Y = m_yShake - (curTime / m_shakeTime) * m_yShake;
				effect.Speed = m_shakeSpeed - (curTime / m_shakeTime) * m_shakeSpeed;
			}
		}
	}
}
