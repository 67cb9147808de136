/// <summary>
/// The one manager of effect animations; BaseApplication ticks it each frame when it exists.
/// Like CameraEffectManager, constructing it makes it the Singleton; nothing in the game
/// constructs it or hands it animations, so it stays null and Update has nothing to run.
/// </summary>
public class EffectAnimationManager
{
    public static EffectAnimationManager Singleton
    {
        get;
        private set;
    }

    public EffectAnimationManager()
    {
        Singleton = this;
    }

    public void Update()
    {
    }
}
