// Stand-in for PlayMakerGlobals (PlayMaker): the project's global variables.
using HutongGames.PlayMaker;

/// <summary>
/// One instance, made on first access, holds the global variables.
/// </summary>
public class PlayMakerGlobals
{
    static PlayMakerGlobals s_instance;

    PlayMakerGlobals()
    {
        Variables = new FsmVariables();
    }

    public static PlayMakerGlobals Instance
    {
        get
        {
            if (s_instance == null)
            {
                s_instance = new PlayMakerGlobals();
            }
            return s_instance;
        }
    }

    public FsmVariables Variables { get; private set; }
}
