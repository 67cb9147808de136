using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The collections through the project's own code: a story's get step (FsmGetCollection) shows the
// piece in UIGetCollection, whose button flies it to the HUD's mission button and then adds it to
// CollectionManager (ids and sprites in Resources/Config/Collection.txt), which saves it; the
// mission window's collection board (UIMissionCollectionBoard) shows the pieces two a spread.
[Collection("Engine")]
public class CollectionTests
{
    [Fact]
    public void APieceGotInAStoryIsSavedAndReadBackAfterAReload()
    {
        StartCollections();
        try
        {
            FsmGetCollection get = GetStep(2);
            get.OnEnter();

            UIGetCollection window = UIWindowManager.Singleton.GetUIWindow<UIGetCollection>();
            Assert.True(window.Visible);
            Assert.Equal("Collection2", window.GetChildComponent<UISprite>("CollectionImg").spriteName);
            Assert.Equal(Localization.Get("CollectionName2"), window.GetChildComponent<UILabel>("Title").text);
            Assert.False(SingletonClass<CollectionManager>.Singleton.HasAnyCollection());

            window.GetChildComponent<UIButton>("GetBtn").OnClick();
            RunFrames(120);

            Assert.True(get.Finished);
            Assert.False(window.Visible);
            Assert.Equal(new[] { 2 }, SingletonClass<CollectionManager>.Singleton.GetCollectionIds());
            // The copy that the cloud sync uploads.
            Assert.Equal("2", LocalUser.Current.CollectionCollected_Server);

            PlayerPrefs.Reload();
            CollectionManager reloaded = new CollectionManager();
            Assert.Equal(new[] { 2 }, reloaded.GetCollectionIds());
            Assert.Equal("Collection2", reloaded.GetCollectionDatas()[0].spriteName);
            Assert.Equal(3, reloaded.TotalNum);
        }
        finally
        {
            GameTestState.End();
        }
    }

    [Fact]
    public void TheSharedWindowGivesASecondPieceInTheSameSession()
    {
        StartCollections();
        try
        {
            UIGetCollection window = UIWindowManager.Singleton.GetUIWindow<UIGetCollection>();
            FsmGetCollection first = GetStep(1);
            first.OnEnter();
            window.GetChildComponent<UIButton>("GetBtn").OnClick();
            RunFrames(120);
            Assert.True(first.Finished);

            // The next story's piece comes in the same window; its button takes it again.
            FsmGetCollection second = GetStep(3);
            second.OnEnter();
            Assert.Equal("Collection3", window.GetChildComponent<UISprite>("CollectionImg").spriteName);
            window.GetChildComponent<UIButton>("GetBtn").OnClick();
            RunFrames(120);

            Assert.True(second.Finished);
            Assert.False(window.Visible);
            Assert.Equal(new[] { 1, 3 }, SingletonClass<CollectionManager>.Singleton.GetCollectionIds());
        }
        finally
        {
            GameTestState.End();
        }
    }

    [Fact]
    public void AFastStoryGrantsThePieceWithoutTheWindow()
    {
        StartCollections();
        try
        {
            SingletonClass<StoryManager>.Singleton.FastStory = true;
            FsmGetCollection get = GetStep(1);
            get.OnEnter();

            Assert.True(get.Finished);
            Assert.False(UIWindowManager.Singleton.IsVisible<UIGetCollection>());
            Assert.Equal(new[] { 1 }, new CollectionManager().GetCollectionIds());
        }
        finally
        {
            GameTestState.End();
        }
    }

    [Fact]
    public void TheServersPiecesJoinTheLocalOnesAndALogOutClearsThem()
    {
        StartCollections();
        try
        {
            CollectionManager collections = SingletonClass<CollectionManager>.Singleton;
            collections.AddCollection(1);

            // As UISocialLoginConnect syncs after a log-in: the server had 3 and 1.
            LocalUser.Current.CollectionCollected_Server = "3,1";
            bool changed = false;
            collections.SyncDataFromServer(ref changed);
            Assert.True(changed);
            Assert.Equal(new[] { 1, 3 }, collections.GetCollectionIds());
            Assert.Equal(new[] { 1, 3 }, new CollectionManager().GetCollectionIds());

            // Nothing new: the flag that the other syncs share is left as it was.
            LocalUser.Current.CollectionCollected_Server = "3";
            changed = false;
            collections.SyncDataFromServer(ref changed);
            Assert.False(changed);
            Assert.Equal(new[] { 1, 3 }, collections.GetCollectionIds());

            // Logged out: nothing owned, nothing saved.
            collections.ClearData();
            Assert.False(collections.HasAnyCollection());
            Assert.False(new CollectionManager().HasAnyCollection());
        }
        finally
        {
            GameTestState.End();
        }
    }

    [Fact]
    public void TheBoardShowsThePiecesTwoASpreadAndTurnsItsPages()
    {
        StartCollections();
        try
        {
            Transform trans = ((GameObject)Object.Instantiate(Resources.Load("UIPrefab/UIMission"))).transform.Find("CollectionBoard");
            UIMissionCollectionBoard board = new UIMissionCollectionBoard(trans);
            GameObject page1 = trans.Find("Page1").gameObject;
            GameObject page2 = trans.Find("Page2").gameObject;
            GameObject left = trans.Find("LeftBtn").gameObject;
            GameObject right = trans.Find("RightBtn").gameObject;

            // Nothing collected: both halves and both arrows hidden.
            board.Reset();
            board.Refresh();
            Assert.False(page1.activeSelf);
            Assert.False(page2.activeSelf);
            Assert.False(left.activeSelf);
            Assert.False(right.activeSelf);

            SingletonClass<CollectionManager>.Singleton.AddCollection(2);
            SingletonClass<CollectionManager>.Singleton.AddCollection(1);
            SingletonClass<CollectionManager>.Singleton.AddCollection(3);
            board.Reset();
            board.Refresh();
            Assert.True(page1.activeSelf);
            Assert.True(page2.activeSelf);
            Assert.Equal("Collection2", page1.transform.FindChild<UISprite>("CollectionImg").spriteName);
            Assert.Equal("Collection1", page2.transform.FindChild<UISprite>("CollectionImg").spriteName);
            Assert.Equal(Localization.Get("CollectionDesc1"), page2.transform.FindChild<UILabel>("Desc").text);
            Assert.False(left.activeSelf);
            Assert.True(right.activeSelf);

            // The last spread holds the third piece alone.
            right.GetComponent<UIButton>().OnClick();
            Assert.True(page1.activeSelf);
            Assert.Equal("Collection3", page1.transform.FindChild<UISprite>("CollectionImg").spriteName);
            Assert.False(page2.activeSelf);
            Assert.True(left.activeSelf);
            Assert.False(right.activeSelf);

            left.GetComponent<UIButton>().OnClick();
            Assert.Equal("Collection2", page1.transform.FindChild<UISprite>("CollectionImg").spriteName);
            Assert.True(page2.activeSelf);
            Assert.False(left.activeSelf);
        }
        finally
        {
            GameTestState.End();
        }
    }

    // A story start: the saved keys gone, the UI roots and the HUD, the game's settings.
    private static void StartCollections()
    {
        GameTestState.StartFresh();
        new UIWindowManager();
        GameTestState.StartSettings();

        // The fly effect's prefab: an image that tweens from the piece to the mission button.
        GameObject fly = Resources.Load<GameObject>("Effects/GetCollection");
        FlyImage image = fly.GetComponent<FlyImage>();
        image.sprite = fly.GetComponent<UISprite>();
        image.tp = fly.GetComponent<TweenPosition>();
        image.tp.duration = 0.5f;
        image.otherTrans = new Transform[0];
    }

    private static FsmGetCollection GetStep(int id)
    {
        FsmGetCollection get = new FsmGetCollection();
        get.id = new FsmInt();
        get.id.Value = id;
        return get;
    }

    // As BaseApplication moves the game's clock with the frames.
    private static void RunFrames(int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            FrameLoop.RunFrame();
            Timer.s_currentTime += Time.deltaTime;
            Timer.Update();
        }
    }
}
