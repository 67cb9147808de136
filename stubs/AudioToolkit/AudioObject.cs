// Stand-in for AudioObject (ClockStone Audio Toolkit): the audio item that plays, by its ID.
public class AudioObject
{
    public AudioObject(string audioID)
    {
        this.audioID = audioID;
    }

    public string audioID { get; private set; }
}
