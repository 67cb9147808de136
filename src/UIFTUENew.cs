using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

/// <summary>
/// The tutorial window: shows the loaded steps one after the other (FtueItem: a speech with a
/// head, a pointing finger, a highlighted area). A step ends on a tap on the window, or, when it
/// points at an object, on the press of that object (FtueManager.OnPress), or, when it asks for a
/// move on the board, once the move is made and the board has settled (the step is "holding" in
/// between). After the last step the window hides and the callback of ShowFTUE runs.
/// </summary>
public class UIFTUENew : UIWindow
{
    private List<FtueItem> m_items = new List<FtueItem>();
    private int m_index;
    private bool m_holding;
    private Action m_onEnd;

    private Transform m_dialog;
    private UILabel m_dialogText;
    private UISprite m_head;
    private Transform m_finger;
    private UISprite m_highLight;
    private FtuePressReceiver m_pressReceiver;

    public override void OnCreate()
    {
        base.OnCreate();
        m_dialog = GetChildComponent<Transform>("Dialog");
        m_dialogText = GetChildComponent<UILabel>("DialogText");
        m_head = GetChildComponent<UISprite>("Head");
        m_finger = GetChildComponent<Transform>("Finger");
        m_highLight = GetChildComponent<UISprite>("HighLight");
        AddChildComponentMouseClick("Mask", OnMaskClick);
    }

    /// <summary>
    /// The steps to show next, in their orderIndex order (the list order among equals).
    /// </summary>
    public void LoadFtueData(List<FtueItem> items)
    {
        m_items = items.OrderBy(p => p.orderIndex).ToList();
        m_index = 0;
        m_holding = false;
    }

    /// <summary>
    /// Shows the loaded steps from the first; onEnd runs after the last one.
    /// </summary>
    public void ShowFTUE(Action onEnd = null)
    {
        m_onEnd = onEnd;
        m_index = 0;
        m_holding = false;
        if (m_items.Count == 0)
        {
            Finish();
            return;
        }
        ShowWindow();
        ShowItem(m_items[0]);
    }

    private FtueItem CurrentItem
    {
        get { return Visible && m_index < m_items.Count ? m_items[m_index] : null; }
    }

    private static bool IsMoveStep(FtueItem item)
    {
        return item.from != item.to;
    }

    private void ShowItem(FtueItem item)
    {
        bool hasDialog = !string.IsNullOrEmpty(item.dialog);
        m_dialog.gameObject.SetActive(hasDialog);
        if (hasDialog)
        {
            m_dialog.localPosition = new Vector3(item.dialogX, item.dialogY, 0);
            m_dialogText.text = Util.GetLocalizeReplaceKey(item.dialog);
            m_head.gameObject.SetActive(!string.IsNullOrEmpty(item.headImage));
            m_head.spriteName = item.headImage;
        }

        // The finger points at the object named, else at the configured point.
        GameObject target = string.IsNullOrEmpty(item.pointToGameObject) ? null : GameObject.Find(item.pointToGameObject);
        m_finger.gameObject.SetActive(item.displayPoint || target != null);
        SetPressReceiver(target);
        if (target != null)
        {
            m_finger.position = target.transform.position;
        }
        else
        {
            m_finger.localPosition = item.point;
        }

        bool highLight = item.highlightArea != null && item.highlightArea.Count > 0;
        m_highLight.gameObject.SetActive(highLight);
        if (highLight)
        {
            m_highLight.transform.localPosition = item.pointAreaPos;
            if (item.pointArea.x > 0 && item.pointArea.y > 0)
            {
                m_highLight.width = (int)item.pointArea.x;
                m_highLight.height = (int)item.pointArea.y;
            }
        }
    }

    /// <summary>
    /// The object pointed at reports its press (FtuePressReceiver, to FtueManager.OnPress) while
    /// its step shows; the one of the step before is turned off.
    /// </summary>
    private void SetPressReceiver(GameObject target)
    {
        if (m_pressReceiver != null)
        {
            m_pressReceiver.enabled = false;
            m_pressReceiver = null;
        }
        if (target != null)
        {
            m_pressReceiver = target.GetComponent<FtuePressReceiver>();
            if (m_pressReceiver == null)
            {
                m_pressReceiver = target.AddComponent<FtuePressReceiver>();
            }
            m_pressReceiver.enabled = true;
        }
    }

    private void NextItem()
    {
        FtueItem done = m_items[m_index];
        if (FtueManager.Instance != null && FtueManager.Instance.CurrentFtue != null && FtueManager.Instance.CurrentFtue.IsEndFtue(done))
        {
            FtueManager.Instance.FinishedFtue();
        }
        m_index++;
        if (m_index >= m_items.Count)
        {
            Finish();
        }
        else
        {
            ShowItem(m_items[m_index]);
        }
    }

    private void Finish()
    {
        SetPressReceiver(null);
        m_items.Clear();
        m_index = 0;
        m_holding = false;
        HideWindow(true);
        Action onEnd = m_onEnd;
        m_onEnd = null;
        if (onEnd != null)
        {
            onEnd();
        }
    }

    /// <summary>
    /// A tap on the window ends a step that waits for neither a move nor an object's press.
    /// </summary>
    private void OnMaskClick()
    {
        FtueItem item = CurrentItem;
        if (item == null || m_holding || IsMoveStep(item) || !string.IsNullOrEmpty(item.pointToGameObject))
        {
            return;
        }
        NextItem();
    }

    /// <summary>
    /// The object that the step points at was pressed.
    /// </summary>
    public void OnFtuePress()
    {
        FtueItem item = CurrentItem;
        if (item == null || m_holding || IsMoveStep(item))
        {
            return;
        }
        NextItem();
    }

    /// <summary>
    /// Whether a move may start at p: any while no tutorial shows; during a move step only from
    /// its start, during another step none.
    /// </summary>
    public bool CheckMoveFrom(Position p)
    {
        if (!Visible)
        {
            return true;
        }
        FtueItem item = CurrentItem;
        return item != null && !m_holding && IsMoveStep(item) && item.from == p;
    }

    /// <summary>
    /// Whether the move may end at p: only the move step's target. A move allowed here makes
    /// the step hold until the board has settled (EndHoldFtue).
    /// </summary>
    public bool CheckMoveTo(Position p)
    {
        if (!Visible)
        {
            return true;
        }
        FtueItem item = CurrentItem;
        if (item == null || m_holding || !IsMoveStep(item) || item.to != p)
        {
            return false;
        }
        m_holding = true;
        m_dialog.gameObject.SetActive(false);
        m_finger.gameObject.SetActive(false);
        return true;
    }

    public bool IsHolding()
    {
        return m_holding;
    }

    /// <summary>
    /// The board has settled after the step's move: the next step shows.
    /// </summary>
    public void EndHoldFtue()
    {
        if (!m_holding)
        {
            return;
        }
        m_holding = false;
        NextItem();
    }

    public void HideHighLight()
    {
        m_highLight.gameObject.SetActive(false);
    }

    /// <summary>
    /// Stops the tutorial at once: the window hides and the ShowFTUE callback does not run. The
    /// board calls it on every step used; the step of the tutorial's own move (holding) goes on
    /// until EndHoldFtue.
    /// </summary>
    public void EndFTUE()
    {
        if (m_holding)
        {
            return;
        }
        m_items.Clear();
        m_index = 0;
        m_holding = false;
        m_onEnd = null;
        SetPressReceiver(null);
        HideHighLight();
        HideWindow(true);
    }
}
