/*
 * Drives one reusable shock-wave camera filter. AddShockWavesEffect attaches the filter to the
 * game camera on first use, converts a pixel position into normalized screen coordinates, loads
 * three stage parameters and records a start time. Update switches the filter off once more than
 * four seconds have passed since that start time. Because the same CustomCameraEffect is reused, a
 * new call restarts a running wave instead of adding a second one.
 */
using UnityEngine;
using UnityEngine;
public class CastleCameraEffectManager : SingletonClass<CastleCameraEffectManager>
{
    const float ShockWaveTime = 4f;
    CustomCameraEffect m_shockWavesComponent;
    public CastleCameraEffectManager()
    {
    }
    public void AddShockWavesEffect(int xPos, int yPos, int stage)
    {
        CustomCameraEffect customEffect = null;
        if (m_shockWavesComponent == null)
        {
            m_shockWavesComponent = new CustomCameraEffect();
            m_shockWavesComponent.effect = GlobalVars.cameraGame.AddComponent<CameraFilterPack_Castle_ShockWave>();
        }

        customEffect = m_shockWavesComponent;

        CameraFilterPack_Castle_ShockWave cameraEffect = customEffect.effect as CameraFilterPack_Castle_ShockWave;
        cameraEffect.enabled = true;
        cameraEffect.PosX = xPos / (float)BaseApplication.BaseSingleton.Width;
        // Flips y about the screen centre and divides by Width, not Height, then recentres on 0.5.
        // Example: with Width 1080 and Height 1920, yPos 960 gives 0.5 and yPos 1500 gives
        // -540/1080 + 0.5 = 0.
        cameraEffect.PosY = (-(yPos - BaseApplication.BaseSingleton.Height / 2)) / (float)BaseApplication.BaseSingleton.Width + 0.5f;
        cameraEffect.TimeX = 0f;
        // stage indexes BombEffectParam directly, and the row must hold at least three values
        // (speed, param1, param2).
        cameraEffect.Speed = CustomConfig.BombEffectParam[stage][0];
        cameraEffect.param1 = CustomConfig.BombEffectParam[stage][1];
        cameraEffect.param2 = CustomConfig.BombEffectParam[stage][2];
        customEffect.startTime = Timer.GetSysTimeSinceStartUp();
        // Update treats a startTime at or below 0.1 as "not running". A start this close to
        // startup is therefore raised to 0.2 so the filter still times out.
        if (customEffect.startTime < 0.1f)
        {
            customEffect.startTime = 0.2f;
        }

    }

    public void Update()
    {
        if (m_shockWavesComponent != null)
        {
            var customEffect = m_shockWavesComponent;
            if (customEffect.startTime > 0.1f)
            {
                float num = Timer.GetSysTimeSinceStartUp() - customEffect.startTime;
                if (num > 4f)
                {
                    // Resetting startTime to 0 makes the check above skip this effect until
                    // AddShockWavesEffect stamps a new time.
                    customEffect.startTime = 0f;
                    customEffect.effect.enabled = false;
                }
            }
        }
    }
}
