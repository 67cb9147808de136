using System;
using UnityEngine;
using Xunit;

// The castle missions through the project's own code: CastleMissionManager with the missions of
// Resources/Config/Mission.txt and the steps of MissionStep.txt, carried out from the mission
// window (UIMission and its mission board), their stories started by StoryManager and ended as the
// story graph's last action ends them (StoryManager.NotifyStoryFinish), which saves the progress.
// Chapter 2 holds one mission of each kind: 1-2 a step mission (three steps of one star), 2-2 a
// mission opened by 2-1 with a cooldown of 60 s, 3-2 a quiz (Config/QA2-3-2), and the last, 6-1, a
// memory page (Config/Memory.txt).
[Collection("Engine")]
public class MissionTests
{
    [Fact]
    public void AMissionCarriedOutFromTheMissionWindowAdvancesTheProgressWhichIsSavedAtTheStorysEnd()
    {
        StartCastle(1, 1);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            SingletonClass<UserData>.Singleton.Star = 3;
            Assert.Equal(new[] { 101 }, Ids(missions.CurrentMissions));

            UIMission window = MissionWindow();
            LoginState.Instance.PopUpWindow(window);
            Transform items = window.mUIObject.transform.Find("MissionBoard/ItemList");
            UIButton item = FindActiveItem(items);
            Assert.Equal("1", item.transform.Find("StarNum").GetComponent<UILabel>().text);
            Assert.Equal("0%", window.mUIObject.transform.Find("MissionBoard/Progress").GetComponent<UILabel>().text);

            item.OnClick();

            // Paid, and its story plays; the next group's mission is on offer.
            Assert.Equal(2, SingletonClass<UserData>.Singleton.Star);
            Assert.Equal("1-1-1", SingletonClass<StoryManager>.Singleton.CurrentStory);
            Assert.False(window.Visible);
            Assert.Equal(2, missions.MajorProgress);
            Assert.Equal(new[] { 201 }, Ids(missions.CurrentMissions));
            Assert.Equal(0.2f, missions.ChapterProgress, 3);
            // Saved when the story has ended.
            Assert.Equal(1, DB.GetInt("CastleMissionMajorProgress"));

            SingletonClass<StoryManager>.Singleton.NotifyStoryFinish();

            Assert.Contains(101, UIMissionMissionBoard.finishedMissions);
            Assert.Equal(2, DB.GetInt("CastleMissionMajorProgress"));
            Assert.Equal(1002, DB.GetInt("ServerMissionProgress"));
            CastleMissionManager reloaded = new CastleMissionManager();
            Assert.Equal(1, reloaded.CurrentChapter);
            Assert.Equal(2, reloaded.MajorProgress);
            Assert.Equal(new[] { 201 }, Ids(reloaded.CurrentMissions));
            Assert.True(reloaded.IsMissionFinished(101));
            Assert.Equal(2, new UserData().Star);
        }
        finally
        {
            EndCastle();
        }
    }

    [Fact]
    public void AStepMissionTakesItsStarsAndAStoryEachStepAndEndsOnItsLastStep()
    {
        StartCastle(2, 1);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            StoryManager stories = SingletonClass<StoryManager>.Singleton;
            Assert.Equal(new[] { 101, 102 }, Ids(missions.CurrentMissions));
            SingletonClass<UserData>.Singleton.Star = 2;

            Assert.False(missions.ExecuteStepMission(2, 102));
            Assert.Equal("2-1-2S1", stories.CurrentStory);
            Assert.False(missions.ExecuteStepMission(2, 102));
            Assert.Equal("2-1-2S2", stories.CurrentStory);
            stories.NotifyStoryFinish();
            Assert.Equal(0, SingletonClass<UserData>.Singleton.Star);
            Assert.Equal(2, missions.GetStepMissionProgress(2, 102));
            Assert.Equal(new[] { 101, 102 }, Ids(missions.CurrentMissions));

            // No star left: the step is refused, nothing counted and no story.
            Assert.False(missions.ExecuteStepMission(2, 102));
            Assert.Equal(2, missions.GetStepMissionProgress(2, 102));
            Assert.True(string.IsNullOrEmpty(stories.CurrentStory));

            // The steps done are saved and read back on the next start.
            GameTestState.Reset<CastleMissionManager>();
            missions = SingletonClass<CastleMissionManager>.Singleton;
            Assert.Equal(2, missions.GetStepMissionProgress(2, 102));

            // The third and last step finishes it.
            SingletonClass<UserData>.Singleton.Star = 1;
            Assert.True(missions.ExecuteStepMission(2, 102));
            Assert.Equal("2-1-2S3", stories.CurrentStory);
            Assert.True(missions.IsMissionFinished(102));
            Assert.Equal(new[] { 101 }, Ids(missions.CurrentMissions));
            Assert.Equal(0, missions.GetStepMissionProgress(2, 102));
            stories.NotifyStoryFinish();
            Assert.False(DB.HasKey("CastleMissionStep"));
        }
        finally
        {
            EndCastle();
        }
    }

    [Fact]
    public void ATimedMissionOpensAfterTheOneBeforeItAndIsFinishedOnlyOnceItsCooldownHasRunOut()
    {
        StartCastle(2, 2);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            StoryManager stories = SingletonClass<StoryManager>.Singleton;
            SingletonClass<UserData>.Singleton.Star = 4;
            // 2-2 waits for 2-1.
            Assert.Equal(new[] { 201 }, Ids(missions.CurrentMissions));
            Assert.False(missions.FinishMission(202));

            Assert.True(missions.FinishMission(201));
            stories.NotifyStoryFinish();
            Assert.Equal(new[] { 202 }, Ids(missions.CurrentMissions));

            // Paid, its story plays, and the cooldown starts: it stays on offer, unfinished.
            Assert.True(missions.FinishMission(202));
            Assert.Equal(0, SingletonClass<UserData>.Singleton.Star);
            Assert.Equal("2-2-2", stories.CurrentStory);
            stories.NotifyStoryFinish();
            Assert.True(missions.IsMissionUnlocking(202));
            Assert.False(missions.IsMissionFinished(202));
            Assert.Equal(new[] { 202 }, Ids(missions.CurrentMissions));
            missions.Update();
            Assert.True(missions.IsMissionUnlocking(202));
            Assert.False(missions.IsMissionUnlocked(202));

            // Started again at once, the cooldown still runs.
            GameTestState.Reset<CastleMissionManager>();
            missions = SingletonClass<CastleMissionManager>.Singleton;
            Assert.True(missions.IsMissionUnlocking(202));

            // Started again a minute later, it has run out.
            string[] saved = DB.GetString("CastleMissionUnlockingData").Split(',');
            Assert.Equal("2", saved[0]);
            Assert.Equal("202", saved[1]);
            DB.SetString("CastleMissionUnlockingData", "2,202," + DateTime.Parse(saved[2]).AddSeconds(-61));
            GameTestState.Reset<CastleMissionManager>();
            missions = SingletonClass<CastleMissionManager>.Singleton;
            Assert.False(missions.IsMissionUnlocking(202));
            Assert.True(missions.IsMissionUnlocked(202));

            missions.FinishTimedMission(202);
            Assert.Equal("2-2-2F", stories.CurrentStory);
            stories.NotifyStoryFinish();
            Assert.Equal(3, missions.MajorProgress);
            Assert.False(missions.IsMissionUnlocked(202));
            Assert.Equal(string.Empty, DB.GetString("CastleMissionUnlockingData"));
            Assert.Equal(3, DB.GetInt("CastleMissionMajorProgress"));
        }
        finally
        {
            EndCastle();
        }
    }

    [Fact]
    public void AQuizCostsItsStarsForAWrongAnswerWhichStaysMarkedAndTheRightAnswerFinishesTheMission()
    {
        StartCastle(2, 3);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            SingletonClass<UserData>.Singleton.Star = 2;
            Assert.Equal(new[] { 301, 302 }, Ids(missions.CurrentMissions));
            UIMission window = MissionWindow();

            UIMissionSelect quiz = OpenQuiz(window, missions);
            Transform answers = quiz.mUIObject.transform.Find("Answer/3A");
            Assert.True(answers.gameObject.activeSelf);
            Assert.Equal(Localization.Get("MissionSelectAnswer2-3-2-1"), answers.GetChild(0).Find("Content").GetComponent<UILabel>().text);

            // The first answer is wrong (Config/QA2-3-2: the second is right).
            answers.GetChild(0).Find("SelBtn").GetComponent<UIButton>().OnClick();
            Assert.Equal(1, SingletonClass<UserData>.Singleton.Star);
            Assert.Equal("2-3-2A1", SingletonClass<StoryManager>.Singleton.CurrentStory);
            Assert.True(UIMissionMissionBoard.missionSelectWrong);
            Assert.False(missions.IsMissionFinished(302));
            Assert.Equal("302,0", DB.GetString("SelectMission"));
            SingletonClass<StoryManager>.Singleton.NotifyStoryFinish();

            // Asked again (after a restart), the wrong answer is shown as wrong and cannot be picked.
            GameTestState.Reset<SelectMission>();
            quiz = OpenQuiz(window, missions);
            answers = quiz.mUIObject.transform.Find("Answer/3A");
            Assert.True(answers.GetChild(0).Find("WrongBG").gameObject.activeSelf);
            Assert.False(answers.GetChild(0).Find("SelBtn").gameObject.activeSelf);
            Assert.True(answers.GetChild(1).Find("SelBtn").gameObject.activeSelf);

            answers.GetChild(1).Find("SelBtn").GetComponent<UIButton>().OnClick();
            Assert.Equal(0, SingletonClass<UserData>.Singleton.Star);
            Assert.True(missions.IsMissionFinished(302));
            Assert.Contains(302, UIMissionMissionBoard.finishedMissions);
            Assert.Equal("2-3-2A2", SingletonClass<StoryManager>.Singleton.CurrentStory);
            Assert.False(DB.HasKey("SelectMission"));
            Assert.Equal(new[] { 301 }, Ids(missions.CurrentMissions));
        }
        finally
        {
            EndCastle();
        }
    }

    [Fact]
    public void AMemoryPageIsFinishedWhenItsBuildingIsChangedFromTheStyleFirstSeenAndItsMissionWithIt()
    {
        StartCastle(2, 6);
        // The memory tutorial has been seen.
        DB.SetInt("MemoryMissionFtue", 1);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            BuildingManager buildings = SingletonClass<BuildingManager>.Singleton;
            MemoryMission memory = SingletonClass<MemoryMission>.Singleton;
            // The buildings of the page, each in its first style.
            buildings.ChangeBuilding(3, 0);
            buildings.ChangeBuilding(2, 0);
            buildings.ChangeBuilding(4, 0);
            Assert.True(memory.IsUnlocked());
            Assert.Equal(new[] { 601 }, Ids(missions.CurrentMissions));

            UIMission window = MissionWindow();
            LoginState.Instance.PopUpWindow(window);
            ClickMission(window, 601);
            Assert.True(window.mUIObject.transform.Find("MemoryBoard").gameObject.activeSelf);
            // The styles first seen are the page's answers; nothing changed yet.
            Assert.Equal(new[] { 1, 1, 1 }, DB.GetIntArray("FirstMemoryMission"));
            Assert.False(memory.IsFinished(0));
            Assert.False(missions.IsMissionFinished(601));
            Assert.True(string.IsNullOrEmpty(SingletonClass<StoryManager>.Singleton.CurrentStory));

            // The fountain changed to its second style, the board shown again.
            buildings.ChangeBuilding(2, 1);
            window.OpenMemoryBoard(missions.GetMission(2, 601));

            Assert.True(memory.IsFinished(0));
            Assert.Equal("2-6-1", SingletonClass<StoryManager>.Singleton.CurrentStory);
            // It was the chapter's last mission.
            Assert.Equal(3, missions.CurrentChapter);
            Assert.Null(missions.CurrentMissions);
            SingletonClass<StoryManager>.Singleton.NotifyStoryFinish();
            Assert.Contains(601, UIMissionMissionBoard.finishedMissions);
            Assert.True(UIWindowManager.Singleton.IsVisible<UIGetReward>());

            // Read back on the next start.
            GameTestState.Reset<CastleMissionManager>();
            GameTestState.Reset<MemoryMission>();
            Assert.Equal(3, SingletonClass<CastleMissionManager>.Singleton.CurrentChapter);
            Assert.True(SingletonClass<MemoryMission>.Singleton.IsFinished(0));
        }
        finally
        {
            EndCastle();
        }
    }

    [Fact]
    public void TheCloudsProgressIsTakenOnlyWhenAheadAndItsFinishedMissionsAndStepsAreMergedIn()
    {
        StartCastle(1, 2);
        try
        {
            CastleMissionManager missions = SingletonClass<CastleMissionManager>.Singleton;
            // Packed as chapter * 1000 + group.
            bool changed = false;
            LocalUser.Current.CastleMissionProgress = 1001;
            missions.SyncDataFromServer(ref changed);
            Assert.False(changed);
            Assert.Equal(1, missions.CurrentChapter);
            Assert.Equal(2, missions.MajorProgress);

            // Played further on another device: chapter 2, group 3, where the quiz 3-2 is done and
            // two of the three steps of 1-2 (kept as chapter * 10000 + id).
            LocalUser.Current.CastleMissionProgress = 2003;
            LocalUser.Current.CastleMissionFinished_Server = "302";
            LocalUser.Current.CastleMissionStep_Server = "20102,2";
            missions.SyncDataFromServer(ref changed);

            Assert.True(changed);
            Assert.Equal(2, missions.CurrentChapter);
            Assert.Equal(3, missions.MajorProgress);
            Assert.Equal(new[] { 301 }, Ids(missions.CurrentMissions));
            Assert.Equal(2, missions.GetStepMissionProgress(2, 102));
            CastleMissionManager reloaded = new CastleMissionManager();
            Assert.Equal(2, reloaded.CurrentChapter);
            Assert.Equal(3, reloaded.MajorProgress);
            Assert.True(reloaded.IsMissionFinished(302));
            Assert.Equal(2, reloaded.GetStepMissionProgress(2, 102));

            // A step count behind the local one is not taken.
            changed = false;
            LocalUser.Current.CastleMissionStep_Server = "20102,1";
            missions.SyncDataFromServer(ref changed);
            Assert.False(changed);
            Assert.Equal(2, missions.GetStepMissionProgress(2, 102));
        }
        finally
        {
            EndCastle();
        }
    }

    private static UIMissionSelect OpenQuiz(UIMission window, CastleMissionManager missions)
    {
        LoginState.Instance.PopUpWindow(window);
        ClickMission(window, 302);
        UIMissionSelect quiz = UIWindowManager.Singleton.GetUIWindow<UIMissionSelect>();
        Assert.True(quiz.Visible);
        return quiz;
    }

    // Clicks the mission board's item of that mission.
    private static void ClickMission(UIMission window, int id)
    {
        CastleMissionManager.Mission[] current = SingletonClass<CastleMissionManager>.Singleton.CurrentMissions;
        Transform items = window.mUIObject.transform.Find("MissionBoard/ItemList");
        int index = Array.FindIndex(current, m => m.id == id);
        int seen = 0;
        for (int i = 0; i < items.childCount; i++)
        {
            UIButton button = items.GetChild(i).GetComponent<UIButton>();
            if (items.GetChild(i).gameObject.activeSelf && button != null)
            {
                if (seen == index)
                {
                    button.OnClick();
                    return;
                }
                seen++;
            }
        }
        Assert.Fail("no item for mission " + id);
    }

    // The mission window; its prefab has three tab strips (missions, collection, memory) of three
    // buttons each.
    private static UIMission MissionWindow()
    {
        GameObject prefab = (GameObject)Resources.Load("UIPrefab/UIMission");
        Transform tabs = prefab.transform.Find("Tab");
        for (int i = 0; i < 3; i++)
        {
            tabs.GetChild(i).GetChild(2);
        }
        return UIWindowManager.Singleton.GetUIWindow<UIMission>();
    }

    private static UIButton FindActiveItem(Transform items)
    {
        for (int i = 0; i < items.childCount; i++)
        {
            Transform child = items.GetChild(i);
            if (child.gameObject.activeSelf && child.GetComponent<UIButton>() != null)
            {
                return child.GetComponent<UIButton>();
            }
        }
        return null;
    }

    private static int[] Ids(CastleMissionManager.Mission[] missions)
    {
        int[] ids = new int[missions.Length];
        for (int i = 0; i < missions.Length; i++)
        {
            ids[i] = missions[i].id;
        }
        Array.Sort(ids);
        return ids;
    }

    // The castle on a saved chapter and group: the settings objects, the HUD under the UI root, the
    // map's main role (a story takes it), the login state that pops the windows up, and the cloud
    // login that the save's upload goes through (nobody is signed in).
    private static void StartCastle(int chapter, int major)
    {
        UIMissionMissionBoard.finishedMissions.Clear();
        UIMissionMissionBoard.missionSelectWrong = false;
        GameTestState.StartCastle();
        DB.SetInt("CastleMissionChapter", chapter);
        DB.SetInt("CastleMissionMajorProgress", major);
        new CloudStore();
        CloudLoginManager.Instance = null;
        new CloudLoginManager();
        GameTestState.StartLoginState();
        // The message box's shared window is this manager's.
        UIWindowManager.Singleton.CreateWindow<UIMessageBox>();
        MapGlobal.MapTerrain = new GameObject("MapTerrain").transform;
        GameTestState.AddMainRole();
    }

    private static void EndCastle()
    {
        GameTestState.EndLoginState();
        GameTestState.End();
        UIMissionMissionBoard.finishedMissions.Clear();
        UIMissionMissionBoard.missionSelectWrong = false;
        CloudLoginManager.Instance = null;
    }
}
