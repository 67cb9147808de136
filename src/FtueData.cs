using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// One tutorial step as read from the "Ftue" config.
/// </summary>
public class FtueItem
{
    /// <summary>
    /// 人物移动步骤
    /// </summary>
    public int moveStep { get; set; }
    /// <summary>
    /// 头像
    /// </summary>
    public string headImage { get; set; }
    /// <summary>
    /// 对话内容
    /// </summary>
    public string dialog { get; set; }
    /// <summary>
    /// 对话位置:0:左 1:右
    /// </summary>
    public int dialogPos { get; set; }
    public int dialogX { get; set; }
    public int dialogY { get; set; }
    /// <summary>
    /// 图画
    /// </summary>
    public string pic { get; set; }
    /// <summary>
    /// 图片位置
    /// </summary>
    public int picturePos { get; set; }
    /// <summary>
    /// 开始坐标
    /// </summary>
    public Position from { get; set; }
    /// <summary>
    /// 结束坐标
    /// </summary>
    public Position to { get; set; }
    /// <summary>
    /// 指向物体
    /// </summary>
    public string pointToGameObject { get; set; }
    public Vector3 pointArea { get; set; }
    public Vector3 pointAreaPos { get; set; }
    /// <summary>
    /// 对话箭头指向位置
    /// </summary>
    public Vector3 point { get; set; }
    /// <summary>
    /// 锁住事件
    /// </summary>
    public bool lockEvent { get; set; }
    /// <summary>
    /// 打开UI名
    /// </summary>
    public string triggerWindow { get; set; }
    /// <summary>
    /// 区域高亮
    /// </summary>
    public List<Position> highlightArea { get; set; }
    /// <summary>
    /// 触发区域高亮的方式
    /// </summary>
    public int highlightType { get; set; }
    /// <summary>
    /// 窗口触发类型 0打开（事件主触发） 1关闭（事件跟随触发）
    /// </summary>
    public int windowAction { get; set; }
    /// <summary>
    /// The values of windowAction.
    /// </summary>
    public enum PopupWindowTriggerType
    {
        open = 0,
        close = 1
    }
    /// <summary>
    /// 原点是否显示
    /// </summary>
    public bool displayPoint { get; set; }
    /// <summary>
    /// 到达某关卡后触发
    /// </summary>
    public int arrivedStage { get; set; }
    /// <summary>
    /// 点击物体动作
    /// </summary>
    public int pointToObjAnim { get; set; }
    /// <summary>
    /// 对话类型
    /// </summary>
    public DialogType dialogType { get; set; }
    /// <summary>
    /// 延长时间
    /// </summary>
    public float delyTime { get; set; }
    /// <summary>
    /// 物体移动的范围
    /// </summary>
    public Vector3 animRange { get; set; }
    /// <summary>
    /// 物体聚焦
    /// </summary>
    public int camMoveTo { get; set; }
    public float camStopTime { get; set; } 
    public bool camMoveBack { get; set; }
    public bool camMoveBackOpenStage { get; set; }

    public int headPos { get; set; } 
    public bool pointInvert { get; set; }            //指向图片翻转
    public int orderIndex { get; set; }			//执行顺序
    public int fingerType { get; set; }//引导手指样式
}


/// <summary>
/// Tutorial for one stage and type. Steps are searched and ordered by their position in ftueItems.
/// </summary>
public class FtueProgress
{
    /// <summary>
    /// Set at load for stages the player has already passed, and by FtueManager.FinishedFtue.
    /// </summary>
    public bool finished { get; set; }

    /// <summary>
    /// When true, FtueManager.HasFtue shows this tutorial only in offline mode or after a
    /// successful login.
    /// </summary>
    public bool checkNet { get; set; }

    public int triggerStage { get; set; }
    public FtueType ftueType { get; set; }

    public List<FtueItem> ftueItems { get; set; }

    public List<FtueItem> GetGameFtue(int step)
    {
        // Returns an empty list when no step has this moveStep.
        return ftueItems.Where(p => p.moveStep == step).ToList();
    }

    public bool IsEndFtue(FtueItem ftueitem)
    {
        // Uses list position, so the last stored item is the end. An item not in the list gives -1
        // and never matches a non-empty list.
        return ftueItems.IndexOf(ftueitem) == ftueItems.Count - 1;
    }

    /// <summary>
    /// UI触发操作的时候
    /// </summary>
    public List<FtueItem> GetWindowFtue(string windowname, int windowOpt)
    {
        // windowOpt follows windowAction: 0 matches steps for opening the window, 1 for closing
        // it.
        return ftueItems.Where(p => p.triggerWindow == windowname && p.windowAction == windowOpt).ToList();
    }

    public bool HasPopWindowFtue(string windowname)
    {
        return GetWindowFtue(windowname, 0).Count > 0;
    }

    public bool HasCloseWindowFtue(string windowname)
    {
        return GetWindowFtue(windowname, 1).Count > 0;
    }

    /// <summary>
    /// 到达某关卡触发
    /// </summary>
    public List<FtueItem> GetArrivedFtue()
    {
        // Exact match against the player's current StageAvailableCount, so the result changes as
        // that count grows.
        return ftueItems.Where(p => p.arrivedStage == LocalUser.Current.StageAvailableCount).ToList();
    }
}
