using UnityEngine;

/// <summary>
/// The map camera's experimental blur (MapGlobal turns it on when CastleEnviroment's
/// ExperimentalEffect is set, and off while the pop-up blur shows). Only its enabled flag is used;
/// the image work is the renderer's.
/// </summary>
[AddComponentMenu("Game/Map/MapBlur")]
public class MapBlur : MonoBehaviour
{
}
