// Stand-in for AudioController (ClockStone Audio Toolkit): keeps the music that plays and whether it is
// paused; sounds play at once and end (the last one played is kept for tests, TestLastSound); nothing is heard.
public class AudioController
{
    static readonly AudioController s_instance = new AudioController();

    AudioObject m_music;
    bool m_musicPaused;

    public bool DisableAudio;
    public bool musicEnabled = true;

    public static AudioController Instance { get { return s_instance; } }

    public static string TestLastSound { get; private set; }

    public static AudioObject Play(string audioID)
    {
        if (s_instance.DisableAudio)
        {
            return null;
        }
        TestLastSound = audioID;
        return new AudioObject(audioID);
    }

    public static AudioObject PlayMusic(string audioID)
    {
        if (!s_instance.musicEnabled)
        {
            return null;
        }
        s_instance.m_music = new AudioObject(audioID);
        s_instance.m_musicPaused = false;
        return s_instance.m_music;
    }

    public static bool StopMusic()
    {
        bool playing = s_instance.m_music != null;
        s_instance.m_music = null;
        s_instance.m_musicPaused = false;
        return playing;
    }

    /// <summary>
    /// The fadeOut time is ignored and the music pauses at once, unlike Audio Toolkit, which fades
    /// it out over that many seconds first.
    /// </summary>
    public static bool PauseMusic(float fadeOut)
    {
        if (s_instance.m_music == null)
        {
            return false;
        }
        s_instance.m_musicPaused = true;
        return true;
    }

    public static void PauseAll(float fadeOut)
    {
        PauseMusic(fadeOut);
    }

    public static void UnpauseAll(float fadeIn)
    {
        s_instance.m_musicPaused = false;
    }

    public static void EnableMusic(bool enable)
    {
        s_instance.musicEnabled = enable;
        if (!enable)
        {
            StopMusic();
        }
    }

    public static bool IsPlaying(string audioID)
    {
        return s_instance.m_music != null && !s_instance.m_musicPaused && s_instance.m_music.audioID == audioID;
    }

    public static AudioObject GetCurrentMusic()
    {
        return s_instance.m_music;
    }
}
