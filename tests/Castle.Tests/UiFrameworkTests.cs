using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The window framework, through the game's own message box: UIWindowManager makes the window from
// its (placeholder) prefab under the UI root's center anchor, the box writes the caller's text,
// shows and hides; the tweens on a window's root are its show and hide effect, and the state and
// the callbacks follow them.
[Collection("Engine")]
public class UiFrameworkTests
{
    [Fact]
    public void MessageBoxShowsTheCallersTextAndHidesOnItsButton()
    {
        UnityEngine.FrameLoop.Reset();
        UIWindowManager manager = new UIWindowManager();
        // Made through the manager first, so the box's shared instance is this manager's window.
        UIMessageBox box = manager.CreateWindow<UIMessageBox>();
        Assert.False(box.Visible);
        Assert.False(box.mUIObject.activeSelf);

        int rightClicks = 0;
        UIMessageBox.ShowConfirmAsWindow("Rebuild the north tower?", null, () =>
        {
            rightClicks++;
            box.HideWindow();
        });

        Assert.Same(box, manager.GetUIWindow<UIMessageBox>());
        Assert.True(manager.IsVisible<UIMessageBox>());
        Assert.Equal(UIWindowStateEnum.Show, box.uiWindowState);
        Assert.True(box.mUIObject.activeSelf);
        Assert.Same(manager.UIAnchorObject[(int)UIWindowManager.Anchor.Center].transform, box.mUIObject.transform.parent);
        Assert.Equal("Rebuild the north tower?", box.GetChildComponent<UILabel>("MessageLabel").text);
        Assert.False(box.m_midBtn.gameObject.activeSelf);
        Assert.True(box.m_rightBtn.gameObject.activeSelf);

        box.m_rightBtn.OnClick();

        Assert.Equal(1, rightClicks);
        Assert.False(manager.IsVisible<UIMessageBox>());
        Assert.Equal(UIWindowStateEnum.Hide, box.uiWindowState);
        Assert.False(box.mUIObject.activeSelf);

        // Shown again, the same window takes the new text.
        UIMessageBox.ShowConfirmAsWindow("Second question", null, null);
        Assert.Same(box, manager.GetUIWindow<UIMessageBox>());
        Assert.Equal("Second question", box.GetChildComponent<UILabel>("MessageLabel").text);
        Assert.Equal(1, manager.UIAnchorObject[(int)UIWindowManager.Anchor.Center].transform.childCount);
    }

    [Fact]
    public void TheRootTweenIsTheShowAndHideEffect()
    {
        UnityEngine.FrameLoop.Reset();
        UIWindowManager manager = new UIWindowManager();
        UIMessageBox box = manager.CreateWindow<UIMessageBox>();
        // The prefab's fade, on the window's root.
        TweenAlpha fade = box.mUIObject.AddComponent<TweenAlpha>();
        fade.from = 0f;
        fade.to = 1f;
        fade.duration = 0.25f;
        fade.enabled = false;

        List<string> events = new List<string>();
        box.SetFunc(() => events.Add("box closed"));
        box.SetShowWindowCallback(() => events.Add("shown"));

        UIMessageBox.ShowConfirmAsWindow("Please wait", null, null);
        Assert.Equal(UIWindowStateEnum.PlayingShowEffect, box.uiWindowState);
        Assert.True(box.Visible);
        Assert.Empty(events);

        RunFramesWhile(() => box.uiWindowState == UIWindowStateEnum.PlayingShowEffect);
        Assert.Equal(UIWindowStateEnum.Show, box.uiWindowState);
        Assert.Equal(new[] { "shown" }, events);

        // Showing a shown window again runs its callback at once and plays nothing.
        box.ShowWindow(() => events.Add("shown again"));
        Assert.Equal(UIWindowStateEnum.Show, box.uiWindowState);
        Assert.Equal(new[] { "shown", "shown again" }, events);

        box.HideWindow(() => events.Add("hidden"));
        // OnHide (the box's own callback) runs as the hide starts; the object stays while it fades.
        Assert.Equal(UIWindowStateEnum.PlayingHideEffect, box.uiWindowState);
        Assert.False(box.Visible);
        Assert.True(box.mUIObject.activeSelf);
        Assert.Equal(new[] { "shown", "shown again", "box closed" }, events);

        RunFramesWhile(() => box.uiWindowState == UIWindowStateEnum.PlayingHideEffect);
        Assert.Equal(UIWindowStateEnum.Hide, box.uiWindowState);
        Assert.False(box.mUIObject.activeSelf);
        Assert.Equal(new[] { "shown", "shown again", "box closed", "hidden" }, events);

        // A show cut short by a hide finishes first: its callback runs, then the hide's.
        box.ShowWindow(() => events.Add("shown 2"));
        Assert.Equal(UIWindowStateEnum.PlayingShowEffect, box.uiWindowState);
        box.HideWindow(() => events.Add("hidden 2"), true);
        Assert.Equal(UIWindowStateEnum.Hide, box.uiWindowState);
        Assert.Equal(new[] { "shown", "shown again", "box closed", "hidden", "shown 2", "hidden 2" }, events);
    }

    static void RunFramesWhile(System.Func<bool> condition)
    {
        for (int i = 0; i < 200 && condition(); i++)
        {
            UnityEngine.FrameLoop.RunFrame();
        }
    }
}
