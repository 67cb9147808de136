using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Reflection;
using System.Threading;
using HedgehogTeam.EasyTouch;
using HutongGames.PlayMaker.Actions;
using UnityEngine;
using Xunit;

// The player's side of a run, shared by the jobs' tests: the start as the host runs it (its first
// scene, then frames until the game is loaded), taps on the buttons found by name, swaps and taps on
// the board at the cells' screen positions, and frames. Each start is a new process's: the game's
// and the engine stand-in's static state goes back to what it was before the first start.
static class Player
{
    // The errors and exceptions logged since the start.
    public static readonly List<string> Errors = new List<string>();

    // A start on a new save, or on the save the run before left; devMode as a developer's scene
    // has it (the host's first scene, as a release scene, has it off).
    public static void Start(bool newSave = true, bool devMode = false)
    {
        Statics.Restore();
        Errors.Clear();
        Application.logMessageReceived += (text, stack, type) =>
        {
            if (type == LogType.Error || type == LogType.Exception)
            {
                Errors.Add(text);
            }
        };
        if (newSave)
        {
            PlayerPrefs.DeleteAll();
        }
        Program.BuildFirstScene();
        GameObject.Find("GlobalObject").GetComponent<GameEnviroment>().OpenDevModeOnMobile = devMode;
        Until(() => Match3Application.Singleton != null && Match3Application.Singleton.LoadingFinished);
        Assert.True(Match3Application.Singleton.LoadingFinished);
        Frames(60);
    }

    // The steps on a device whose language now writes dates the German way (17.12.2026).
    public static void WithGermanDates(Action steps)
    {
        CultureInfo culture = CultureInfo.CurrentCulture;
        CultureInfo.CurrentCulture = new CultureInfo("de-DE");
        try
        {
            steps();
        }
        finally
        {
            CultureInfo.CurrentCulture = culture;
        }
    }

    // A finger dragged over the screen from one point by the offset given, a frame a step.
    public static void Drag(Vector2 from, Vector2 by)
    {
        EasyTouch.FingerDown(from);
        FrameLoop.RunFrame();
        EasyTouch.FingerMove(from + by);
        FrameLoop.RunFrame();
        EasyTouch.FingerUp(from + by);
    }

    public static void Frames(int count)
    {
        for (int i = 0; i < count; i++)
        {
            FrameLoop.RunFrame();
        }
    }

    // Frames until done, for what comes in real time (the game's worker threads, the cloud
    // stand-in's answers); 30 s at the most.
    public static void Until(Func<bool> done)
    {
        Stopwatch clock = Stopwatch.StartNew();
        while (!done() && clock.Elapsed < TimeSpan.FromSeconds(30))
        {
            FrameLoop.RunFrame();
            Thread.Sleep(1);
        }
    }

    // The active object of that name (or path end, "Window/PlayBtn") with a button: a click, as
    // NGUI sends it, then a few frames.
    public static void Tap(string name)
    {
        GameObject button = Find(name);
        Assert.True(button != null, "no button " + name + " on the screen");
        button.SendMessage("OnClick");
        Frames(5);
    }

    public static GameObject Find(string name)
    {
        UIButton button = OnScreen<UIButton>(name);
        return button != null ? button.gameObject : null;
    }

    // The text of the active label whose object path ends so ("UIHud/TopLeft/CoinBoard/CoinNum").
    public static string Text(string name)
    {
        UILabel label = OnScreen<UILabel>(name);
        Assert.True(label != null, "no label " + name + " on the screen");
        return label.text;
    }

    // The active component under the NGUI roots whose object path ends so.
    private static T OnScreen<T>(string name) where T : Component
    {
        List<T> all = new List<T>(GameObject.Find("NGUIRootUI").GetComponentsInChildren<T>());
        all.AddRange(GameObject.Find("NGUIRootGameArea").GetComponentsInChildren<T>());
        foreach (T c in all)
        {
            string path = c.name;
            for (Transform p = c.transform.parent; p != null && path.Length < name.Length; p = p.parent)
            {
                path = p.name + "/" + path;
            }
            if (path == name && c.gameObject.activeInHierarchy)
            {
                return c;
            }
        }
        return null;
    }

    // The story running on the map comes to its end, as its graph's last action (FsmStoryFinish)
    // ends it.
    public static void FinishStory()
    {
        PlayStoryAction(new FsmStoryFinish());
        Frames(25);
    }

    // One action of the running story's graph, entered as PlayMaker enters it, then a few frames.
    public static void PlayStoryAction(HutongGames.PlayMaker.FsmStateAction action)
    {
        GameObject story = GameObject.Find(StoryManager.Singleton.CurrentStory + "(Clone)");
        Assert.True(story != null, "no story running");
        story.GetComponent<PlayMakerFSM>().Fsm.EnterState(action);
        Frames(5);
    }

    // Stage 1 won from a new save's start (or, start false, from the map of a start made where
    // the first story runs): the story ended, the missions closed, the stage played; on the map.
    public static void WinStageOne(bool start = true)
    {
        if (start)
        {
            Start();
        }
        FinishStory();
        Tap("UIMission(Clone)/CloseBtn");
        PlayStageOne();
    }

    // From the map: stage 1 entered from the HUD and won as a new player wins it (its tutorial's
    // swap, then the hints), the win window closed, back on the map.
    public static void PlayStageOne()
    {
        Tap("UIHud/BottomRight/PlayBtn");
        Tap("UIStageInfo(Clone)/PlayBtn");
        Frames(300);
        Tap("UIFTUENew(Clone)/Mask");
        Swap(0, 3, 1, 3);
        Frames(200);
        PlayByTheHints();
        Until(() => Find("UIStageWin(Clone)/CloseBtn") != null);
        Tap("UIStageWin(Clone)/CloseBtn");
        Until(() => CastleApplication.Singleton.CurStateEnum == StateEnum.Login);
        Frames(60);
    }

    // Once stage 2 is open, the day's reward pops up when the mission window closes; the player
    // closes it without taking it.
    public static void CloseDailyReward()
    {
        Until(() => Find("UIDailyRewards(Clone)/CloseBtn") != null);
        Tap("UIDailyRewards(Clone)/CloseBtn");
    }

    // The player follows the hint the game shows until the stage ends or the steps are gone.
    public static void PlayByTheHints()
    {
        List<Position> move = new List<Position>();
        GameLogic game = GameLogic.Singleton;
        while (game.GetGameFlow() == TGameFlow.EGameState_Playing && game.PlayingStageData.StepLimit > 0)
        {
            move.Clear();
            Assert.True(game.FindHelpMove(move));
            Swap(move[0].x, move[0].y, move[1].x, move[1].y);
            Frames(120);
        }
    }

    // A finger put on one cell of the board and moved to the next one.
    public static void Swap(int x, int y, int toX, int toY)
    {
        EasyTouch.FingerDown(Cell(x, y));
        FrameLoop.RunFrame();
        EasyTouch.FingerMove(Cell(toX, toY));
        FrameLoop.RunFrame();
        EasyTouch.FingerUp(Cell(toX, toY));
        Frames(5);
    }

    public static void TapCell(int x, int y)
    {
        EasyTouch.FingerDown(Cell(x, y));
        EasyTouch.FingerUp(Cell(x, y));
        Frames(5);
    }

    // Where a cell of the board is on the screen, through the camera that draws the game area.
    public static Vector2 Cell(int x, int y)
    {
        GameLogic game = GameLogic.Singleton;
        Vector3 local = new Vector3(game.GetXPosF(x), -game.GetYPosF(y), 0);
        Vector3 world = game.GetGameAreaObject().transform.TransformPoint(local);
        return UIWindowManager.Singleton.GetCamera(UIWindow.WindowCamera.GameCamera).WorldToScreenPoint(world);
    }

    // The static fields of the game and of the engine stand-in, as before the first test (see
    // EngineCollection); the cloud stand-in's server keeps running.
    public static class Statics
    {
        private static List<KeyValuePair<FieldInfo, object>> s_initial;

        public static void Capture()
        {
            if (s_initial == null)
            {
                s_initial = Read();
            }
        }

        private static List<KeyValuePair<FieldInfo, object>> Read()
        {
            List<KeyValuePair<FieldInfo, object>> fields = new List<KeyValuePair<FieldInfo, object>>();
            foreach (Assembly assembly in new[] { typeof(CastleAppLauncher).Assembly, typeof(GameObject).Assembly })
            {
                foreach (Type type in assembly.GetTypes())
                {
                    if (type.IsGenericTypeDefinition || (type.Namespace ?? "").StartsWith("CloudServer"))
                    {
                        continue;
                    }
                    foreach (FieldInfo f in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    {
                        if (f.IsLiteral || f.IsDefined(typeof(ThreadStaticAttribute), false))
                        {
                            continue;
                        }
                        try
                        {
                            fields.Add(new KeyValuePair<FieldInfo, object>(f, Copy(f.GetValue(null), new Dictionary<object, object>(ReferenceEqualityComparer.Instance))));
                        }
                        catch (TypeInitializationException)
                        {
                        }
                    }
                }
            }
            return fields;
        }

        public static void Restore()
        {
            FrameLoop.Reset();
            foreach (KeyValuePair<FieldInfo, object> field in s_initial)
            {
                object value = Copy(field.Value, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
                if (!field.Key.IsInitOnly)
                {
                    field.Key.SetValue(null, value);
                }
                else if (value != null && Copied(value.GetType()))
                {
                    CopyInto(value, field.Key.GetValue(null));
                }
            }
            // The managers kept in SingletonClass<T>, one static field for each T.
            foreach (Type type in typeof(CastleAppLauncher).Assembly.GetTypes())
            {
                Type baseType = type.BaseType;
                if (baseType != null && baseType.IsGenericType && baseType.GetGenericTypeDefinition() == typeof(SingletonClass<>))
                {
                    baseType.GetField("_Singleton", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
                }
            }
            PlayerPrefs.Reload();
        }

        // The game's own objects, the engine stand-in's, collections and arrays are copied whole;
        // engine objects, delegates and the system's other objects are kept as they are.
        private static bool Copied(Type type)
        {
            if (type.IsArray)
            {
                return true;
            }
            if (typeof(UnityEngine.Object).IsAssignableFrom(type) || typeof(Delegate).IsAssignableFrom(type) || type.IsPrimitive || type.IsEnum || type == typeof(string))
            {
                return false;
            }
            Assembly assembly = type.Assembly;
            return assembly == typeof(CastleAppLauncher).Assembly || assembly == typeof(GameObject).Assembly
                || (type.Namespace ?? "").StartsWith("System.Collections");
        }

        private static object Copy(object value, Dictionary<object, object> done)
        {
            if (value == null || !Copied(value.GetType()))
            {
                return value;
            }
            object copy;
            if (done.TryGetValue(value, out copy))
            {
                return copy;
            }
            Array array = value as Array;
            if (array != null)
            {
                Array arrayCopy = (Array)array.Clone();
                done[value] = arrayCopy;
                if (!array.GetType().GetElementType().IsPrimitive)
                {
                    for (int i = 0; i < array.Length; i++)
                    {
                        arrayCopy.SetValue(Copy(array.GetValue(i), done), i);
                    }
                }
                return arrayCopy;
            }
            copy = System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(value.GetType());
            done[value] = copy;
            CopyFields(value, copy, done);
            return copy;
        }

        private static void CopyInto(object from, object into)
        {
            Array array = from as Array;
            if (array != null)
            {
                Array.Copy(array, (Array)into, Math.Min(array.Length, ((Array)into).Length));
                return;
            }
            CopyFields(from, into, new Dictionary<object, object>(ReferenceEqualityComparer.Instance));
        }

        private static void CopyFields(object from, object into, Dictionary<object, object> done)
        {
            for (Type t = from.GetType(); t != null; t = t.BaseType)
            {
                foreach (FieldInfo f in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    f.SetValue(into, Copy(f.GetValue(from), done));
                }
            }
        }
    }
}
