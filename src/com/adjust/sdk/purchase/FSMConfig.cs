using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using UnityEngine;

public enum AudioEnum
{
	Audio_None = 0,
	
	Audio_Bomb = 1,
	Audio_Drop = 2,
	Audio_Eat = 3,
    Audio_EatWenXiang = 4,
    Audio_Plus6Eat = 5,
	Audio_EatColor = 6,
    Audio_MoveFailed = 7,
    Audio_itemBirth = 8,
    Audio_Jelly = 9,
	Audio_Line1 = 10,
	Audio_Stone = 11,
    Audio_Cage = 12,
    Audio_Chocolate = 13,
    Audio_Only5StepLeft = 14,
	Audio_Only15SecLeft  = 15,
	Audio_StepEnd = 16,
	Audio_TimeEnd = 17,
	Audio_EatNut = 18,
    Audio_NutDropDown = 19,
    Audio_Combo1 = 20,
    Audio_Combo2 = 21,
    Audio_Combo3 = 22,
    Audio_Combo4 = 23,
    Audio_Combo5 = 24,
    Audio_Combo6 = 25,
    Audio_Combo7 = 26,
    Audio_Combo8 = 27,
    
};
public enum GridFlag
{
	None = 0,
	GenerateCap = 1,
    Ice = 2,
    IceDouble = 4,
    Birth = 8,
    NotGenerateCap = 16,
    GiftExit = 256,
    Portal = 512,
    PortalStart = 1024,
    PortalEnd = 2048,
    GiftBirth =  16384,
    TimeBombBirth = 32768,
    MilkBottleBirth = 65536,
    NutBirth = 131072,
    RandomBoxBirth = 262144,
    RuneBirth = 524288,
}
public enum TSpecialBlock
{
	Normal = 0,
	TimeBomb,
	RandomBox,
    
    Unuse,
    RandomItemBox,
    Plane,
    Max,
}
public enum TRandboxType
{
    Color = 0,//颜色
    ColorHp = 1,//颜色 多少血
    PowerDown = 2,//没颜色 有powerdown
    LayerExtend = 3,//有斑纹
    NormalBlock = 4,//显示颜色 有tileNrom
    CagedNormalBlock = 5,//显示两种颜色 笼子
}
public enum TRandboxLayerExtend
{
    Cage = 0,
    CageIce,
    Sand,
    Cream,
    Box
}

public enum TBlockColor
{
	None = 0,
	Block1 = 1,
	Block2 = 2,
	Block3 = 3,
	Block4 = 4,
	Block5 = 5,
	Block6 = 6,
	MaxColor = 7,
	Fruit = 8,
	Ice = 9,
	SelfGrow = 10,
	SelfGrow2 = 11,
	TimeBomb = 12,
	Bomb1 = 13,
	Bomb2 = 14,
	Bomb3 = 15,
	Bomb4 = 16,
	EatAColor = 17,
	RandomBox = 18,
	
	Flower = 19,
	Fish = 20,
	Nest = 21,
    SelfGrowIce = 22,
	Unuse1 = 23,
	Unuse2 = 24,
	Unuse3 = 25,
	Unuse4 = 26,
    Unuse5 = 27,
    Unuse6 = 28,
    MultiColor3 = 29,
    Stone1 = 30,
    ColorBox = 31,
    
    Unuse7 = 32,
    Unuse8 = 33,
	Nut1 = 34,
	Nut2 = 35,
    Nest1 = 36,
    Nest2 = 37,
    Nest3 = 38,
    Nest4 = 39,
    Nest5 = 40,
    Nest6 = 41,
    SandJewel = 42,
    SandBlock = 43,
    Step = 44,
    MilkBottle = 45,
    Milk = 46,
    
	MaxCount = 47,

};

public struct CheckEatLineResult
{
	public bool result;
	public bool genBomb;
	public TBlockColor genColor;
	public TSpecialBlock genSpecial;
	public int genHp;
	public Position posToGenSpecial;
	public int sameColorCount;
	public int countInSameDir;
}
public struct CheckExchangeResult
{
	public bool hasEatLine1;
	public bool hasEatLine2;
	public bool eatLineSpecial;
}
public enum UseFilePath
{
	WebBundlePath,
	LocalBundlePath,
	LocalPath,
}

public enum BlockState
{
	None,
	Normal,
	Locked,
	Moving,
	MovingEnd,
	AutoMoveEnd,
	Eating,
}


public enum BlockAnimState
{
	None,
	DropDown,
	Dropping,
	Eat,
	Help,
	RestortOut,
	RestortIn,
    HelpLock,
    ChangeReady,
    ChangeStart,
    ChangeOut,
    ChangeIn,
    RainbowEatAnim,
    PlaneLayerAdd,
	Max,
}

public enum PowerDownEnum
{
	None = 0,
	Stone1 = 1 ,
	Stone2 = 2 ,
	Stone3 = 3 ,
	Stone4 = 4 ,
	Stone5 = 5 ,
	Stone6 = 6 ,
	 
    Flower = 7,
    CreamOld = 8,
    CageOld = 9,
	Nest1 = 10 ,
	Nest2 = 11 ,
	Nest3 = 12 ,
	Nest4 = 13 ,
	Nest5 = 14 ,
	Nest6 = 15 ,
	HP_1 = 16,
	StoneHP_1 = 17,
	Empty = 20,
    CageDoubleOld = 21,
    MultiColor = 24,
    SelfGrowCreator = 25 ,
    
    TimeBomb = 29,
	Box1 = 30,
	Box2 = 31,
	Box3 = 32,
	Box4 = 33,
	Box5 = 34,
    PlaneFactory1 = 35,
    PlaneFactory2 = 36,
    PlaneFactory3 = 37,
    Cage1X1 = 38,
    Cage2X1 = 39,
    Cage3X1 = 40,
    Cage4X1 = 41,
    Cage5X1 = 42,
    Cage6X1 = 43,

    RoundStone1 = 51,
    RoundStone2 = 52,
    Max = 53,
}
public enum TCage
{
    None,
    Cage1,
    Cage2,
}
public enum TCageIce
{
    None,
    CageIce1,
    CageIce2,
}

public enum TSand
{
    None,
    Sand1,
    Sand2,
    Sand3,
    Sand4,
    Sand5,
}
public enum TDirection
{
	EDir_Up,
	EDir_Right,
	EDir_Down,
	EDir_Left,
	EDir_UpRight,
    EDir_DownRight,
    EDir_LeftDown,
    EDir_LeftUp,
    EDir_MAX
}


public enum TSpecialEffect
{
	ENone,
	EEatAColor = 1,
	EEatAColor2 = 2,
	EEatAColorPlane = 3,
	EResortEffect,
	ERestartEffect,
};


public enum TGameFailReason
{
	None,
	TimeBombIsBombed,
	StepLimit,
	CanNotResort,
    StepLimitAndTimeBombIsBombed,
};

public enum TGameFlow
{
	EGameState_ResortAnim,
	EGameState_StageTarget,
	EGameState_Playing,
	EGameState_EffectTime,
	EGameState_SugarCrushAnim,
	EGameState_EndEatingSpecial,
	EGameState_EndStepRewarding,
	EGameState_EndStepBomb,
	EGameState_End,
    EGameState_UnStart,
    EGameState_FTUE,
};


public enum StateEnum
{
	Login,//注册&登录
	Game,//游戏
};

public enum PetEnum
{
	None = 0,
	Pet_Goat = 1,
	Pet_Bear = 2,
	Pet_Joke = 3,
	Pet_Rabbit = 4,
	Pet_Octopus = 5,
	Pet_Pirate = 6,
	Pet_Duck = 7,
	Pet_Crocodile = 8,
    Pet_Anole1 = 9,
    Pet_Anole2 = 10,
    Pet_Anole3 = 11,
    Pet_Anole4 = 12,
    Pet_Anole5 = 13,
    Pet_ChallengeScore = 14,
	Pet_StepScore = 15,
};

public enum PetType
{
    PetType_UseInCampaign = 0,
    PetType_PassiveInCampaign = 1,
    PetType_Passive = 2,
}

public enum CollectState
{
    Collecting = 0,
    Collected = 1,
    Hiding = 2,
}

public enum ECatState
{
    idle = 0,
    sit,
    lie_stomach,
    lie
}

 // 猫宠物状态机动画
public enum ECatAnimation
{
    idle = 0,  // 站立摇尾巴：0.1权重
    eat, // 吃食物：猫找到饭盆
    shake, // 恐惧抖动：grid4移到gridA
    sit, // 坐下：0.5权重
    sit_lick_claw, // 坐着舔爪子：0.05权重
    sit_wag_tail, // 坐着摇尾巴：0.2权重
    sit_yawn, // 坐下打哈欠：0.15权重
    lie_stomach, // 趴着休息：0.5权重
    lie_stomach_lick_claw, // 趴着舔爪子：0.05权重
    lie_stomach_yawn, // 趴着打哈欠：0.15权重
    lie, // 躺着休息：0.2权重
    walk, // 行走动画
    jump //爬盆动画1:idle吃吃吃思考0.5 2:walk行走一段距离0.5 3:跳饭盆
};

public enum ERoleAnimCommon
{
    idle = 0,
    /// <summary>
    /// 喝
    /// </summary>
    watch_grass,
    walk = 4,
}

public enum EMainRoleAnimation
{
    idle = 0,                 //发呆 0
    sit ,                     //坐着 1
    read_book ,               //看书 2
    greeting ,                //打招呼 3
    walk ,                    //行走 4
    read_letter ,             //看信 5
    clean ,                   //打扫 6
    dig ,                     //施肥 7
    phone_call ,              //接线 8
    nod ,                     //点头 9
    shake_head ,              //摇头 10
    watch_step ,              //走路 11
    think ,                   //思考 12
    celebrate ,               //庆祝 13
    eat_cake ,                //吃蛋糕 14
    watch_grass,              //职业房，领奖后小站，listen to music 15
    watering,                 //给狗狗喝水 16
    drink ,                   //口渴喝水 17
    play_piano,               //弹琴 18
    hair,                     //梳毛 19
    photo_self,               //自拍 20
    paint,                    //画画 21
    write,                    //写东西 22
    music,                    //听音乐 23
    play_phone,               //玩手机 24
    stretch,                  //伸懒腰 25
    open_box,                 //开盲盒 26
    mini_piano,               //玩玩具钢琴  27
    look_screen,              //看屏幕  28
    greeting_look_screen,     //打招呼看屏幕  29
}

public enum PurchaseMethod  // 支付方式
{
	None = 0,
	// 当前Win Phone有两种购买方式，选择哪种购买方式(PurchaseMethod)与发布哪个渠道有关：
	// 1. 发布 "Microsoft Store"(微软应用商店) 时，请选择: PurchaseMethod.WP_AE = 1；
	// 2. 发布 "Nokia Lumia Developer Center"(诺基亚Lumia开发者中心) 时，请选择: PurchaseMethod.WP_MG = 5。
	WP_AE = 1,   // Win Phone AppExplorer Support，购买方式一（微软应用商店: "Microsoft Store"）
	Unibill = 2, // 支持 Google Play, AmazonAppstore, ChinaMobile, Fortumo, Fortumo-SDK, MozillaMarket, NVAppStore, OneStore, PlayStation, SamsungApps, SamsungApps-SDK, SlideMe, WP8, XBox, 3SimpleUnibill
	Ledou_SDK = 3, // 支付方式是 乐逗R计费SDK
	Apus_SDK = 4,  // 支付方式是 Apus应用分发平台 SDK
	WP_MG = 5,   // Win Phone MarketPlace Support，购买方式二（诺基亚Lumia开发者中心: "Nokia Lumia Developer Center"）
	Unity_IAP = 6,		//Unity_IAP
	LianZhong_SDK_SMS = 7, //联众小额支付SDK 短信
	LianZhong_SDK_AliPay = 8,//联众小额支付SDK 支付宝
	LianZhong_SDK_Wechat = 9, //联众小额支付SDK 微信支付
    GarvaVioSDK_Third = 10,
    GarvaVioSDK_Sms = 11,
};

/// <summary>
/// Pay priority.
/// </summary>
public enum PayPriority
{
	/// <summary>
	/// Unibill in first execute.
	/// </summary>
	None = 0,

	/// <summary>
	/// Ledou SDU execute first.
	/// </summary>
	SmsFirst = 1
}

public enum RewardState
{
    CodeHasBeenUsed,
    GetRewardSuccess,
    CodeNotExist,
    SeverError,
    UnLogin
};

public enum RewardCodeType
{
    EverybodyCanGet = 0,
    GetOneTime = 1
};

public enum RewardCodeGives
{
    Gold,
    Heart,
    Prop,
    JumpStage,
    CP,
    OpenDev
};
public enum Channel
{
	None,
	GooglePlay,
	IOS,
    应用宝,
    oppo_India,
    vivo,
    RalsaVio
};
public enum PurchasedItem
{
	ItemPreGame_PlusStep = 0,
	ItemPreGame_AddEatColor = 1,
	ItemPreGame_PlusTime = 2,
	ItemPreGame_AddEatColorAndBomb = 3,
	ItemInGame_Resort = 4,
	ItemInGame_Hammer = 5,
	ItemInGame_ChocoStoper = 6,
	ItemInGame_TimeStoper = 7,
	ItemAfterGame_PlusStep = 8,
	ItemAfterGame_PlusBombTime = 9,
	Item_Hearts = 10 ,
	Item_Challenge = 11 ,
	ItemPreGame_AddBomb = 12,
	ItemInGame_Exchange = 13,
	ItemInGame_Rainbow = 14,
	ItemPreGame_UnlockLevel  = 15,
	ItemAfterGame_PlusBombTimeAndStep = 16,
    Item_PetPosition1 = 17 ,
    Item_PetPosition2 =  18 ,
    Item_GetPet = 19,
    ItemInGame_BuyStep = 20,
    Item_AddOneHeart = 21 ,
    Item_PetUpdate = 22 ,
    Item_OpenRiddle = 23 ,
    Item_Egg = 24 ,
    ItemAfterGame_PlusStep10 = 25,
    ItemAfterGame_PlusStep20 = 26,
    ItemPhoneFare = 27,
    ItemDrawChance = 28,
    Item_InfiniteHeart = 29,
    None = 30,
    ItemAfterGame_PopLockerBoom = 31
}
public enum PurchasedItemPack
{
    ItemAfterGame_PlusStep1 = 0,
    ItemAfterGame_PlusStep2 = 1,
    ItemAfterGame_PlusStep3 = 2,
    ItemAfterGame_PlusStep4 = 3,
    ItemAfterGame_PlusBombTime = 4,

    None = 5
}
public enum StageType
{
    Normal = 0,
    RandomTarget = 1
}



public enum TAppFlow//属于游戏全局逻辑
{
    LoginScreen = 0,
    Map = 1,
    ChallengeScreen = 2,
    GameMode_Challenge = 3,
    GameMode_Normal = 4,
    GameMode_Riddle = 5,
    RiddleScreen = 6,
    TreeScreen = 7,
    None = 8,
    GameMain = 9,
};





internal struct DelayAction
{
    public float startTime;
    public System.Func<bool> condition;
    public System.Action action;
};

internal enum LoadingProgress
{
    Start = 0,//开始
    NeedReload = 1,//等待新的加载启动
    Loading = 2,//加载中
    Finished = 3//加载完成倒数第二次颜色测试
};


internal enum ByPackageEnum
{
    ByPackage_UI = 0,
    ByPackage_Icon = 1,
    ByPackage_Model = 2,
    ByPackage_Character = 3 
};

public enum  FtueType
{
    Game = 0,
    Map
}


public enum PayImplementState
{
    None = 0,
    Initing,
    InitSuccess,
    InitFailue

}




//玩家等级		购买行为
//分数区间0		> 350 且	未购买
//>= 350		>= 350 且 	1次浏览IAP请求8秒未购买
//分数区间1		NA
//分数区间2		>= 350 且	 已购买1-2次

public enum PayScores
{
    MiserScore = 0,
    NormalScore = 1,
    PayTrendScore = 2,
    CloseMallIn2Sec = 3,
    CloseGiftIn2Sec = 4,
    WatchGiftVideo = 5,
    WatchRewardedVideo = 6,
    NoHeartQuit = 7,
    StayInGift5Sec = 8,
    ClickGiftInStore = 9,
    OpenMall = 10,
    TryToBuy = 11,
    Challenger = 12,
    PetUser = 13,
    Buy = 14

}

public enum PayLevel
{
    Miser = 0,
    Normal = 1,
    PayTrender = 2,
    Payer = 3
}

public enum FullScreenADPos
{
    Failed,
    Win,
    Pause,
    Main,
    SwithIn
}

public enum HardScores
{
    EasyScore = 0,
    HardScore = 1,
    WrongCollectColor = 2, //没有选择正确的颜色 -点击增加，-1火箭
    WrongCollectIce = 3, //没有选择冰块 -点击增加，-1火箭
    WrongCollectNut = 4, //没有选择果实 -点击增加，-1火箭
    WrongMove = 5, //点击移动块失败 -点击增加，-1火箭
    NoBomb = 6, //没有生成炸弹 -点击增加，-1火箭
    WrongClick = 7,//点击步骤没用的块 -点击增加，-1火箭
    NoMoreMove = 8, //点击步骤彻底没法移动了 -点击增加，-1火箭
    SlowAct1 = 9,//步骤比规定时间多1-50% -点击增加，-1火箭
    SlowAct2 = 10,//步骤比规定时间多50%以上 -点击增加，-1火箭
    MissBomb = 11,//丢失炸弹 -点击增加，-1火箭
    WrongMoves = 12,//以为移动错误移动了非正确的块（类似的相邻块反复移动） -点击增加，-1火箭
    SkipFTUE = 13,//跳过FTUE +20传送门 -1火箭
    FastPassLevel = 14,//42步之前通关 +300传送门 -1火箭
    FoundBombs = 15,//发现炸弹 -点击增加，-1火箭
    KeepGettingBombs = 16,//多次得到炸弹-连五次得到炸弹 -点击增加，-1火箭
    FastAct1 = 17,//步骤比规定时间少1-50% -点击后，-1火箭
    FastAct2 = 18, //步骤比规定时间少50%以上-点击后，-1火箭
    PassLevelUp = 19,//在第19关内连续行动步法低于规定步骤50%，并且，每步都没有有效点击提示按钮 +100传送门 -1火箭
    PassLevelDown = 20,//跳关前连续四大关点击提示按钮 -点击增加，-1火箭
    Challenge20 = 21,
    Challenge100 = 22,
    
    HaveyUser = 23,//Havey user
    LightUser = 24//Light user
}


#if UNITY_ANDROID

public enum PayIndex
{
    Pay_Coin099 = 0,
    Pay_Coin499 =  1,
    Pay_Coin999 = 2,
    Pay_Coin1999 = 3,
    Pay_Coin4999 = 4,
    Pay_Coin9999 = 5,
    GiftPack_Discount = 6,
    GiftPack_Step = 7,
    GiftPack_Discount499=8,
    GiftPack_Discount1499 = 9,
    Max = 10
}

#else

public enum PayIndex
{
    Pay_Coin099 = 0,
    Pay_Coin499 = 1,
    Pay_Coin999 = 2,
    Pay_Coin1999 = 3,
    Pay_Coin4999 = 4,
    Pay_Coin9999 = 5,
    GiftPack_Discount = 6,
    GiftPack_Step = 7,
    GiftPack_Discount499 = 8,
    GiftPack_Discount1499 = 9,
    Max = 10
}

#endif



public enum SocialLoginingState
{
    UnLogin = 0 ,
    LoginingToSocial = 1,
    LoginingToSocialFailed = 2,
    LoginingToSocialSuc = 3,
    GettingSocialData = 4,
    EndLogin = 5,
    LogOut = 6,
}

public enum SocialLoginState
{
    UnLogin = 0 ,
    Failed = 1,
    LoginingToSDK = 2,
    LoginingToKii = 3,
    Success = 4,
}

public enum SocialLogOutState
{
    None = 0,
    LogOutWithUpload = 1,
    LogOutForAccountError = 2,
    LogOutByUserCancel = 3,
    LogOutForTokenTimeOut = 4,
    LogOutForSocialManager = 5
}


public enum SocialPlatformEnum
{
    Default = 0,
    Facebook,
    Wechat,
    Twitter,
    Weibo,
}

public enum StarterStep
{
    GameInited = 0,//游戏加载完成
    ShowLogin = 1,//显示登录按钮
    ClickPlayBtn = 2,//点击登录按钮
    FinishComic = 3,//完成第一个漫画
    Stage1Started= 4,//开始第一个关卡
    Stage1UseStep1 = 5,//第一关使用了第一步
    Stage1UseStep2 = 6,
    Stage1UseStep3 = 7,
    Stage1Win = 8,//赢得第一关
    SawMap = 9,//看到地图了
    Stage2Clicked = 10,//点击第二关了
    Stage2Started = 11,//第二关开始了

    ShowChallengeNotice = 12,//第五关触发黑市弹出框
    ClickNoticeBtn = 13,//点击弹出框上的按钮去看黑市
    ShowChallengeUI = 14,//看到黑市界面了
    ClickStartBtn = 15,//点击开始一轮挑战按钮
    StartChallenge = 16,//开始挑战
}

public enum DialogType
{
    Text,
    Button
}

public enum HudFlyEffect
{
    Coin,//金币飞行
    Star,//星星飞行
    Heart,//红心飞行
}

public enum KiiFriendEnterMode
{
    SelfJoin,
    Invite
}

public enum KiiLoginFlow//登录流程
{
    None= 0 ,
    TryRegisterUser = 1,
    TryLoginAccount = 2,
    TryLoginWithToken = 3,//尝试登录Token
    TryGetShareData = 4, 
    EndLogin = 5,//登录结束了
}

public enum KiiLoginState
{
    UnLogin,
    LoginFailed,
    Logining,
    LoginSuccess,
    OffLine
}

public enum KiiMsgType
{
    None = 0,
    AskUnLockHelp,
    AskHeart,
    SendAskHeart,
    SendGiftHeart,
    AgreeUnLockHelp,
    SendFriendRequest,
    AskReduceRiddleTime,
    SendReduceRiddleTime,
    MAX
}

public enum KiiUserType
{
    NewAnonymousUser = 0,//新的匿名用户
    NameChangedUser = 1,//用户名被改变过的用户
    SocialUser = 2//社交账户
}

public enum Language
{
    Chinese,
    English,
    Thailand,
    German,
    Russian,
    French,
    Portuguese,
    Spanish,
    Japanese,
    Korean,
    ChineseTraditional,
    Italian
}
public enum LoginType
{
    Manual,
    Auto
}

public enum CloudSyncMode
{
    UseBetter,      // 使用更好的一份数据 评估逻辑 
    UseLower,       // 使用低分数的数据 
    UseServer,      // 只使用服务器上的数据 
    UseClient,      // 只使用本地数据 （一般不会用这个） 
    Customer,       // 使用自定义回调数据 （用这个记得自己写回调）
    Mix,            //将数据合并，各取其高 
}
public enum CloudServerType
{
    None,
    Kii,
    LandeTro,
    ZYMobile,
}

public enum BucketScope
{
    Application,
    Group,
    User
};

public enum BucketOpt// 数据对应的操作
{
    Add,
    Edit,
    Query,
    Delete
}

//目前只用来表示tileMap图集.
public enum EffectSprite
{
	GameElemSprite,//堆叠方块图集
	UISIngleSprite,//ui里的物理.
	UIBoardSpriteOnUI,
	UISingleSpriteOnUI, //ui sprite合并成一个
	Particle,//粒子图集
    GameElemSprite1,//堆叠方块图集1
    UIRiddleSprite
};

public enum CurveFlyCase
{
	Straight,
	XY,
};


public enum EffectCase
{
	Attractor,
	TweenerFly,
	TweenerAttach,
	Straight,
	AttractorReverse,//从父层往子层吸附
};

public enum EffectState
{
	Showing,
	ShowOver, //if hideTime == 0 (the same as Idle), 
	HideOver,
	Delay,
	Idle,
	Hiding
};

public enum PortalFlag
{
    Invisible,
    Normal,
    Transporter,
};

public enum GameEditState
{
    None,
    ChangeColor,
    ChangeSpecial,
    EditStageGrid,
    EditPowerDown,
    EditBigGrid,
    Eat,
    EditPortal,
    EditPortalInvisible,
    EditPortalTransporter,
    DelPortalIce,
    EditBear,
    DeleteBear,
    EditIce,
    EditTerrain,
    EditRope,
    DeleteRope,
    DeleteNormalBlockLayer,
    EditSpecialLayerBox,
    EditSpecialLayerCage,
    EditSpecialLayerCageIce,
    EditSpecialLayerSand,
    EditSpecialLayerCream,
    EditSpecialLayerCreamEmpty,
    EditSpecialLayerPlaneApron,
    EditSpecialLayerSelfGrowIce,
    EditSpecialLayerColorBox,
    DeleteSpecialLayerCream,
    DeleteSpecialLayerBox
};

public enum TimerEnum
{
    ERunning,
    EStop,
};

public enum UIWindowStateEnum{
    Hide,
    PlayingShowEffect,
    Show,
    PlayingHideEffect,
}


public enum HardLevel
{
    Easy,
    Normal,
    Hard,
    Master
}



public interface IServerHead{
    void SetRegisterHead(BestHTTP.HTTPRequest request, HeadParameters head);
    
    void SetLoginHead(BestHTTP.HTTPRequest request, HeadParameters head);

    void SetLoginTokenHead(BestHTTP.HTTPRequest request, HeadParameters head);

    void SetRefreshHead(BestHTTP.HTTPRequest request, HeadParameters head);   

    void SetQueryHead(BestHTTP.HTTPRequest request, HeadParameters head);

    void SetUpdateUserHead(BestHTTP.HTTPRequest request, HeadParameters head);

    void SetUpdateObjectHead(BestHTTP.HTTPRequest request, HeadParameters head);

       void SetDeleteHead(BestHTTP.HTTPRequest request, HeadParameters head);

       void SetServerEndPointHead(BestHTTP.HTTPRequest request, HeadParameters head);

       void SetDownLoadHead(BestHTTP.HTTPRequest request, HeadParameters head);

       void SetUploadLoadImgHead(BestHTTP.HTTPRequest request, HeadParameters head);

       void SetUploadLoadTextHead(BestHTTP.HTTPRequest request, HeadParameters head);

    void SetPublishHead(BestHTTP.HTTPRequest request, HeadParameters head);

}


public interface IBlockAreaGame
{

	UnityEngine.GameObject GetGameAreaObject();

    UnityEngine.Transform GetCapInstance();

    float GetXPosF(int x);

    float GetYPosF(int y);

    void InitMultiBlock (int x, int y);
    BlockInGame GetGameBlock (int x, int y);
}

public interface IBlockAreaEffect
{
	void AddPartile(string effect, Position pos);

    void CollectGoldEffect(int i,int j);

	void BombExplodeEffect(Position position);

    void PlaneExplodeEffect (Position position,float delay);

    void AddGridFlash (Position pos, float delay = 0);

    void PlaneHitEffect (TBlockColor color, Position from, System.Collections.Generic.List<Position> to, float delay, System.Action<System.Collections.Generic.List<Position>> cb);

    void HitBoxEffect (Position pos, int hp);
    void HitCageEffect (Position pos, int hp);

    void HitCageIceEffect (Position pos);

    void HitCreamEffect (Position pos);

    void HitMultiColorEffect (Position pos, bool allClear);

    void HitNestEffect (Position pos, PowerDownEnum pd, int hp);

    void HitRoundStoneEffect (Position pos, PowerDownEnum pd);
    void HitRoundStoneBombEffect (Position pos);
    void HitStoneEffect (Position pos, PowerDownEnum pd, int hp);

     void HitNutEffect(Position pos);
     void PlaneStartEffect(Position pos);

    void HitIceEffect (int x, int y);
    void HitIce2Effect (int x, int y);
    void HitSelfIceEffect (int x, int y);
}


public interface IBlockAreaAI
{
	void SyncGameArea (CapBlock[,] blocks, GridData[,] gridDatas, StageData stageData);
	 
	void SyncExchangeBlock(Position p1,Position p2);
	void SyncDoubleClickBomb(Position p);
	void SyncDropEnd();
}


public interface IGameSandLayer{
    void Remove(int x,int y);
}

public interface IAdsAdapter
{
	// 現在支持的週態:
	void ShowBanner();//Banner廣告：始終顯示
	void HideBanner();//Banner廣告：始終隱藏

    bool HasBuyRemoveAds { get; set; }
    float LastTime { get; set; }

    void SetHomeShowInterstitial(bool b);
    void SetLevel(int level);
    bool CanPlayVideo(string id = "");
    void ShowVideo(System.Action callBack, string id = "");//Video廣告：(關卡通過之後)點擊"Continue"則開始播放Video，隨後顯示"領取獎勵"，最後回調Callback

    bool IsInsertADReady(string id = "");
    void ShowInsertAD(string id, System.Action cb);//Insert廣告：關卡失敗之後顯示
    void SetResumeAdOff(bool b);//横屏游戏利用

    void ShowNativeAD();
    void HideNativeAD();
    bool IsGiftAdAvailable(string id = "");
    bool DoIsGiftAdAvailable(string id = "");
    void ShowGiftAd(System.Action callBack, string id = "");
    bool GetNativeAdLoaded();

    void SDKExit();
    void OnPause();
    void OnResume();

    T GetAdData<T>(string id, T defaultValue, string datakey = "");
}

public interface PayImplement
{
    bool IsShowWaitUI();

    void InitPayment();
    void Purchase(string productID, PurchaseMethod payType = PurchaseMethod.None, string sdkPayType ="");
    void AddProduct(string productID);
    string GetProductPrice(string productID);
    void RestorePurchases();
    void RenewSubscriptions();

    PayImplementState GetInitState();
}


public interface IMapAsyncRes
{
    void Load();
}

public enum NumberAlign
{
    Left,
    Right,
    Center
}



public enum GameRewardType//不同的方式解锁关卡,皆有先后优先级
{
    None,
    Gold,
    PetPoint,
    Item,
    Gift,
    Star,
};
#if UNITY_ANDROID
namespace com.adjust.sdk.purchase
{
    public enum ADJPEnvironment
    {
        Sandbox,
        Production
    }


    public enum ADJPLogLevel
    {
        Verbose = 1,
        Debug,
        Info,
        Warn,
        Error,
        Assert
    }


    public enum ADJPVerificationState
    {
        ADJPVerificationStatePassed = 0,
        ADJPVerificationStateFailed,
        ADJPVerificationStateUnknown,
        ADJPVerificationStateNotVerified
    }
}
#endif


namespace Ionic.Zlib
{
    internal enum BlockState
    {
        NeedMore = 0,
        BlockDone,
        FinishStarted,
        FinishDone
    }
    ;

    public enum CompressionMode
    {
        Compress = 0,
        Decompress
    }
    ;

    public enum CompressionStrategy
    {
        Default = 0,
        Filtered,
        HuffmanOnly
    }
    ;

    internal enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }
    ;



    public enum FlushType
    {
        None,
        Partial,
        Sync,
        Full,
        Finish
    }
    ;

    internal enum ZlibStreamFlavor
    {
        ZLIB = 1950,
        DEFLATE = 1951,
        GZIP = 1952
    }
    ;

}
