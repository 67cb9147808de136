// Stand-in for NGUI's TypewriterEffect (NGUI UI toolkit): on a UILabel, shows its text a few characters
// a frame (charsPerSecond), then runs onFinished.
using System.Collections.Generic;
using UnityEngine;

public class TypewriterEffect : MonoBehaviour
{
    public int charsPerSecond = 20;
    public List<EventDelegate> onFinished = new List<EventDelegate>();

    UILabel mLabel;
    string mFullText = "";
    int mCurrentOffset;
    float mNextChar;
    bool mReset = true;
    bool mActive;

    void OnEnable()
    {
        mReset = true;
        mActive = true;
    }

    /// <summary>Starts typing the label's current text again from its first character.</summary>
    public void ResetToBeginning()
    {
        Finish();
        mReset = true;
        mActive = true;
        Update();
    }

    /// <summary>Shows the whole text at once and runs onFinished, if typing is under way.</summary>
    public void Finish()
    {
        if (!mActive) return;
        mActive = false;
        if (!mReset)
        {
            mCurrentOffset = mFullText.Length;
            if (mLabel != null) mLabel.text = mFullText;
        }
        EventDelegate.Execute(onFinished);
    }

    void Update()
    {
        if (!mActive) return;
        if (mReset)
        {
            mReset = false;
            mCurrentOffset = 0;
            mLabel = GetComponent<UILabel>();
            mFullText = mLabel != null ? mLabel.text : "";
            mNextChar = Time.time;
        }
        float step = 1f / Mathf.Max(1, charsPerSecond);
        while (mCurrentOffset < mFullText.Length && mNextChar <= Time.time)
        {
            ++mCurrentOffset;
            mNextChar += step;
        }
        if (mCurrentOffset < mFullText.Length)
        {
            if (mLabel != null) mLabel.text = mFullText.Substring(0, mCurrentOffset);
            return;
        }
        if (mLabel != null) mLabel.text = mFullText;
        mActive = false;
        EventDelegate.Execute(onFinished);
    }
}
