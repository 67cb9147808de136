using System.Collections.Generic;
using UnityEngine;
using Xunit;

// The tutorial through the project's own code: FtueManager loads the tutorials (Resources/Config/
// Ftue.txt; stage 1's game tutorial says a word, then has the player swap (0,3) with (1,3)), the game
// state picks the stage's one, the board starts it when play begins (BlockAreaGameMain.CheckFTUE),
// UIFTUENew shows its steps and lets only the tutorial's move through, and the finished tutorial is
// saved as done.
[Collection("Engine")]
public class TutorialTests
{
    [Fact]
    public void StageOnesTutorialShowsItsStepsTakesItsMoveAndIsSavedAsDone()
    {
        GameLogic game = StartStage(1);
        try
        {
            UIFTUENew ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            // As UIStageTarget does when the stage's banner has gone.
            game.SetGameFlow(TGameFlow.EGameState_Playing);
            game.CheckFTUE();

            Assert.True(ftue.Visible);
            Assert.True(game.IsFtueState());
            Assert.Equal(Localization.Get("Ftue1_1"), ftue.GetChildComponent<UILabel>("DialogText").text);

            ftue.GetChildComponent<UIButton>("Mask").OnClick();
            Assert.Equal(Localization.Get("Ftue1_2"), ftue.GetChildComponent<UILabel>("DialogText").text);

            Assert.True(game.MoveBlockPair(new Position(0, 3), new Position(1, 3)));
            Play(game, 200);

            Assert.False(ftue.Visible);
            Assert.Equal(TGameFlow.EGameState_Playing, game.GetGameFlow());
            Assert.Equal(19, game.PlayingStageData.StepLimit);

            // Saved as done: on the next start stage 1 has no tutorial.
            PlayerPrefs.Reload();
            FtueManager.Instance = null;
            new FtueManager();
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
            Assert.Null(FtueManager.Instance.CurrentFtue);
        }
        finally
        {
            EndStage(game);
        }
    }

    [Fact]
    public void WhileTheTutorialShowsOnlyItsOwnMoveGoesThrough()
    {
        GameLogic game = StartStage(1);
        try
        {
            UIFTUENew ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            game.SetGameFlow(TGameFlow.EGameState_Playing);
            game.CheckFTUE();
            Position from = new Position(0, 3);
            Position to = new Position(1, 3);

            // The first step only speaks.
            Assert.False(game.MoveBlockPair(from, to));

            ftue.GetChildComponent<UIButton>("Mask").OnClick();
            // Another move that makes a line (4 4 4 in row 2), and the same pair swapped from the
            // other side, are refused; a tap does not skip the move step.
            Assert.False(game.MoveBlockPair(new Position(5, 2), new Position(4, 2)));
            Assert.False(game.MoveBlockPair(to, from));
            ftue.GetChildComponent<UIButton>("Mask").OnClick();
            Assert.Equal(Localization.Get("Ftue1_2"), ftue.GetChildComponent<UILabel>("DialogText").text);
            Assert.Equal(20, game.PlayingStageData.StepLimit);

            Assert.True(game.MoveBlockPair(from, to));
            // While the board settles the tutorial holds: nothing else moves.
            Assert.True(ftue.Visible);
            Assert.False(game.MoveBlockPair(new Position(5, 2), new Position(4, 2)));
        }
        finally
        {
            EndStage(game);
        }
    }

    [Fact]
    public void ATutorialOfAStagePassedIsNotShownUnlessTheDeveloperSwitchIsOn()
    {
        StartTutorials();
        try
        {
            // A player who has stage 2 open when the tutorials load.
            LocalUser.Current.StageAvailableCount = 2;
            new FtueManager();
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
            Assert.True(FtueManager.Instance.CurrentFtue.finished);
            Assert.False(FtueManager.Instance.HasFtue());

            // Done and saved (as the cloud download marks it): the developer switch still shows it.
            FtueManager.Instance = null;
            LocalUser.Current.StageAvailableCount = 1;
            new FtueManager();
            FtueManager.Instance.SetFtueFinishedStage(FtueType.Game, 1);
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
            Assert.Null(FtueManager.Instance.CurrentFtue);
            GlobalVars.UseFTUE = true;
            FtueManager.Instance.LoadStageFtue(FtueType.Game);
            Assert.Equal(1, FtueManager.Instance.CurrentFtue.triggerStage);
            Assert.True(FtueManager.Instance.HasFtue());
        }
        finally
        {
            GlobalVars.UseFTUE = false;
            EndTutorials();
        }
    }

    [Fact]
    public void AMapTutorialOnAPopUpWindowWaitsForThePressOfTheButtonItPointsAt()
    {
        StartTutorials();
        try
        {
            new FtueManager();
            new UIWindowManager();
            GameEnviroment.Instance.OpenDevModeOnMobile = true;
            GlobalVars.Ads = new AndroidAdapter();
            new CapsConfig();
            // A map tutorial of stage 1 on a window of the map: first it points at the window's
            // confirm button, then it speaks.
            FtueProgress tutorial = new FtueProgress();
            tutorial.triggerStage = 1;
            tutorial.ftueType = FtueType.Map;
            tutorial.ftueItems = new List<FtueItem>();
            tutorial.ftueItems.Add(WindowStep("UIFtueTestWindow", 0, "ConfirmBtn"));
            tutorial.ftueItems.Add(WindowStep("UIFtueTestWindow", 1, null));
            FtueManager.Instance.FtueMap["1_1"] = tutorial;
            GlobalVars.CurStageNum = 1;
            // As LoginState.DoInitState picks it.
            FtueManager.Instance.LoadStageFtue(FtueType.Map);

            UIWindow window = UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFtueTestWindow");
            GameObject confirm = window.GetChildComponent<Transform>("ConfirmBtn").gameObject;
            new LoginState().PopUpWindow(window);

            UIFTUENew ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
            Assert.True(ftue.Visible);
            // The mask that kept the window from taps while it came in is gone.
            Assert.False(UIWindowManager.Singleton.CreateWindow<UIWindow>("UIFTUEMask").Visible);
            UIButton mask = ftue.GetChildComponent<UIButton>("Mask");
            mask.OnClick();
            Assert.True(ftue.Visible);

            // NGUI sends the press to the button's components.
            confirm.SendMessage("OnClick");
            Assert.True(ftue.Visible);
            Assert.Equal(0, FtueManager.Instance.GetFtueFinishedStage(FtueType.Map));
            // The button's step is over: another press does not end the next one, a tap does.
            confirm.SendMessage("OnClick");
            Assert.True(ftue.Visible);
            mask.OnClick();

            Assert.False(ftue.Visible);
            Assert.Equal(1, FtueManager.Instance.GetFtueFinishedStage(FtueType.Map));
        }
        finally
        {
            EndTutorials();
        }
    }

    private static FtueItem WindowStep(string window, int order, string pointTo)
    {
        FtueItem item = new FtueItem();
        item.triggerWindow = window;
        item.windowAction = (int)FtueItem.PopupWindowTriggerType.open;
        item.orderIndex = order;
        item.dialog = "Ftue1_1";
        item.pointToGameObject = pointTo;
        return item;
    }

    // Nothing saved, nothing loaded: a new player with stage 1 open.
    private static void StartTutorials()
    {
        GameTestState.StartFresh();
        LocalUser.Current.StageAvailableCount = 1;
        GameEnviroment.Instance = new GameObject("GameEnviroment").AddComponent<GameEnviroment>();
        GameEnviroment.Instance.EnableAsyncOperation = false;
        FtueManager.Instance = null;
        GlobalVars.CurStageNum = 1;
    }

    private static void EndTutorials()
    {
        FtueManager.Instance = null;
        GameTestState.End();
    }

    private static CastleApplication s_app;

    // A new player (stage 1 open, no tutorial done) enters the stage: the loaded tutorials, the game
    // area and its board, and the game state's start.
    private static GameLogic StartStage(int stage)
    {
        StartTutorials();
        typeof(GameLogic).GetProperty("Singleton").SetValue(null, null);
        new CapsConfig();
        CapsConfig.Instance.LoadItems();
        new GameUserItemManager();
        GlobalVars.Ads = new TestAdsAdapter();
        if (CastleApplication.Singleton == null)
        {
            // Only its screen size is read on the board (UIGameBackground); the launcher is not run.
            s_app = GameTestState.NewApp();
            GameTestState.AppSingleton.SetValue(null, s_app);
        }
        new FtueManager();

        new UIWindowManager();
        return GameTestState.EnterStage(stage);
    }

    private static void EndStage(GameLogic game)
    {
        if (game != null)
        {
            game.ClearGame();
        }
        typeof(GameLogic).GetProperty("Singleton").SetValue(null, null);
        if (s_app != null && CastleApplication.Singleton == s_app)
        {
            GameTestState.AppSingleton.SetValue(null, null);
        }
        s_app = null;
        GameUserItemManager.Instance = null;
        GameState.Instance = null;
        GlobalVars.CurStageData = null;
        EndTutorials();
    }

    private static void Play(GameLogic game, int frames)
    {
        for (int i = 0; i < frames; i++)
        {
            FrameLoop.RunFrame();
            game.Update();
            game.FixedUpdate();
        }
    }
}
