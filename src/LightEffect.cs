/*
 * With the experimental effect flag on, brightens ambient light to light grey; otherwise disables
 * the light's object.
 */
using UnityEngine;

public class LightEffect : MonoBehaviour
{
    public Light light;

    void Start()
    {
        if (CastleEnviroment.Instance.ExperimentalEffect)
        {
            RenderSettings.ambientLight = new Color(0.8f, 0.8f, 0.8f);    
        }
        else
        {
            light.gameObject.SetActive(false);
        }
    }

   
}
