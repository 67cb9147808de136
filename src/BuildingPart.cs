/*
 * A tappable piece of a building. At Init it registers its BuildingFeedback, if it has one, with
 * FeedbackManager, and each tap plays that feedback. Only while `active` is true does a long press
 * start the upgrade indicator at the press position; the indicator is hidden on cancel, and on
 * completion UIChangeBuilding opens for buildingComponent. The Play methods set animator state
 * codes 2, 3 and 4, and ChangeDepth shifts this part's sort depth.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

[AddComponentMenu("Game/Map/BuildingPart")]
public class BuildingPart : PressableObject {
    [System.NonSerialized] [HideInInspector]
    public bool active = false;
    [System.NonSerialized][HideInInspector]
    public Building buildingComponent;

    private BuildingFeedback m_feedback;
    /// <summary>
    /// -1 means no feedback was registered, and taps then do nothing.
    /// </summary>
    private int m_feedbackId = -1;

    protected override void Init()
    {
        m_feedback = GetComponent<BuildingFeedback>();
        if (m_feedback != null)
        {
            m_feedbackId = SingletonClass<FeedbackManager>.Singleton.AddFeedback(m_feedback);
        }
    }

    public override void ResetDepth(int offset = 0)
    {
        // Parts flagged staticDepth keep their depth when depths are reset.
        if (staticDepth)
        {
            return;
        }
        ResetDepth(Vector3.zero, offset);
    }

    protected override bool OnTapImpl()
    {
        if (m_feedback != null && m_feedbackId >= 0)
        {
            m_feedback.OnFeedback(m_feedbackId);
        }
        return true;
    }

    protected override void OnLongTap()
    {
        if (active == true)
        {
			MapGlobal.BuildingUpgrade.gameObject.SetActive(false);
			UIChangeBuilding.Pop(buildingComponent, null);
		}
    }
	
	protected override bool OnLongTapStart(Vector2 pos)
	{
		// Returns false for inactive parts, so no indicator is started for them.
		if (active == true)
		{
			MapGlobal.BuildingUpgrade.StartPlay(pos);
			return true;
		}
		return false;
	}

	protected override void OnLongTapCancle()
	{
		if (active == true)
		{
			MapGlobal.BuildingUpgrade.gameObject.SetActive(false);
		}
	}

	public void PlayChangeBuildingAnim()
    {
        if (m_animator != null)
        {
            m_animator.SetInteger("state", 2);
        }
    }

    public void PlayUnlockBeginAnim()
    {
        if (m_animator != null)
        {
            m_animator.SetInteger("state", 3);
        }
    }

    public void PlayUnlockAnim()
    {
        if (m_animator != null)
        {
            m_animator.SetInteger("state", 4);
        }
    }

	// 加reset depth的offset
	public void ChangeDepth(int changeDepth)
	{
        // Shifts both this part's depth and its depthObject's depth by the same amount. The sort
        // panel is updated only when a depthObject exists.
        depth += changeDepth;
        if (depthObject != null)
        {
		    depthObject.depth += changeDepth;
            SingletonClass<MapObjectSort>.Singleton.UpdateObjectPanel(this);
        }
	}
}
