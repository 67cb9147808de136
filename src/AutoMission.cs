/*
 * Drives missions forward on its own once started. StartAuto reads a target chapter and major
 * progress from two input fields and turns on fast story playback. While no story is playing,
 * Update then runs about once per second and acts on whichever mission, speed-up or reward window
 * is visible. It raises the user's star count to each current mission's requirement before trying
 * the mission, adds coins when a speed-up fails, closes reward pop-ups and reopens the mission
 * window. It stops when the mission manager's chapter passes the target chapter, or equals it with
 * major progress at or past the target.
 */
using UnityEngine;

public class AutoMission : MonoBehaviour
{
    public UIInput chapterInput;
    public UIInput majorInput;

    private float time = 0;
    private bool excuting = false;

    private int chapter;
    private int major;
    
    public void Close()
    {
        Destroy(gameObject);
    }

    public void StartAuto()
    {
        SingletonClass<StoryManager>.Singleton.FastStory = true;
        excuting = true;

        chapter = int.Parse(chapterInput.value);
        major = int.Parse(majorInput.value);
    }

    void Update()
    {
        if (!excuting)
            return;
        // Frame time builds up so the body runs at most once per second; any remainder past 1 is
        // dropped when time resets, so 1.02 becomes 0.
        time += Time.deltaTime;
        if (time < 1f)
            return;
        time = 0;

        if (!string.IsNullOrEmpty(SingletonClass<StoryManager>.Singleton.CurrentStory))
            return;

        UIMission mission = UIWindowManager.Singleton.GetUIWindowIfExist<UIMission>();
        if (mission != null && mission.Visible)
        {
            CastleMissionManager.Mission[] list = SingletonClass<CastleMissionManager>.Singleton.CurrentMissions;
            for(int i=0; i<list.Length; ++i)
            {
                if (SingletonClass<UserData>.Singleton.Star < list[i].star)
                {
                    SingletonClass<UserData>.Singleton.Star = list[i].star;
                }
            }

            // Stepping stops as soon as TestExecuteMission returns false, whatever the chapter
            // target checked below.
            excuting = mission.TestExecuteMission();
        }

        UIBuildingUncount uncout = UIWindowManager.Singleton.GetUIWindowIfExist<UIBuildingUncount>();
        if(uncout != null && uncout.Visible)
        {
            if (!uncout.TestSpeedUp())
            {
                PaymentManager.GetInstance().AddCoins(1000, true);
            }
        }

        UIGetReward reward = UIWindowManager.Singleton.GetUIWindowIfExist<UIGetReward>();
        if (reward != null && reward.Visible)
        {
            LoginState.Instance.ClosePopUpWindow(true, true);
        }

        if((mission == null || (mission != null && !mission.Visible)) && (uncout == null || (uncout != null && !uncout.Visible)) &&
            (reward == null || (reward != null && !reward.Visible)))
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
        }

        if(mission != null && uncout == null)
        {
            LoginState.Instance.PopUpWindow(UIWindowManager.Singleton.GetUIWindow<UIMission>());
        }

        // Example with target chapter 2 and major 5: chapter 3 stops, chapter 2 with progress 5 or
        // more stops, and chapter 1 keeps going.
        if (SingletonClass<CastleMissionManager>.Singleton.CurrentChapter > chapter)
        {
            excuting = false;
        }
        else if (SingletonClass<CastleMissionManager>.Singleton.CurrentChapter == chapter)
        {
            if (SingletonClass<CastleMissionManager>.Singleton.MajorProgress >= major)
            {
                excuting = false;
            }
        }
    }
	
}
