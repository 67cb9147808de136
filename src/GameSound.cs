using System.Collections.Generic;

/// <summary>
/// The board's sounds: a sound asked for during a frame plays once, on the next Update, however
/// many pieces asked for it (ten blocks eaten at once play one eat sound).
/// </summary>
public class GameSound : SingletonClass<GameSound>
{
    private readonly List<string> m_nextFrameSounds = new List<string>();

    public void PlaySoundNextFrame(string name)
    {
        if (!m_nextFrameSounds.Contains(name))
        {
            m_nextFrameSounds.Add(name);
        }
    }

    /// <summary>
    /// Each frame of the stage: plays the sounds asked for since the last one.
    /// </summary>
    public void Update()
    {
        if (m_nextFrameSounds.Count == 0)
        {
            return;
        }
        string[] sounds = m_nextFrameSounds.ToArray();
        m_nextFrameSounds.Clear();
        for (int i = 0; i < sounds.Length; i++)
        {
            Util.PlaySound(sounds[i]);
        }
    }
}
