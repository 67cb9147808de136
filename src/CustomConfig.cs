/*
 * Holds the game's shared static settings: some keep their inline defaults, and Init overwrites
 * others from a ConfigOperator, mostly by splitting strings on '|' into entries and on ',' into
 * values. Init also pushes values into CapsConfig and GameUtil statics, fills fixed role and cat
 * start positions, and finally loads gift packages from the "GiftPackages" text resource through
 * LoadGiftPackage. Fields filled by Init stay null or zero until it runs, so readers must come
 * after it. LoadRewards and LoadIntArray2 are the shared parsers for '|'-separated lists.
 */
using System;
using System.Collections.Generic;
using System.IO;
using UnityEngine;


public class CustomConfig
{
    #region Game Base Config

    public const float MapInitScale = 0.7f;

    public static float CreateBlockInterval = 0.23f;
    public static float DragFailedAnimTime = 0.58f;

    public static float AutoMoveDuration = 0.4f;//MapJam中Role移动
    public static readonly string EatEffect = "EatEffectColor";//颜色
    public static readonly string EatEffectExploded = "EatEffectBlack";//黑色
    /// <summary>
    /// Both stay 0 until Init reads "Add5StepStageNum" and "Add5StepTime".
    /// </summary>
    public static int Add5StepStageNum = 0;
    public static int Add5StepTime = 0;

    public static void InitVersionCode()
    {
    }

    public static int OpenQuitGameSecondConfirmStage;

    /// <summary>
    /// The most collect targets a stage has: the stage info, head and end windows hold one
    /// layout for each count from 1 to 4.
    /// </summary>
    public const int MaxStageItemTypeNum = 4;

    /// <summary>
    /// Steps run in order with int.Parse, float.Parse and Split applied directly, so a malformed or
    /// missing value throws at that step and the fields after it keep their earlier values.
    /// CapsConfig.Instance must already exist, because its VipReduceGetHeartTime is written here.
    /// </summary>
    public static void Init(ConfigOperator config)
    {
        ConfigOperator configOperator = new ConfigOperator("ActivityMissionConfig");
        configOperator.Read();

        CreateBlockInterval = config.GetFloatValue("CreateBlockInterval");
        Add5StepStageNum = config.GetIntValue("Add5StepStageNum");
        Add5StepTime = config.GetIntValue("Add5StepTime");
        OpenQuitGameSecondConfirmStage = config.GetIntValue("OpenQuitGameSecondConfirmStage");



        CapsConfig.Instance.VipReduceGetHeartTime = config.GetIntValue("VipReduceGetHeartTime");
        CapsConfig.BombEffectInterval = config.GetFloatValue("BombEffectInterval");

        BombEnergy = LoadIntArray2(config, "BombEnergy");
        BombEnergyPlus = LoadIntArray2(config, "BombEnergyPlus");
        BombEnergyExtraPlus = CapsConfig.LoadConfigArray(config, "BombEnergyExtraPlus");
        ChapterRewards = LoadRewards(config, "ChapterRewards");
        MemoryRewards = LoadRewards(config, "MemoryRewards");
        CommentStage = CapsConfig.LoadConfigArray(config, "CommentStage");
        AskHeartNotificationStage = CapsConfig.LoadConfigArray(config, "AskHeartNotificationStage");
        GameItemsUnlockLevel = CapsConfig.LoadConfigArray(config, "GameItemsUnlockLevel");
        WatchVideoCoin = config.GetIntValue("WatchVideoCoin");
        Debug.Log("MyLog: CustomConfig_Init WatchVideoCoin " + WatchVideoCoin);
        VideoRewardMaxTimes = config.GetIntValue("VideoRewardMaxTimes");

        GameUtil.BlockWidth = config.GetFloatValue("BlockWidth");
        GameUtil.BlockHeight = config.GetFloatValue("BlockHeight");

        // Every one of the 47 slots starts at 3. A config string such as "5,2|10,1" then sets slot
        // 5 to 2 and slot 10 to 1, and an index of 47 or more throws IndexOutOfRangeException.
        TargetSecondConfirm = new int[47];
        for (int i = 0; i < TargetSecondConfirm.Length; i++)
        {
            TargetSecondConfirm[i] = 3;
        }
        string strTargetSecondConfirm = config.GetStringValue("TargetSecondConfirm");
        if (!string.IsNullOrEmpty(strTargetSecondConfirm))
        {
            string[] items = strTargetSecondConfirm.Split('|');
            foreach (string item in items)
            {
                string[] values = item.Split(',');
                int k = int.Parse(values[0]);
                int v = int.Parse(values[1]);
                TargetSecondConfirm[k] = v;
            }
        }
        // These offsets and positions come from code, not config. Index i of MainRoleInitPosition
        // and CatInitPosition both run 0..5.
        GameAreaOffset = new Vector3(25, 0, 0);

        MainRoleInitPosition = new Vector2[6];
        MainRoleInitPosition[0] = new Vector2(1, 24);
        MainRoleInitPosition[1] = new Vector2(5, 8);
        MainRoleInitPosition[2] = new Vector2(18, 8);
        MainRoleInitPosition[3] = new Vector2(21, 12);
        MainRoleInitPosition[4] = new Vector2(35, 8);
        MainRoleInitPosition[5] = new Vector2(35, -15);

        CatInitPosition = new Vector2[6];
        CatInitPosition[0] = new Vector2(-3, 3);
        CatInitPosition[1] = new Vector2(-1, 25);
        CatInitPosition[2] = new Vector2(16, 9);
        CatInitPosition[3] = new Vector2(22, 15);
        CatInitPosition[4] = new Vector2(44, 9);
        CatInitPosition[5] = new Vector2(30, -30);

        MainRoleInitPositionOutSide = new Vector2(0, 36);

        //猫坐标，节点1后面的，从1开始
        CatMissionProgress = new int[2] { 2, 4 };

        // Each '|' group becomes one row of floats, and rows may differ in length: "0.1,0.2|0.5"
        // gives [[0.1,0.2],[0.5]].
        string[] param = config.GetStringValue("BombEffectParam").Split('|');
        BombEffectParam = new float[param.Length][];
        for (int i = 0; i < param.Length; i++)
        {
            string[] value = param[i].Split(',');
            BombEffectParam[i] = new float[value.Length];
            for (int j = 0; j < value.Length; ++j)
            {
                BombEffectParam[i][j] = float.Parse(value[j]);
            }
        }

        // Exactly four areas are read, from keys "BombExplodeArea1" to "BombExplodeArea4". Each
        // "x,y" pair becomes one Position.
        BombExplodeArea = new Position[4][];
        for (int i = 0; i < BombExplodeArea.Length; i++)
        {
            param = config.GetStringValue("BombExplodeArea" + (i + 1)).Split('|');
            BombExplodeArea[i] = new Position[param.Length];
            for (int j = 0; j < param.Length; j++)
            {
                string[] values = param[j].Split(',');
                BombExplodeArea[i][j].Set(int.Parse(values[0]), int.Parse(values[1]));
            }
        }

        // Runs last. Its own try/catch turns a load failure into an empty array, so it cannot stop
        // Init.
        GiftPackages = LoadGiftPackage();

    }
    /// <summary>
    /// Returns one GameRewards per '|' segment, each built by CapsConfig.TranslateStrToRewards. An
    /// empty config string still splits into one empty segment, so the result has length 1.
    /// </summary>
    private static GameRewards[] LoadRewards(ConfigOperator config, string key)
    {
        string[] str = config.GetStringValue(key).Split('|');
        GameRewards[] items = new GameRewards[str.Length];
        for (int i = 0; i < str.Length; i++)
        {
            items[i] = CapsConfig.TranslateStrToRewards(str[i]);
        }
        return items;
    }

    /// <summary>
    /// Same split as LoadRewards, but each segment goes to CapsConfig.ParseStringToIntArray.
    /// "1,2|3" yields a jagged array of two rows.
    /// </summary>
    private static int[][] LoadIntArray2(ConfigOperator config, string key)
    {
        string tmp = config.GetStringValue(key);
        string[] valueString = tmp.Split('|');
        int[][] iArray2 = new int[valueString.Length][];
        for (int i = 0; i < valueString.Length; i++)
        {
            iArray2[i] = CapsConfig.ParseStringToIntArray(valueString[i]);
        }
        return iArray2;
    }
    #endregion

    #region CustomConfig

    public static int MainRoleInsideMission = 4;

    /// <summary>
    /// Copied from MapInitScale (0.7) when the class is first initialized.
    /// </summary>
    public static float DefaultStoryCameraZoom = MapInitScale;
    public static string AdjustToken = "YOUR_ADJUST_APP_TOKEN";
    public static int[] CommentStage = null;
    public static int WatchVideoCoin;
    public static int MilkShootCount = 3;
    public static int LevelPassBaseGold = 20;                                   // 过关奖励固定金币数

    public static int[] DefaultRandboxConfig = new int[] { 400, 1 };
    public static int[] AskHeartNotificationStage;

    public static int[] GameItemsUnlockLevel;
    public static int VideoRewardMaxTimes;

    /// <summary>
    /// Filled by LoadGiftPackage at the end of Init.
    /// </summary>
    public static GiftPackage[] GiftPackages;

    /// <summary>
    /// Sized to 47 by Init. Slots the config does not name hold 3.
    /// </summary>
    public static int[] TargetSecondConfirm;
    #endregion

    #region ConfigFromFile

    public static GameRewards[] ChapterRewards;
    public static GameRewards[] MemoryRewards;

    public static Position[][] BombExplodeArea;

    public const float BlockBigScale = 1f;

    #region 主角
    public static Vector3 GameAreaOffset = Vector3.zero;
    public static Vector2[] MainRoleInitPosition;
    public static Vector2 MainRoleInitPositionOutSide;
    #endregion

    #region 猫
    //猫坐标，节点1后面的，从1开始
    public static int[] CatMissionProgress;
    public static Vector2[] CatInitPosition;
    #endregion

    public static float[][] BombEffectParam;
    public static int[][] BombEnergy;                                       // 能量条
    public static int[][] BombEnergyPlus;
    public static int[] BombEnergyExtraPlus;
    #endregion

    #region Load GiftPackages
    /// <summary>
    /// Each line that is not blank and does not start with "//" is split on tabs and spaces, with
    /// empty pieces dropped. The columns are ID, gold, rewards string, activeLevel, start time or
    /// "0", duration in hours or "9999", and discount. Any exception, such as a line with fewer
    /// than seven columns, throws away every package already parsed and returns an empty array
    /// after logging. Because spaces split columns, a start time cannot contain a space.
    /// </summary>
    public static GiftPackage[] LoadGiftPackage()
    {
        List<GiftPackage> items = new List<GiftPackage>();
        try
        {
            string str = ResourceManager.Singleton.LoadTextFile("GiftPackages");

            // An empty file skips parsing and returns an empty array.
            if (str != string.Empty)
            {
                StringReader reader = new StringReader(str);
                string line = reader.ReadLine();
                while (line != null)
                {
                    //注释
                    if (line.StartsWith("//"))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    //空行
                    if (string.IsNullOrEmpty(line))
                    {
                        line = reader.ReadLine();
                        continue;
                    }
                    string[] values = line.Split(new string[] { "\t", " " }, StringSplitOptions.RemoveEmptyEntries);
                    if (values.Length > 0)
                    {
                        GiftPackage item = new GiftPackage();
                        int stageId = Convert.ToInt32(values[0]);
                        item.ID = stageId;
                        item.gold = Convert.ToInt32(values[1]);
                        item.rewards = CapsConfig.TranslateStrToRewards(values[2]);
                        item.activeLevel = Convert.ToInt32(values[3]);
                        // The value "0" means no start time: timeOpen is false and startTime is
                        // DateTime.MinValue.
                        item.timeOpen = values[4] != "0";
                        item.startTime = item.timeOpen ? DateTime.Parse(values[4]) : DateTime.MinValue;
                        // "9999" marks an unlimited package, and duration keeps its default. Any
                        // other value is hours, so "48" gives a 48-hour TimeSpan.
                        if (values[5] == "9999")
                        {
                            item.noTimeLimited = true;
                        }
                        else
                        {
                            item.duration = TimeSpan.FromHours((double)Convert.ToInt32(values[5]));
                        }
                        item.discount = values[6];
                        items.Add(item);
                    }
                    //读取下一行数据  
                    line = reader.ReadLine();
                }
                reader.Close();
            }
            return items.ToArray();
        }
        catch (Exception)
        {
            Debug.LogError("读取礼包信息出错");
        }
        return new GiftPackage[0];
    }

    #endregion

    #region 飞机模式

    public static bool RulePlane = false;                      // 打开关闭飞机模式的规则
    public static int PlaneMaxHp = 10;                         // 每日刷新一次的飞机限制使用个数
    public static bool PlaneCrossEat = false;                  // 飞机模式下只能横着吃
    public static bool PlaneDoubleClick = false;               // 飞机模式下只能双击10000分

    #endregion

    #region 通用配置

    public static bool BuildingDepth45 = false;                // 相交块如小怪穿过水泥桩过程中压与水泥桩前面

    #endregion

    #region 路由系统 && 遮挡

    public static bool DirectRoutingTest = false; // true保留路由系统，和Flood走碰撞测试；false屏蔽路由系统，用Flood配方走碰撞穿透

    public static bool GameZoneGridSpace = false; // true开启，false关闭,补丁可以关闭这个功能

    #endregion

}
