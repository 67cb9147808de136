/*
 * Animates a loading label through 0 to 3 ". " dots, advancing one step every
 * loadingTextAnimInterval seconds.
 */
using UnityEngine;

public class LoadingConnector : MonoBehaviour
{
    public UILabel loadingLabel;
    public Transform transfromToLoad;
    private int m_lastCount;
    private float loadingTextAnimInterval = 0.5f;
    public LoadingConnector()
    {
    }
    void Update()
    {
        if (this.loadingLabel == null)
        {
            return;
        }
        // Example with a 0.5 s interval: at time 1.7 the step is 3 (three dots), and at 2.0 it
        // wraps to 0 (empty).
        int num = (int)(Timer.GetSysTimeSinceStartUp() / this.loadingTextAnimInterval) % 4;
        // The text is rebuilt only when the step changes, not every frame.
        if (num != this.m_lastCount)
        {
            this.loadingLabel.text = string.Empty;
            for (int i = 0; i < num; i++)
            {
                this.loadingLabel.text += ". ";
            }
            this.m_lastCount = num;
        }
    }
}
