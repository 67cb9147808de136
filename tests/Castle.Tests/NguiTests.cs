using System;
using UnityEngine;
using Xunit;

// NGUI stand-in, through the game's own code: texts follow Localization.language, and a tween of
// FsmUI.ScreenDark plays to its end, frame by frame, and runs the game's callback.
[Collection("Engine")]
public class NguiTests
{
    [Fact]
    public void CountdownTextFollowsTheLanguage()
    {
        FrameLoop.Reset();
        string before = Localization.language;
        try
        {
            TimeSpan span = new TimeSpan(2, 3, 4, 0);

            Localization.language = "English";
            Assert.Equal("2d 3h 4min", StringHelper.GetTimeCountDownString(span));

            Localization.language = "German";
            Assert.Equal("2T 3Std. 4Min.", StringHelper.GetTimeCountDownString(span));

            Localization.language = "Chinese";
            Assert.Equal("2天3小时4分钟", StringHelper.GetTimeCountDownString(span));
        }
        finally
        {
            Localization.language = before;
        }
    }

    [Fact]
    public void ScreenDarkShowsItsTextWhenTheFadeInEnds()
    {
        FrameLoop.Reset();
        string before = Localization.language;
        try
        {
            Localization.language = "French";
            new UIWindowManager();

            // The prefab's parts, as ScreenDark looks them up.
            GameObject root = new GameObject("ScreenDark");
            GameObject darkBG = Child(root, "DarkBG");
            UISprite darkSprite = darkBG.AddComponent<UISprite>();
            TweenAlpha fade = darkBG.AddComponent<TweenAlpha>();
            fade.from = 0f;
            fade.to = 1f;
            fade.duration = 0.5f;
            UILabel label = Child(root, "Content").AddComponent<UILabel>();
            GameObject line = Child(root, "Decoration");

            FsmUI.ScreenDark screen = root.AddComponent<FsmUI.ScreenDark>();
            screen.content = "StageClearTip";

            FrameLoop.RunFrame();
            Assert.Equal(string.Empty, label.text);
            Assert.False(line.activeSelf);
            Assert.True(fade.enabled);

            for (int i = 0; i < 200 && fade.enabled; i++)
            {
                FrameLoop.RunFrame();
            }

            Assert.False(fade.enabled);
            Assert.Equal(1f, darkSprite.alpha);
            Assert.Equal("Vous avez terminé tous les niveaux. De nouveaux arrivent bientôt !", label.text);
            Assert.True(line.activeSelf);
        }
        finally
        {
            Localization.language = before;
        }
    }

    static GameObject Child(GameObject parent, string name)
    {
        GameObject go = new GameObject(name);
        go.transform.parent = parent.transform;
        return go;
    }
}
