using UnityEngine;

/// <summary>
/// What tapping a building part plays: the feedback FSM "Map/Feedback/fsmName", where the main role
/// walks to and looks at, and how much its depth changes. FeedbackManager keeps one entry per FSM
/// name and destination and hands back its id.
/// </summary>
[AddComponentMenu("Game/Map/BuildingFeedback")]
public class BuildingFeedback : MonoBehaviour
{
    public string fsmName;
    public Vector2 moveDestination;
    public Vector2 lookAt;
    public int depthChange;

    /// <summary>
    /// id is the one FeedbackManager.AddFeedback returned for this component.
    /// </summary>
    public void OnFeedback(int id)
    {
        SingletonClass<FeedbackManager>.Singleton.OnFeedback(id);
    }
}
