using System;
using UnityEngine;

/// <summary>
/// The stage editor's tool panel (edit-stage mode). The board reads the chosen tool and its
/// values from the static fields; each tool button, named after its GameEditState ("EditIceBtn"
/// ...), chooses it. Batch editing keeps the tool and the cell where the batch started.
/// </summary>
public class UIStageEditor : UIWindow
{
    public static GameEditState EditState = GameEditState.None;

    /// <summary>
    /// The tool of the batch being drawn, None when no batch is started.
    /// </summary>
    public static GameEditState BatchEditState = GameEditState.None;

    public static Position BatchStart = new Position(0, 0);

    /// <summary>
    /// The hp given to recoloured blocks; -9999 keeps the block's own.
    /// </summary>
    public static int EditingColorHp = -9999;

    /// <summary>
    /// The hp given to specials, boxes, cages, sand and aprons.
    /// </summary>
    public static int EditingHp = 1;

    /// <summary>
    /// The sides (by TDirection: up, right, down, left) that the rope tool draws.
    /// </summary>
    public static bool[] EditingRopeDir = new bool[4];

    private StageData m_stageData;

    public override void OnCreate()
    {
        base.OnCreate();
        foreach (GameEditState state in Enum.GetValues(typeof(GameEditState)))
        {
            GameEditState tool = state;
            AddChildComponentMouseClick(tool + "Btn", () =>
            {
                EditState = tool;
                BatchEditState = GameEditState.None;
            });
        }
    }

    /// <summary>
    /// The board and its edit layer read the tool from the static fields, so only the stage data
    /// is kept.
    /// </summary>
    public static void Show(GameLogic logic, BlockAreaEditLayer editLayer, StageData stageData)
    {
        UIStageEditor window = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>();
        window.ResetStageData(stageData);
        window.ShowWindow();
    }

    /// <summary>
    /// The stage data being edited (after a reload or an undo).
    /// </summary>
    public void ResetStageData(StageData stageData)
    {
        m_stageData = stageData;
        BatchEditState = GameEditState.None;
        RefreshFishIf();
    }

    /// <summary>
    /// The fish tools ("FishPanel") show only when the stage edited is a fish stage.
    /// </summary>
    public void RefreshFishIf()
    {
        Transform fishPanel = GetChildComponent<Transform>("FishPanel");
        fishPanel.gameObject.SetActive(m_stageData != null && m_stageData.IsFishStage());
    }
}
