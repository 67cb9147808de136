/*
 * Static helpers for the match board and its UI. Grid helpers bound cells by BlockCountX and
 * BlockCountY, step positions along a TDirection with y growing downward, turn a drag into a
 * direction and give rows a render depth. Other helpers choose sprite names, particle colors and
 * music, gate the tutorial, map world positions to UI coordinates and destroy Unity objects.
 */
using System;
using UnityEngine;

public class GameUtil
{
    public static Action GameFinishCallBack;

    public static float BlockWidth;

    public static float BlockHeight;
           

    /// <summary>
    /// Grid size in cells, default 20, used as the exclusive upper bounds in CheckPosAvailable.
    /// </summary>
    public static int BlockCountX = 20;
    
    public static int BlockCountY = 20;

    /// <summary>
    /// Fruit, Stone1 and SelfGrow map to fixed sprite names; other colors use their enum name.
    /// </summary>
    public static string GetCollectIconSpriteName(TBlockColor color)
    {
        if (color == TBlockColor.Fruit)       //果冻箱子 收集水果
        {
            return "Fruit1";
        }
        else if (color == TBlockColor.Stone1) //岩石 收集石头 1
        {
            return "Stone1HP1";
        }
        else if (color == TBlockColor.SelfGrow)//收集白油
        {
            return "Cream1";
        }

        return color.ToString();
    }

    public static void SetParticleColor(Transform trans, TBlockColor color)
    {
        // Colors outside Block1–Block6 keep 0 and are still converted and applied.
        uint fillColor = 0;
        switch (color)
        {
            case TBlockColor.Block1:
                fillColor = 0xF00E00FF;
                break;
            case TBlockColor.Block2:
                fillColor = 0x009BF1FF;
                break;
            case TBlockColor.Block3:
                fillColor = 0x35E600FF;
                break;
            case TBlockColor.Block4:
                fillColor = 0xFEE600FF;
                break;
            case TBlockColor.Block5:
                fillColor = 0xEB00F7FF;
                break;
            case TBlockColor.Block6:
                fillColor = 0xF99300FF;
                break;
        }
        Color c = NGUIMath.HexToColor(fillColor);
        _SetParticleColor(trans, c);
    }

    /// <summary>
    /// Recurses depth-first so every ParticleSystem in the hierarchy gets the start color;
    /// assigning through the MainModule struct copy writes into the system.
    /// </summary>
    static void _SetParticleColor(Transform trans, Color c)
    {
        ParticleSystem ps = trans.gameObject.GetComponent<ParticleSystem>();
        if (ps != null)
        {
            ParticleSystem.MainModule mm = ps.main;
            mm.startColor = c;
        }
        for (int i = 0; i < trans.childCount; ++i)
        {
            _SetParticleColor(trans.GetChild(i), c);
        }
    }

    public static int GetBaseDepth(int x, int y)
    {
        return GetBaseDepth(y);
    }

    /// <summary>
    /// 深度，与格子y轴相关
    /// </summary>
    public static int GetBaseDepth(int y)
    {
        // Rows are 100 apart and x is ignored: y = 0 gives 100, y = 3 gives 400.
        return (y + 1) * 100;
    }

    public static TBlockColor FindCollectColor(LogicBlock block)
    {
        // A random item box collects as None whatever its stored color.
        if (block.special == TSpecialBlock.RandomItemBox) return TBlockColor.None;
        
        return block.color;
    }

    /// <summary>
    /// 判断一个位置坐标合法性
    /// </summary>
    public static bool CheckPosAvailable(Position p)
    {
        // Valid cells satisfy 0 ≤ x < BlockCountX and 0 ≤ y < BlockCountY; with the defaults (19,
        // 3) passes and (20, 0) fails.
        if (p.x < 0 || p.x >= BlockCountX || p.y < 0 || p.y >= BlockCountY)
        {
            return false;
        }
        return true;
    }

    public static bool CheckPosAvailable(int x, int y)
    {
        if (x < 0 || x >= BlockCountX || y < 0 || y >= BlockCountY)
        {
            return false;
        }
        return true;
    }

    /// <summary>
    /// 坐标方向转换
    /// </summary>
    /// <param name="step">转换步距</param>
    public static Position GoTo(Position pos, TDirection direction, int step)
    {
        return GoTo(pos.x, pos.y, direction, step);
    }

    /// <summary>
    /// Moves one cell per call and recurses for the remaining steps, and step 0 returns the start.
    /// Up lowers j, so y grows downward. Example: (2, 5) with EDir_UpRight and step 2 gives (3, 4),
    /// then (4, 3). Unlisted directions leave the coordinates unchanged, and no bounds check is
    /// made.
    /// </summary>
    public static Position GoTo(int i, int j, TDirection direction, int step)
    {
        if (step == 0)
        {
            return new Position(i, j);
        }
        Position pos = new Position();
        switch (direction)
        {
            case TDirection.EDir_Up:
                j = j - 1;
                break;
            case TDirection.EDir_Right:
                i = i + 1;
                break;
            case TDirection.EDir_Left:
                i = i - 1;
                break;
            case TDirection.EDir_Down:
                j = j + 1;
                break;
            case TDirection.EDir_LeftUp:
                i = i - 1;
                j = j - 1;
                break;
            case TDirection.EDir_UpRight:
                i = i + 1;
                j = j - 1;
                break;
            case TDirection.EDir_DownRight:
                i = i + 1;
                j = j + 1;
                break;
            case TDirection.EDir_LeftDown:
                i = i - 1;
                j = j + 1;
                break;
        }
        pos.x = i;
        pos.y = j;

        if (step - 1 > 0)
        {
            return GoTo(pos, direction, step - 1);
        }
        return pos;

    }

    /// <summary>
    /// Order matters: no active tutorial or challenge mode returns false first, and developer mode
    /// then follows UseFTUE. Otherwise the tutorial runs while finished stages are below the
    /// current stage, e.g. 3 finished at stage 4 gives true.
    /// </summary>
    public static bool CheckNeedFTUE()
    {
        if (FtueManager.Instance.CurrentFtue == null || GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            return false;
        }
        if (GlobalVars.DeveloperMode)
        {
            if (GlobalVars.UseFTUE)
            {
                return true;
            }
            return false;
        }
        if (LocalUser.Current.StageFTUEFinished >= GlobalVars.CurStageNum)
        {
            return false;
        }
        return true;
    }

    public static void PlayMusic()
    {
        AudioObject audio = AudioController.GetCurrentMusic();
        string curAudio=string.Empty;
        if (audio!=null)
        {
            curAudio = audio.audioID;
        }
        //判断模式 播放音乐
        if (GlobalVars.CurAppFlow == TAppFlow.GameMode_Challenge)
        {
            // Starts the track only if it is not already current; with no music playing, curAudio
            // is empty, so the track starts.
            if (GlobalVars.UseMusic && !"ChallengeGame".Equals(curAudio))
            {
                Util.PlayMusic("ChallengeGame");
            }
        }
        else
        {
            if (GlobalVars.UseMusic && !"match".Equals(curAudio))
            {
                Util.PlayMusic("match");
            }
        }
    }

    public static TDirection GetOtherDirection(TDirection dir)
    {
        // Adds 2 and wraps modulo 4, so results lie in 0–3: value 1 gives 3, value 3 gives 1.
        return (TDirection)(((int)dir + 2) % 4);
    }

    public static bool CanSpecialExchange(LogicBlock b1, LogicBlock b2)
    {
        // Symmetric: either block may be the EatAColor one.
        if ((b1.color == TBlockColor.EatAColor && b2.IsEatAColorExchange()) ||
            (b2.color == TBlockColor.EatAColor && b1.IsEatAColorExchange()))
        {
            return true;
        }
        return false;
    }

    /// <summary>
    /// 计算指定UI对象的屏幕坐标
    /// </summary>
    /// <param name="uiObjTrans">UI对象</param>
    /// <param name="camera">当前使用的Camera</param>
    /// <returns>以标准坐标系返回的目标坐标</returns>
    public static Vector2 GetUIObjectScreenPos(Transform uiObjTrans, Camera camera)
    {
        // Returns the zero vector when the transform is null or UICamera has no current camera.
        if (uiObjTrans == null || UICamera.currentCamera == null)
        {
            return new Vector2(0, 0);
        }
        return GetUIObjectScreenPos(uiObjTrans.position, camera);
    }

    public static Vector2 GetUIObjectScreenPos(Vector3 position, Camera camera)
    {
        // Projects by hand: screen pixels minus the viewport origin are rescaled to the
        // application's Width and Height, then Y is shifted down by Height and truncated. A scaled
        // Y of 300 with Height 1280 gives -980.
        if (CastleApplication.Singleton.isIphoneX)
        {
            Vector3 screenPos = camera.WorldToScreenPoint(position);
            Rect cameraRect = CastleApplication.Singleton.cameraRect;
            float fPosX = (screenPos.x - Screen.width * cameraRect.x);
            fPosX = fPosX * CastleApplication.Singleton.Width / (Screen.width * cameraRect.width);
            float fPosY = (screenPos.y - Screen.height * cameraRect.y);
            fPosY = fPosY * CastleApplication.Singleton.Height / (Screen.height * cameraRect.height);
            fPosY = (int)(fPosY - CastleApplication.Singleton.Height);
            return new Vector2(fPosX, fPosY);
        }
        else
        {
            return UIToolkits.GetUIObjectScreenPos(position, camera);
        }
    }

    /// <summary>
    /// Destroys the whole GameObject and nulls the caller's reference, so a repeat call does
    /// nothing.
    /// </summary>
    public static void DestroyIf(ref NumberDrawer obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj.gameObject);
            obj = null;
        }
    }

    public static void DestroyIf(ref BlockSpecial obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj.gameObject);
            obj = null;
        }
    }
    
    public static void DestroyIf(ref UISprite obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj.gameObject);
            obj = null;
        }
    }

    public static void DestroyIf(ref Transform obj)
    {
        if (obj != null)
        {
            UnityEngine.Object.Destroy(obj.gameObject);
            obj = null;
        }
    }

    /// <summary>
    /// Uses the dominant axis of the drag from beginPos; ties go vertical, and positive dy means
    /// Down. Example: begin (3, 4) to (5, 3) gives dx 2 and dy -1, so Right.
    /// </summary>
    public static TDirection GetDirByPosition(int x,int y,Position beginPos)
    {
        float disX = x - beginPos.x;
        float disY = y - beginPos.y;

        TDirection direction;
        //水平滑动
        if (Mathf.Abs(disX) > Mathf.Abs(disY))
        {
            if (disX > 0)
            {
                direction = TDirection.EDir_Right;
            }
            else
            {
                direction = TDirection.EDir_Left;
            }
        }
        else//垂直滑动
        {
            if (disY > 0)
            {
                direction = TDirection.EDir_Down;
            }
            else
            {
                direction = TDirection.EDir_Up;
            }
        }
        return direction;
    }
}
