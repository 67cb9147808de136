/*
 * Adds two things to the base block game: the in-game tutorial (FTUE) hooks and a stage editor
 * that changes the board while the game shows it. Editor input comes in as taps, drags, touch-ups,
 * left clicks and right clicks. OnLeftClick sends each click to a per-tool method chosen by
 * UIStageEditor.EditState, and these methods change PlayingStageData together with the block and
 * grid sprites. Each input handler first builds a GameEditRecord and resets the shared editChanged
 * flag. The tool methods set that flag, and the record is pushed on m_historyStageData only when
 * it was set, so OnCtrlZ can pop the record and rebuild the board from it. While edit mode is on,
 * Update also draws the editor overlays every frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using HedgehogTeam.EasyTouch;
using UnityEngine;

/// <summary>
/// Game area used for both play and editing; the fields below hold the tutorial window, editor
/// helpers, the drag snapshot and the undo history.
/// </summary>
public class BlockAreaGameMain:BlockAreaGame
{
    /// <summary>
    /// Editor helper built with this game. The code here sends it fish deletion, portal and
    /// transporter placement, box HP labels and every left click.
    /// </summary>
    protected BlockAreaEditLayer m_editLayer;
    /// <summary>
    /// Tutorial window, fetched from the window manager in the constructor. OnDestroyGameUI sets it
    /// back to null.
    /// </summary>
    protected UIFTUENew m_ftue;
    /// <summary>
    /// Panel shown while a game tutorial runs and hidden again in the ShowFTUE completion callback.
    /// </summary>
    public UIPanel m_ftuePanel;
    /// <summary>
    /// The "BatchMode" child of the game area. It is shown after the first control-click of a
    /// rectangle edit and hidden when the batch ends or is cancelled.
    /// </summary>
    Transform m_batchMode;
    /// <summary>
    /// Shared change flag. Input handlers clear it before editing and read it afterwards; any tool
    /// method that really changes data sets it, and that decides whether an undo record is pushed.
    /// </summary>
    bool editChanged;
    /// <summary>
    /// Which of the three colour slots of a multi-colour cell the next colour click writes. It
    /// cycles 0, 1, 2 and returns to 0 whenever a colour click hits a cell that is not
    /// multi-colour.
    /// </summary>
    int m_multiColorEditIndex;
    /// <summary>
    /// Snapshot held across a terrain drag. A tap or the first move creates it, touch-up pushes it
    /// if something changed, and touch-up then clears it to null.
    /// </summary>
    GameEditRecord oldDataTerrain;

    /// <summary>
    /// Undo history of pre-edit records, newest on top. ClearLogic empties it.
    /// </summary>
    Stack<GameEditRecord> m_historyStageData = new Stack<GameEditRecord>();

    /// <summary>
    /// m_ftue is always null at this point, so it is always fetched from the window manager. The
    /// base class's move-from and move-to tutorial triggers are then bound to that window.
    /// gameAreaObject must already exist, because the BatchMode child is looked up from it.
    /// </summary>
    public BlockAreaGameMain()
    {
        if (m_ftue == null)
        {
            m_ftue = UIWindowManager.Singleton.GetUIWindow<UIFTUENew>();
        }
        TriggerFTUECheckMoveFrom = m_ftue.CheckMoveFrom;
        TriggerFTUECheckMoveTo = m_ftue.CheckMoveTo;

        m_batchMode = gameAreaObject.transform.Find("BatchMode");
        m_editLayer = new BlockAreaEditLayer(this);
    }

    /// <summary>
    /// Also drops all undo records, so a restart cannot bring back editor states from before the
    /// clear.
    /// </summary>
    public override void ClearLogic(bool RestartEffectClear = false)
    {
        base.ClearLogic(RestartEffectClear);

        m_historyStageData.Clear();
    }

    /// <summary>
    /// Drops the references to the game UI windows when that UI is torn down. The overrides below
    /// that call m_gameHead, m_bloomingTimeUI or m_ftue need them to be set again before they run.
    /// </summary>
    public void OnDestroyGameUI()
    {
        m_bloomingTimeUI = null;
        m_showTimeUI = null;
        m_gameHead = null;
        m_ftue = null;
        m_gameMenu = null;
    }

    /// <summary>
    /// Draws the editor overlay after the base update each frame; DrawGraphicsEditor returns at
    /// once outside edit mode.
    /// </summary>
    public override void Update(float dt)
    {
        base.Update(dt);

        DrawGraphicsEditor();
    }

    /// <summary>
    /// Leaves editor display mode. Box layers go back to opaque white (EditorSpecialLayerBox tints
    /// them to alpha 0.8), and any block on a cell with a box layer is hidden again. Blocks on
    /// cells without a box layer are left as they are.
    /// </summary>
    public void CloseEditState()
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                if (m_gridBackImage[i, j] != null && m_gridBackImage[i, j].layerBox != null)
                {
                    m_gridBackImage[i, j].layerBox.color = new Color(1, 1, 1, 1);

                    if (m_blocks[i, j] != null)
                    {
                        m_blocks[i, j].transform.gameObject.SetActive(false);
                    }
                }
            }
        }

        // Random-colour markers are switched off last, using the same cell rules as
        // BlockColorEditState.
        BlockColorEditState(false);
    }

    /// <summary>
    /// Turns the "random colour" marker on or off. Fixed stages (FixupStageInit == 1) list their
    /// random cells explicitly; other stages treat every block as random unless it is marked
    /// special-static.
    /// </summary>
    public void BlockColorEditState(bool b)
    {
        if (PlayingStageData.FixupStageInit == 1)
        {
            BlockColorEditStateFixedUpStage(b);
        }
        else
        {
            BlockColorEditStateDynamicStage(b);
        }
    }

    void BlockColorEditStateFixedUpStage(bool b)
    {
        // The collection is copied to a list before iterating. Each entry is a cell packed as an
        // int and decoded with FromInt into one reused Position.
        var list = PlayingStageData.FixedStageDynamicBlock.ToList();

        var position = new Position();
        for (int i = 0; i < list.Count; i++)
        {
            position.FromInt(list[i]);

            // Listed cells that hold no block are skipped.
            var block = m_blocks[position.x, position.y];
            if (block != null)
            {
                block.ShowRandomColorState(b);
            }
        }
    }

    void BlockColorEditStateDynamicStage(bool b)
    {
        for (int i = 0; i < GameUtil.BlockCountX; i++)
        {
            for (int j = 0; j < GameUtil.BlockCountY; j++)
            {
                // In dynamic stages EditorChangeColor sets SpecialStaticBlocksMap to true when a
                // concrete colour is painted, so those cells never show the random marker.
                var block = m_blocks[i, j];
                if (block != null &&
                    !PlayingStageData.SpecialStaticBlocksMap[i, j])
                {
                    block.ShowRandomColorState(b);
                }
            }
        }
    }

    /// <summary>
    /// Forwards the new step count to the head UI.
    /// </summary>
    protected override void OnStepChange(int step)
    {
        m_gameHead.OnChangeStep(step);
    }

    /// <summary>
    /// A hold tutorial in progress takes priority and is ended. Only when none is holding does a
    /// step change start a new tutorial check.
    /// </summary>
    protected override void CheckFTUEHold(bool stepChange)
    {
        if (m_ftue.IsHolding())
        {
            m_ftue.EndHoldFtue();
        }
        else if (stepChange)
        {
            CheckFTUE();
        }
    }

    /// <summary>
    /// The combo UI is hidden again by a timer after 2.5 seconds, whatever happens in between.
    /// </summary>
    protected override void ShowCombo(int comboCount)
    {
        //射线+连击显示
        m_bloomingTimeUI.ShowBlooming(comboCount);
        timer.AddDelayFunc(2.5f, () => { m_bloomingTimeUI.HideWindow(true); });
    }

    public override void CheckFTUE()
    {
        // Steps already used, as the stage's full limit minus the steps left. For example, a limit
        // of 20 with 18 left gives step 2.
        int step = GlobalVars.CurStageData.StepLimit - PlayingStageData.StepLimit;
        // On stage 1, the first four steps (0 to 3) raise starter steps 4 to 7. Step 2, for
        // example, raises StarterStep value 6. This runs even when no tutorial is needed.
        if (GlobalVars.CurStageNum == 1 && step <= 3) 
        {
            GlobalVars.InvokeStarterStep((StarterStep)(4 + step));
        }

        // Without a pending tutorial, the pre-game item check runs instead and nothing else
        // happens.
        if (!GameUtil.CheckNeedFTUE())
        {
            SingletonClass<PreGameItem>.Singleton.CheckPreGameItem();
            return;
        }

        List<FtueItem> ftueList = FtueManager.Instance.CurrentFtue.GetGameFtue(step);
        // A tutorial is shown only when the current FTUE is of the game type, not yet finished,
        // and has items for this exact step.
        if (FtueManager.Instance.CurrentFtue.ftueType == FtueType.Game && 
            !FtueManager.Instance.CurrentFtue.finished && 
            ftueList.Count > 0)
        {
            // Moves are turned off while blocks are dropping, so the player cannot act before the
            // tutorial takes over.
            EnableMoveWhenDroping = false;
            
            FtueManager.Instance.ChangeUIParent(false);

            m_ftue.LoadFtueData(ftueList);
            m_ftuePanel.gameObject.SetActive(true);
            // The completion callback reverses the setup: highlight off, flow back to playing,
            // panel hidden, saved help blocks cleared, then Help runs again.
            m_ftue.ShowFTUE(() =>
            {
                m_ftue.HideHighLight();
                SetGameFlow(TGameFlow.EGameState_Playing);
                m_ftuePanel.gameObject.SetActive(false);
                ClearSaveHelpBlocks();
                Help();
            });

            // The flow switches to the FTUE state after ShowFTUE is called; the callback above
            // switches it back to playing.
            SetGameFlow(TGameFlow.EGameState_FTUE);
        }
    }

    /// <summary>
    /// Returns true, which consumes the tap, only when an item is active and the tapped cell is off
    /// the board (GridData 0); that also cancels the item UI. A hammer on a valid target only
    /// selects it and returns false.
    /// </summary>
    protected override bool OnTapUseItem(Position p)
    {
        CapBlock block = GetBlock(p.x, p.y);
        if (GlobalVars.UsingItem != PurchasedItem.None)
        {
            if (PlayingStageData.GridData[p.x, p.y] == 0)
            {
                m_gameHead.HideUseItemState();
                return true;
            }
            if (GlobalVars.UsingItem == PurchasedItem.ItemInGame_Hammer)
            {
                if (CanHammerEat(p))
                {
                    m_gameHead.SelectTarget(p);
                }
            }
        }
        return false;
    }

    protected override void EndFTUE()
    {
        m_ftue.EndFTUE();
    }

    protected override void FTUEHideHighLight()
    {
        m_ftue.HideHighLight();
    }

    /// <summary>
    /// Terrain painting shared by tap and drag. Touches over GUI, from any finger but the first,
    /// while the board can't move, or outside the board are ignored.
    /// </summary>
    public void OnEditorTerrain(Gesture ges)
    {
        if (ges.isOverGui)
        {
            return;
        }

        if (ges.fingerIndex != 0)
        {
            return;
        }

        if (!IsMovable())
        {
            return;
        }

        Position p = TranslateTouch(ges.position);

        if (!p.IsAvailable())
        {
            return;
        }

        if (UIStageEditor.EditState == GameEditState.EditTerrain)
        {
            //edit
            if (GlobalVars.EditingGrid == GridFlag.None)
            {
                PlayingStageData.RemoveAllFlags(p.x, p.y);
                MakeSpriteFree(p);
                PlayingStageData.StaticBlockMap.Remove(p.ToInt());
                PlayingStageData.SetPowerDown(p.x,p.y, PowerDownEnum.None);

                PlayingStageData.DelSpecialLayers(p);
                m_editLayer.DeleteFish(p.x, p.y);
            }
            else if (GlobalVars.EditingGrid == GridFlag.NotGenerateCap)
            {
                MakeSpriteFree(p);
                PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GenerateCap);
                PlayingStageData.AddFlag(p.x, p.y, GridFlag.NotGenerateCap);
            }
            else
            {
                PlayingStageData.AddFlag(p.x, p.y, GlobalVars.EditingGrid);
            }

            // The cell's background is rebuilt first. The zone's corner angles and background are
            // then recomputed, because neighbouring cells draw their edges from this cell's
            // presence.
            RefreshBackImageEditor(p);

            //周围的地块
            m_gameZone.ReleaseAngles();
            m_gameZone.ProcessAngles4Dir();
            m_gameZone.PrepareBackground();

            editChanged = true;
        }
    }

    /// <summary>
    /// A single tap is one undo step: a snapshot is taken first and pushed only if the terrain edit
    /// changed something. oldDataTerrain is not cleared here; OnTouchUpEditor does that.
    /// </summary>
    public void OnTapEditor(Gesture ges)
    {
        if (UIStageEditor.EditState == GameEditState.EditTerrain)
        {
            editChanged = false;
            oldDataTerrain = new GameEditRecord(this);
            
            OnEditorTerrain(ges);
            
            if (editChanged)
            {
                m_historyStageData.Push(oldDataTerrain);
            }
        }
    }

    public void OnTouchMoveEditor(Gesture ges)
    {
        if (UIStageEditor.EditState == GameEditState.EditTerrain)
        {
            // The snapshot is taken only on the first move of a drag and editChanged is not reset
            // on later moves, so a whole stroke is undone as one step.
            if (oldDataTerrain == null)
            {
                editChanged = false;
                oldDataTerrain = new GameEditRecord(this);
            }

            OnEditorTerrain(ges);
        }
    }

    /// <summary>
    /// Ends a terrain stroke: the stroke's snapshot is pushed if anything changed, then the drag
    /// state is reset for the next one.
    /// </summary>
    public void OnTouchUpEditor()
    {
        if (UIStageEditor.EditState == GameEditState.EditTerrain)
        {
            if (editChanged)
            {
                m_historyStageData.Push(oldDataTerrain);
            }

            oldDataTerrain = null;
            editChanged = false;
        }
    }

    /// <summary>
    /// Main left-click dispatcher for the editor. It ignores clicks outside edit mode, off the
    /// board, or on cells that are not part of the grid (GridData 0).
    /// </summary>
    public void OnLeftClick(Vector2 pos, bool control)
    {
        if (!GlobalVars.EditStageMode)
        {
            return;
        }

        Position p = TranslateTouch(pos);

        if (!p.IsAvailable())
        {
            return;
        }

        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        bool batch = false;
        // Control only stays set for tools that support rectangle edits. For any other tool a
        // control-click acts like a plain click.
        if (control)
        {
            control = false;
            if (UIStageEditor.EditState == GameEditState.ChangeColor)
                control = true;
            if (UIStageEditor.EditState == GameEditState.ChangeSpecial)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditPowerDown)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditIce)
                control = true;
            if (UIStageEditor.EditState == GameEditState.DeleteNormalBlockLayer)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerBox)
                control = true;
            if (UIStageEditor.EditState == GameEditState.DeleteSpecialLayerBox)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCage)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCageIce)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerSand)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCream)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCreamEmpty)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerPlaneApron)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerSelfGrowIce)
                control = true;
            if (UIStageEditor.EditState == GameEditState.EditSpecialLayerColorBox)
                control = true;
        }

        editChanged = false;
        //record old stage data
        GameEditRecord old = new GameEditRecord(this);

        // Batch state machine. A control-click with no batch pending stores the start corner,
        // shows the marker, and still edits that one cell. A control-click in the same tool then
        // sets batch, and the tool's EditorAction covers the whole rectangle. A control-click
        // while another tool's batch is pending keeps that pending batch and edits one cell. A
        // plain click cancels any pending batch.
        if (control)
        {
            if (UIStageEditor.BatchEditState == GameEditState.None)
            {
                UIStageEditor.BatchEditState = UIStageEditor.EditState;
                m_batchMode.gameObject.SetActive(true);
                UIStageEditor.BatchStart.Set(p.x, p.y);
            }
            else if (UIStageEditor.BatchEditState == UIStageEditor.EditState)
            {
                batch = true;
            }
        }
        else
        {
            UIStageEditor.BatchEditState = GameEditState.None;
            m_batchMode.gameObject.SetActive(false);
        }

        if (!GlobalVars.EditStageMode)
        {
            return;
        }

        // Each tool is tested separately; EditState holds one value, so at most one of these
        // blocks matches. The editor layer at the end sees every click.
        if (UIStageEditor.EditState == GameEditState.ChangeColor)
        {
            EditorAction(EditorChangeColor, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.ChangeSpecial)
        {
            EditorAction(EditorChangeSpecial, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditPowerDown)
        {
            EditorAction(EditorChangePowerDown, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditIce)
        {
            EditorAction(EditorChangeIce, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditStageGrid)
        {
            // Grid flag edits are never batched.
            EditorChangeGrid(p);
        }

        if (UIStageEditor.EditState == GameEditState.EditPortal)
        {
            if (m_editLayer.SetPortal(p.x, p.y, PortalFlag.Normal))
            {
                ClearPortalGameObject();
                m_gameTransporter.GeneratePortalGameObject();
                editChanged = true;
            }
        }

        if (UIStageEditor.EditState == GameEditState.EditPortalInvisible)
        {
            if (m_editLayer.SetPortal(p.x, p.y, PortalFlag.Invisible))
            {
                ClearPortalGameObject();
                m_gameTransporter.GeneratePortalGameObject();
                editChanged = true;
            }
        }

        if (UIStageEditor.EditState == GameEditState.EditPortalTransporter)
        {
            if (m_editLayer.SetTransporter(p.x, p.y))
            {
                ClearPortalGameObject();
                m_gameTransporter.GeneratePortalGameObject();
                editChanged = true;
            }
        }

        if (UIStageEditor.EditState == GameEditState.DelPortalIce)
        {
            if (m_editLayer.DelPortal(p.x, p.y))
            {
                ClearPortalGameObject();
                m_gameTransporter.GeneratePortalGameObject();
                editChanged = true;
            }

            PlayingStageData.RemoveAllIce(p);
            RefreshBackImageEditor(p);
        }

        if (UIStageEditor.EditState == GameEditState.EditRope)
        {
            // EditingRopeDir is indexed by TDirection, and every selected direction is applied.
            for (int i = 0; i < UIStageEditor.EditingRopeDir.Length; i++)
            {
                if (UIStageEditor.EditingRopeDir[i])
                {
                    TDirection direction = (TDirection)i;

                    if (!PlayingStageData.RopeMap[i][p.x, p.y])
                    {
                        // Ropes are stored only as Left or Up edges of a cell. A Right rope on
                        // (x,y) becomes a Left rope on (x+1,y), and a Down rope on (x,y) becomes
                        // an Up rope on (x,y+1); the neighbour cell is the one redrawn.
                        if (direction == TDirection.EDir_Left || direction == TDirection.EDir_Up)
                        {
                            PlayingStageData.AddRope(p.x, p.y, direction);

                            RefreshBackImageEditor(p);
                        }

                        if (direction == TDirection.EDir_Right)
                        {
                            PlayingStageData.AddRope(p.x + 1, p.y, TDirection.EDir_Left);

                            RefreshBackImageEditor(new Position(p.x + 1, p.y));
                        }

                        if (direction == TDirection.EDir_Down)
                        {
                            PlayingStageData.AddRope(p.x, p.y + 1, TDirection.EDir_Up);

                            RefreshBackImageEditor(new Position(p.x, p.y + 1));
                        }
                    }

                    // This is counted as a change for every selected direction, even when nothing
                    // new was added.
                    editChanged = true;
                }
            }
        }

        // Removes all four rope edges that touch the cell: its own Up and Left edges, the Left
        // edge of the cell to the right and the Up edge of the cell below. Only cells that lost a
        // rope are redrawn.
        if (UIStageEditor.EditState == GameEditState.DeleteRope)
        {
            if (PlayingStageData.DelRope(p.x, p.y, TDirection.EDir_Up))
            {
                RefreshBackImageEditor(p);
            }

            if (PlayingStageData.DelRope(p.x, p.y, TDirection.EDir_Left))
            {
                RefreshBackImageEditor(p);
            }

            if (PlayingStageData.DelRope(p.x + 1, p.y, TDirection.EDir_Left))
            {
                RefreshBackImageEditor(new Position(p.x + 1, p.y));
            }

            if (PlayingStageData.DelRope(p.x, p.y + 1, TDirection.EDir_Up))
            {
                RefreshBackImageEditor(new Position(p.x, p.y + 1));
            }

            editChanged = true;
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerBox ||
            UIStageEditor.EditState == GameEditState.EditSpecialLayerColorBox)
        {
            EditorAction(EditorSpecialLayerBox, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.DeleteSpecialLayerBox)
        {
            EditorAction(EditorDeleteSpecialLayerBox, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCage)
        {
            EditorAction(EditorSpecialLayerCage, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCageIce)
        {
            EditorAction(EditorSpecialLayerCageIce, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerSand)
        {
            EditorAction(EditorSpecialLayerSand, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCream)
        {
            EditorAction(EditorSpecialLayerCream, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerCreamEmpty)
        {
            EditorAction(EditorSpecialLayerCreamEmpty, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.DeleteNormalBlockLayer)
        {
            EditorAction(EditorDeleteNormalBlockLayer, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.DeleteSpecialLayerCream)
        {
            EditorAction(EditorDeleteSpecialLayerCream, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerPlaneApron)
        {
            EditorAction(EditorSpecialLayerPlaneApron, p, batch);
        }

        if (UIStageEditor.EditState == GameEditState.EditSpecialLayerSelfGrowIce)
        {
            EditorAction(EditorSpecialLayerSelfGrowIce, p, batch);
        }

        // The editor layer gets every click whatever the tool, and its true result also counts as
        // a change.
        if (m_editLayer.OnTapEditor(p))
        {
            editChanged = true;
        }

        //push edit record
        if (editChanged)
        {
            // The record taken before any tool ran becomes the undo point for this click,
            // including a whole batch rectangle.
            m_historyStageData.Push(old);
        }

        editChanged = false;
    }

    /// <summary>
    /// Control-right-click erases the terrain; a plain right-click clears only the block contents,
    /// layers and ice of the cell. Both go through the usual snapshot-and-push undo pattern.
    /// </summary>
    public void OnRightClickEditor(Vector2 pos, bool control)
    {
        Position p = TranslateTouch(pos);

        if (!p.IsAvailable())
        {
            return;
        }

        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        GameEditRecord old = new GameEditRecord(this);
        //record old stage data
        editChanged = false;

        if (control)
        {
            RightClickDeleteTerrain(p);
        }
        else
        {
            RightClickDeleteBlock(p);
        }

        //push edit record
        if (editChanged)
        {
            m_historyStageData.Push(old);
        }
        editChanged = false;
    }

    /// <summary>
    /// Undo. The top record's stage data replaces PlayingStageData, the editor UI is given it, and
    /// then every cell is brought back in line with the record's blocks and grid.
    /// </summary>
    public void OnCtrlZ()
    {
        if (m_historyStageData.Count > 0)
        {
            //pop current status
            GameEditRecord old = m_historyStageData.Pop();

            //reset status to old
            PlayingStageData = old.stageData;

            UIStageEditor e = UIWindowManager.Singleton.GetUIWindow<UIStageEditor>();
            e.ResetStageData(PlayingStageData);

            BlockData oldBlock;
            for (int i = 0; i < GameUtil.BlockCountX; i++)
            {
                for (int j = 0; j < GameUtil.BlockCountY; j++)
                {
                    oldBlock = old.blocks[i, j];

                    // Cells that had no block in the record lose their current block. Cells that
                    // had one get a block created if needed, with the saved fields copied in and
                    // the sprite redrawn.
                    if (oldBlock == null)
                    {
                        if (m_blocks[i, j] != null)
                        {
                            MakeSpriteFree(i, j);
                        }
                    }
                    else
                    {
                        if (m_blocks[i, j] == null)
                        {
                            CreateBlock(i, j, false);
                        }
                        m_blocks[i, j].ShallowCopy(old.blocks[i, j]);
                        m_blocks[i, j].RefreshBlockSprite(true);
                    }

                    // Grid sprites are created for cells that exist in the restored grid but have
                    // none. Every present sprite has its layers rebuilt, and its block is made
                    // visible in case CloseEditState hid it.
                    if (PlayingStageData.GridData[i, j] != 0 && m_gridBackImage[i, j] == null)
                    {
                        m_gridBackImage[i, j] = new GridSprites(this, i, j, m_gridDatas[i, j]);
                    }

                    if (m_gridBackImage[i, j] != null)
                    {
                        if (m_blocks[i, j] != null)
                        {
                            m_blocks[i, j].transform.gameObject.SetActive(true);
                        }

                        m_gridBackImage[i, j].DestoryLayers();
                        m_gridBackImage[i, j].Refresh();
                    }
                }
            }

            // Switching the random-colour markers off and then on redraws them for the restored
            // stage's rules.
            BlockColorEditState(false);
            BlockColorEditState(true);

            // Portals, fish, fruit exits and the zone are all built from stage data, so each is
            // regenerated from the restored data.
            ClearPortalGameObject();
            m_gameTransporter.GeneratePortalGameObject();
            UIWindowManager.Singleton.GetUIWindow<UIStageEditor>().RefreshFishIf();  
            GenerateFishObject();

            DestoryFruitExitSprites();
            InitFruitExitSprites();
            
            m_gameZone.Refresh();
        }
    }

    /// <summary>
    /// Full terrain erase, the same steps as the None branch of OnEditorTerrain but with no check
    /// of the current tool. Neighbour angles and the background are recomputed afterwards.
    /// </summary>
    public void RightClickDeleteTerrain(Position p)
    {
        //delete the terrain data!
        PlayingStageData.RemoveAllFlags(p.x, p.y);
        MakeSpriteFree(p);
        PlayingStageData.StaticBlockMap.Remove(p.ToInt());
        PlayingStageData.SetPowerDown(p.x, p.y, PowerDownEnum.None);

        PlayingStageData.DelSpecialLayers(p);
        m_editLayer.DeleteFish(p.x, p.y);

        RefreshBackImageEditor(p);

        //周围的地块
        m_gameZone.ReleaseAngles();
        m_gameZone.ProcessAngles4Dir();
        m_gameZone.PrepareBackground();

        editChanged = true;
    }

    /// <summary>
    /// Clears what sits on a cell (block, special layers, ice) but keeps its terrain flags. It
    /// returns without a change outside edit mode or for an invalid position.
    /// </summary>
    public void RightClickDeleteBlock(Position p)
    {
        if (!GlobalVars.EditStageMode)
        {
            return;
        }

        if (!p.IsAvailable())
        {
            return;
        }

        if (m_blocks[p.x, p.y] != null)
        {
            MakeSpriteFree(p.x,p.y); 
        }

        PlayingStageData.DelSpecialLayers(p);
        PlayingStageData.RemoveAllIce(p);
        RefreshBackImageEditor(p);

        editChanged = true;
    }

    /// <summary>
    /// Rebuilds one cell's background. Old layers are destroyed first; a cell still on the grid
    /// gets its sprite created if missing and refreshed, while a cell removed from the grid has its
    /// sprite reference dropped.
    /// </summary>
    public void RefreshBackImageEditor(Position p)
    {
        if (m_gridBackImage[p.x, p.y] != null)
        {
            m_gridBackImage[p.x, p.y].DestoryLayers();
        }

        if (PlayingStageData.GridData[p.x, p.y] != 0)
        {
            if (m_gridBackImage[p.x, p.y] == null)
            {
                m_gridBackImage[p.x, p.y] = new GridSprites(this, p.x, p.y, m_gridDatas[p.x, p.y]);
            }

            m_gridBackImage[p.x, p.y].Refresh();
        }
        else
        {
            m_gridBackImage[p.x, p.y] = null;
        }
    }

    /// <summary>
    /// Per-frame editor overlay. For every cell in the visible range it draws a marker for each
    /// birth flag, then optional debug text and the portal end markers.
    /// </summary>
    void DrawGraphicsEditor()
    {
        if (!GlobalVars.EditStageMode)
            return;

        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (int j = BlockYStart; j <= BlockYEnd; j++)
            {
                // Markers are drawn at depth 20000 so they sit above the board, and the depth is
                // reset to 0 afterwards.
                UIDrawer.Singleton.CurDepth = 20000;
                int x = GetXPos(i);
                Vector3 localPosition = gameAreaObject.transform.localPosition;
                // Birth markers use the cell position plus the game area's local offset because
                // they are drawn without a parent.
                int x2 = x + (int)localPosition.x;
                int y = GetYPos(i, j) + (int)gameAreaObject.transform.localPosition.y;
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.Birth))
                {
                    // The sprite key is made per cell as j*100+i; cell (3,2), for example, gives
                    // "Birth_203". Each birth type uses a different offset, (0,0), (10,0), (20,0),
                    // (10,20), (20,20) and (30,20), so several markers on one cell do not overlap.
                    string text = "Birth_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text, x2, y, "Birth", 0, 0, null);
                }
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.GiftBirth))
                {
                    string text2 = "Birth1_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text2, x2 + 10, y, "Birth1", 0, 0, null);
                }
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.TimeBombBirth))
                {
                    string text3 = "Birth2_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text3, x2 + 20, y, "Birth2", 0, 0, null);
                }
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.NutBirth))
                {
                    string text4 = "Birth4_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text4, x2 + 10, y + 20, "Birth4", 0, 0, null);
                }
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.RandomBoxBirth))
                {
                    string text5 = "Birth5_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text5, x2 + 20, y + 20, "Birth5", 0, 0, null);
                }
                if (PlayingStageData.CheckGridFlag(i, j, GridFlag.RuneBirth))
                {
                    string text6 = "Birth6_" + (j * 100 + i);
                    UIDrawer.Singleton.DrawSprite(text6, x2 + 30, y + 20, "Birth6", 0, 0, null);
                }
                UIDrawer.Singleton.CurDepth = 0;
                if (PlayingStageData.IsFishStage())
                {
                    // On fish stages, a target marker is drawn where a bear starts. Its key is
                    // j*10+i, so (3,2) gives "fishtarget23". It is parented to the caps pool, so
                    // no area offset is added.
                    BearData bearData = PlayingStageData.BearGameList.FirstOrDefault(p => p.StartPos.x == i && p.StartPos.y == j);
                    if (bearData != null)
                    {
                        UIDrawer.Singleton.CurDepth = 200;
                        UIDrawer.Singleton.DrawSprite("fishtarget" + (j * 10 + i), GetXPos(i) + 20, GetYPos(i, j) + 20, "fishtarget", 0, 0, m_capsPool.transform);
                        UIDrawer.Singleton.CurDepth = 0;
                    }
                }
            }
        }

        if (GlobalVars.ShowXYInfo || GlobalVars.ShowFlagInfo)
        {
            for (int i = BlockXStart; i <= BlockXEnd; i++)
            {
                for (int j = BlockYStart; j <= BlockYEnd; j++)
                {
                    if (GlobalVars.ShowFlagInfo)
                    {
                        // The flag debug text lists ice codes for the cell and is drawn even when
                        // the string is empty.
                        var p = new Position(i, j);
                        string strFlag = string.Empty;
                        if (PlayingStageData.CheckGridFlag(p.x, p.y, GridFlag.Ice))
                        {
                            strFlag += "JL,";
                        }
                        if (PlayingStageData.CheckGridFlag(p.x, p.y, GridFlag.IceDouble))
                        {
                            strFlag += "JL2,";
                        }

                        UIDrawer.Singleton.DrawText("FlagInfo" + p.ToInt(),
                            GetXPos(p.x) - 30, GetYPos(p.x, p.y) - 30, strFlag, m_capsPool, 20);
                    }

                    // Coordinate labels are drawn only for cells that are on the grid.
                    if (GlobalVars.ShowXYInfo && PlayingStageData.GridData[i, j] != 0)
                    {
                        int x = GetXPos(i) + (int)gameAreaObject.transform.localPosition.x - 30;
                        int y = GetYPos(i, j) + (int)gameAreaObject.transform.localPosition.y - 30;

                        
                        UIDrawer.Singleton.CurDepth = 150;
                        UIDrawer.Singleton.DrawText(i.ToString() + ", " + j.ToString(), x, y, i.ToString() + ", " + j.ToString(), null, 20);
                        UIDrawer.Singleton.CurDepth = 0;

                    }
                }
            }
        }

        // Each portal gets a start marker at its from cell and an end marker at its to cell, keyed
        // by its map key.
        foreach (KeyValuePair<int, Portal> keyValuePair in PlayingStageData.PortalToMap)
        {
            int x = GetXPos(keyValuePair.Value.from.x) + (int)gameAreaObject.transform.localPosition.x;
            int y = GetYPos(keyValuePair.Value.from.x, keyValuePair.Value.from.y) + (int)gameAreaObject.transform.localPosition.y;
            UIDrawer.Singleton.DrawSprite("InviPortalStart" + keyValuePair.Key, x, y, "InviPortalStart", 0, 0, null);
            x = GetXPos(keyValuePair.Value.to.x) + (int)gameAreaObject.transform.localPosition.x;
            y = GetYPos(keyValuePair.Value.to.x, keyValuePair.Value.to.y) + (int)gameAreaObject.transform.localPosition.y;
            UIDrawer.Singleton.DrawSprite("InviPortalEnd" + keyValuePair.Key, x, y, "InviPortalEnd", 0, 0, null);
        }
    }

    /// <summary>
    /// Recounts fruit blocks in the visible range from zero, so repeated edits never drift the
    /// count.
    /// </summary>
    void CountFruitNums()
    {
        m_gameFruit.giftCount = 0;
        for (int i = BlockXStart; i <= BlockXEnd; i++)
        {
            for (var j = BlockYStart; j <= BlockYEnd; j++)
            {
                if (m_blocks[i, j] == null)
                {
                    continue;
                }
                if (m_blocks[i, j].color == TBlockColor.Fruit)
                {
                    m_gameFruit.giftCount++;
                }
            }
        }
    }

    /// <summary>
    /// On a cell with the MultiColor power-down, a colour click fills the next of its three colour
    /// slots and returns true, so EditorChangeColor stops there. Four clicks, for example, write
    /// slots 0, 1, 2 and then 0 again. The cell's data is created on first use. On any other cell
    /// the slot index resets to 0 and the method returns false.
    /// </summary>
    bool EditMultiColor(Position p)
    {
        if (PlayingStageData.PowerDownData[p.x, p.y] == (int)PowerDownEnum.MultiColor)
        {
            if (PlayingStageData.FixedMultiBlock[p.x, p.y] == null)
            {
                PlayingStageData.FixedMultiBlock[p.x, p.y] = new StageBlockMulti();
            }
            StageBlockMulti stageBlockMulti = PlayingStageData.FixedMultiBlock[p.x, p.y];
            stageBlockMulti.colors[m_multiColorEditIndex] = GlobalVars.EditingColor;
            m_multiColorEditIndex++;
            m_multiColorEditIndex %= 3;
            m_gridBackImage[p.x, p.y].UpdateMultiColor();
            return true;
        }
        m_multiColorEditIndex = 0;
        return false;
    }

    /// <summary>
    /// Colours whose placement affects the surrounding cells turn ClearAround on. This method never
    /// turns it off.
    /// </summary>
    void EditorRefreshClearAround()
    {
        //cause color change, using glob var
        if (GlobalVars.EditingColor == TBlockColor.Step || 
            GlobalVars.EditingColor == TBlockColor.SandBlock ||
            GlobalVars.EditingColor == TBlockColor.Nut1 || 
            GlobalVars.EditingColor == TBlockColor.Nut2)
        {
            ClearAround = true;
        }
    }

    /// <summary>
    /// Runs a tool on one cell, or on the whole rectangle when a batch is being finished.
    /// </summary>
    void EditorAction(Action<Position> action, Position p, bool batch)
    {
        if (batch)
        {
            EditorBatch(p, action);
        }
        else
        {
            action(p);
        }
    }

    /// <summary>
    /// The two corners are put in order, so the click can be on any side of the start. The
    /// rectangle is inclusive: start (2,3) and click (5,1), for example, cover x 2 to 5 and y 1 to
    /// 3, which is 12 cells. Batch mode ends afterwards.
    /// </summary>
    void EditorBatch(Position p, Action<Position> action)
    {
        int xs = Math.Min(p.x, UIStageEditor.BatchStart.x);
        int xe = Math.Max(p.x, UIStageEditor.BatchStart.x);
        int ys = Math.Min(p.y, UIStageEditor.BatchStart.y);
        int ye = Math.Max(p.y, UIStageEditor.BatchStart.y);

        for (int i = xs; i <= xe; i++)
        {
            for (int j = ys; j <= ye; j++)
            {
                action(new Position(i, j));
            }
        }

        UIStageEditor.BatchEditState = GameEditState.None;
        m_batchMode.gameObject.SetActive(false);
    }

    //点一下 左键
    void EditorChangeColor(Position p)
    {
        // A multi-colour cell only cycles its slot colours and takes no other change.
        if (EditMultiColor(p))
        {
            return;
        }

        // Painting a colour removes any power-down on the cell.
        if (PlayingStageData.GetPowerDown(p.x, p.y) != PowerDownEnum.None)
        {
            PlayingStageData.SetPowerDown(p.x, p.y, PowerDownEnum.None);
            RefreshBackImage(p);
        }

        //edit
        PlayingStageData.AddFlag(p.x, p.y, GridFlag.GenerateCap);
        PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.NotGenerateCap);

        if (m_blocks[p.x, p.y] == null)
        {
            CreateBlock(p.x, p.y, false);
        }

        // The nut count goes up only when a nut colour is painted on a block that is not already a
        // nut, so repainting a nut does not count it twice.
        if (!m_blocks[p.x, p.y].IsNut())
        {
            if (GlobalVars.EditingColor == TBlockColor.Nut1 ||
                GlobalVars.EditingColor == TBlockColor.Nut2)
            {
                NutCount++;
            }
        }

        // A sand block leaves the sand layer before it is repainted; it is added back below only
        // if the new colour is sand again.
        if (m_blocks[p.x, p.y].color == TBlockColor.SandBlock)
        {
            m_sandLayer.Remove(p.x, p.y);
        }

        // Step and sand blocks take their HP from the editor; other colours use the plain
        // ChangeColor. None leaves the block's colour as it is and only marks it random below.
        if (GlobalVars.EditingColor == TBlockColor.Step)
        {
            m_blocks[p.x,p.y].ChangeColor(GlobalVars.EditingColor, UIStageEditor.EditingColorHp);
        }
        else if (GlobalVars.EditingColor == TBlockColor.SandBlock)
        {
            m_blocks[p.x,p.y].ChangeColor(GlobalVars.EditingColor, UIStageEditor.EditingColorHp);
            m_sandLayer.EditorAddSand(p.x, p.y);
            HasSand = true;
        }
        else if (GlobalVars.EditingColor != TBlockColor.None)
        {
            m_blocks[p.x,p.y].ChangeColor(GlobalVars.EditingColor);
        }

        if (GlobalVars.EditingColor == TBlockColor.Fruit)
        {
            CountFruitNums();
        }

        //改变颜色是会使用随机颜色了
        if (PlayingStageData.FixupStageInit == 1)
        {
            if (GlobalVars.EditingColor == TBlockColor.None &&
                !PlayingStageData.FixedStageDynamicBlock.Contains(p.ToInt()))
            {
                m_blocks[p.x, p.y].ShowRandomColorState(true);
                PlayingStageData.FixedStageDynamicBlock.Add(p.ToInt());
            }

            if (GlobalVars.EditingColor != TBlockColor.None &&
                PlayingStageData.FixedStageDynamicBlock.Contains(p.ToInt()))
            {
                m_blocks[p.x, p.y].ShowRandomColorState(false);
                PlayingStageData.FixedStageDynamicBlock.Remove(p.ToInt());
            }
        }
        else
        {
            if (GlobalVars.EditingColor == TBlockColor.None)
            {
                PlayingStageData.SpecialStaticBlocksMap[p.x, p.y] = false;
                m_blocks[p.x, p.y].ShowRandomColorState(true);
            }
            if (GlobalVars.EditingColor != TBlockColor.None)
            {
                PlayingStageData.SpecialStaticBlocksMap[p.x, p.y] = true;
                m_blocks[p.x, p.y].ShowRandomColorState(false);
            }
        }

        EditorRefreshClearAround();
        editChanged = true;
    }

    /// <summary>
    /// Changes the special type only when a block exists, keeping its colour. Planes also take the
    /// editor HP, and the depth is reset for the new sprite.
    /// </summary>
    void EditorChangeSpecial(Position p)
    {
        if (m_blocks[p.x, p.y] != null)
        {
            if (GlobalVars.EditingSpecial == TSpecialBlock.Plane)
            {
                m_blocks[p.x, p.y].ChangeSpecial(GlobalVars.EditingSpecial, m_blocks[p.x, p.y].color, UIStageEditor.EditingHp);
            }
            else
            {
                m_blocks[p.x, p.y].ChangeSpecial(GlobalVars.EditingSpecial, m_blocks[p.x, p.y].color);
            }
            
            m_blocks[p.x, p.y].SetDepthByPosition(p.x, p.y); //设置深度
            editChanged = true;
        }
    }

    void EditorChangePowerDown(Position p)
    {
        //edit
        PowerDownEnum powerDown = GlobalVars.EditingPowerDown;

        // Applying MultiColor to a cell that already has MultiColor switches it off and gives the
        // cell back a block. Like the flag swap below, this marks the cell as one that does not
        // generate caps.
        if (powerDown == PowerDownEnum.MultiColor &&
            PlayingStageData.GetPowerDown(p.x, p.y) == PowerDownEnum.MultiColor)
        {
            PlayingStageData.SetPowerDown(p.x, p.y, PowerDownEnum.None);
            RefreshBackImageEditor(p);

            CreateBlock(p.x, p.y, true);
            PlayingStageData.AddFlag(p.x, p.y, GridFlag.NotGenerateCap);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GenerateCap);
            return;
        }

        // Any other power-down frees the block and stops the cell from generating caps before the
        // new value is stored.
        MakeSpriteFree(p);

        PlayingStageData.AddFlag(p.x, p.y, GridFlag.NotGenerateCap);
        PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GenerateCap);

        PlayingStageData.SetPowerDown(p.x, p.y, powerDown);

        // Values 1 to 6 set the cell HP to the value itself; 4, for example, gives HP 4. The stone
        // count is then recalculated.
        if ((int)powerDown >= 1 && (int)powerDown <= 6)
        {
            m_gridDatas[p.x, p.y].HP = (int)powerDown - 1 + 1;
            PlayingStageData.CalcStoneCount();
        }

        if (powerDown == PowerDownEnum.Flower ||
            ((int)powerDown >= 10 && (int)powerDown <= 15))
        {
            PlayingStageData.CalcSeedAndNestCount();
        }

        // Values 10 to 15 also place a block of colour 36 + (value - 10) with HP 3; value 12, for
        // example, gives colour 38.
        if ((int)powerDown >= 10 && (int)powerDown <= 15)
        {
            TBlockColor color = (TBlockColor)(36 + ((int)powerDown - 10));
            CreateBlock(p.x, p.y, false);
            m_blocks[p.x, p.y].ChangeColor(color, 3);
        }

        ClearAround = true;

        //edit
        editChanged = true;

        RefreshBackImageEditor(p);
    }

    /// <summary>
    /// Replaces the cell's ice. Cells off the grid and transporter cells are skipped. An
    /// EditingGrid of 0 only erases the ice; otherwise the chosen flag and GenerateCap are added.
    /// </summary>
    void EditorChangeIce(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }
        if (m_gameTransporter.transporterMap[p.x, p.y])
        {
            return;
        }

        PlayingStageData.RemoveAllIce(p);
        if (GlobalVars.EditingGrid != 0)
        {
            PlayingStageData.AddFlag(p.x, p.y, GridFlag.GenerateCap);
            PlayingStageData.AddFlag(p.x, p.y, GlobalVars.EditingGrid);
        }
        RefreshBackImageEditor(p);

        editChanged = true;
    }

    /// <summary>
    /// Adds a box with the editor HP, locks the block under it and makes it visible. The box is
    /// tinted to alpha 0.8 so the block shows through in the editor; CloseEditState puts the tint
    /// back to opaque.
    /// </summary>
    void EditorSpecialLayerBox(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }
        ClearAround = true;

        PlayingStageData.AddBox(p, UIStageEditor.EditingHp);

        RefreshBackImageEditor(p);
        if (m_blocks[p.x, p.y] != null)
        {
            m_blocks[p.x, p.y].CurState = BlockState.Locked;
            m_blocks[p.x, p.y].transform.gameObject.SetActive(true);
        }

        if (m_gridBackImage[p.x, p.y] != null && m_gridBackImage[p.x, p.y].layerBox != null)
        {
            m_gridBackImage[p.x, p.y].layerBox.color = new Color(1, 1, 1, 0.8f);
        }

        m_editLayer.RefreshBoxHp(p.x,p.y,UIStageEditor.EditingHp);

        editChanged = true;
    }

    /// <summary>
    /// Adds a cage whose level is the editor HP cast to TCage, and locks and redraws the block if
    /// there is one.
    /// </summary>
    void EditorSpecialLayerCage(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        PlayingStageData.AddCage(p, UIStageEditor.EditingHp);

        if (m_blocks[p.x, p.y] != null)
        {
            m_blocks[p.x, p.y].cage = (TCage)UIStageEditor.EditingHp;
            m_blocks[p.x, p.y].CurState = BlockState.Locked;
            m_blocks[p.x, p.y].RefreshBlockSprite(true);
        }

        editChanged = true;
    }

    /// <summary>
    /// Sets the block's cage ice level from the editor HP cast to TCageIce. Cells without a block
    /// are still counted as changed.
    /// </summary>
    void EditorSpecialLayerCageIce(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        if (m_blocks[p.x, p.y] != null)
        {
            m_blocks[p.x, p.y].cageIce = (TCageIce)UIStageEditor.EditingHp;
            m_blocks[p.x, p.y].RefreshBlockSprite(true);
        }

        editChanged = true;
    }

    /// <summary>
    /// The sand level comes from the editor HP and applies only to an existing block. The sand
    /// layer entry is added even when the cell has no block.
    /// </summary>
    void EditorSpecialLayerSand(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0) 
        {
            return;
        }

        if (m_blocks[p.x, p.y] != null)
        {
            m_blocks[p.x, p.y].sand = (TSand)UIStageEditor.EditingHp;
            m_blocks[p.x, p.y].RefreshBlockSprite(true);
            ClearAround = true;
            HasSand = true;
        }

        //编辑器模式 颜色沙子混用
        m_sandLayer.EditorAddSand(p.x, p.y);
        
        editChanged = true;
    }

    /// <summary>
    /// Adds a plane apron with the editor HP and redraws the cell background.
    /// </summary>
    void EditorSpecialLayerPlaneApron(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        //飞机饼干也是动态生成的，无需管理像ClearAround，ClearFruit之类的数据
        PlayingStageData.AddPlaneApron(p, UIStageEditor.EditingHp);

        RefreshBackImageEditor(p);

        editChanged = true;
    }

    /// <summary>
    /// Cream is always added with value 1, and any block under it is locked.
    /// </summary>
    void EditorSpecialLayerCream(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        PlayingStageData.AddCream(p, 1);

        RefreshBackImageEditor(p);

        if (m_blocks[p.x,p.y] != null)
        {
            m_blocks[p.x,p.y].CurState = BlockState.Locked;
        }

        editChanged = true;
    }

    /// <summary>
    /// Cream is added with value 1 and the block is removed, leaving an empty cell under cream.
    /// </summary>
    void EditorSpecialLayerCreamEmpty(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        PlayingStageData.AddCream(p, 1);

        RefreshBackImageEditor(p);

        MakeSpriteFree(p);

        editChanged = true;
    }

    /// <summary>
    /// Clears sand, cage and cage ice from an existing block. The sand layer entry goes only if the
    /// block had sand, the dynamic cage-ice data is removed without a map, and nothing counts as
    /// changed when there is no block.
    /// </summary>
    void EditorDeleteNormalBlockLayer(Position p)
    {
        //delete the normal block layer.
        if (m_blocks[p.x,p.y] != null)
        {
            if (m_blocks[p.x, p.y].sand != TSand.None)
            {
                m_sandLayer.Remove(p.x, p.y);
            }

            m_blocks[p.x,p.y].cage = TCage.None;
            m_blocks[p.x,p.y].cageIce = TCageIce.None;
            m_blocks[p.x,p.y].RefreshBlockSprite(true);

            //delete layer data
            PlayingStageData.DelLayerData(PlayingStageData.DynamicCageIce, null, p);

            editChanged = true;
        }
    }

    /// <summary>
    /// Removes cream data and map entry, updates the block through SetBlockBoxOrCreamState and
    /// redraws the cell.
    /// </summary>
    void EditorDeleteSpecialLayerCream(Position p)
    {
        PlayingStageData.DelLayerData(PlayingStageData.Cream, PlayingStageData.CreamMap, p);
        SetBlockBoxOrCreamState(p.x, p.y, true);

        RefreshBackImageEditor(p);

        editChanged = true;
    }

    void EditorDeleteSpecialLayerBox(Position p)
    {
        PlayingStageData.DelLayerData(PlayingStageData.Box, PlayingStageData.BoxMap, p);
        // The block state is changed only when no cream is left on the cell. The box HP label is
        // set to 0.
        if (PlayingStageData.CreamMap[p.x, p.y] == 0)
        {
            SetBlockBoxOrCreamState(p.x, p.y, true);
        }

        m_editLayer.RefreshBoxHp(p.x,p.y,0);
        RefreshBackImageEditor(p);

        editChanged = true;
    }

    void EditorSpecialLayerSelfGrowIce(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0) 
        {
            return;
        }

        //self grow ice cannot be covered by ice!
        PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.Ice);
        PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.IceDouble);

        // Self-grow ice is added at level 1.
        PlayingStageData.AddSelfGrowIce(p, 1);
        RefreshBackImageEditor(p);

        editChanged = true;
    }

    /// <summary>
    /// Edits grid flags. An EditingGrid of None removes every birth flag and the gift exit; any
    /// other value is added. A missing block is created only for low colour values, and gift exits
    /// rebuild the fruit exit sprites.
    /// </summary>
    void EditorChangeGrid(Position p)
    {
        if (PlayingStageData.GridData[p.x, p.y] == 0)
        {
            return;
        }

        if (GlobalVars.EditingGrid == GridFlag.None)
        {
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.Birth);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GiftExit);

            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.GiftBirth);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.TimeBombBirth);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.NutBirth);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.RandomBoxBirth);
            PlayingStageData.RemoveFlag(p.x, p.y, GridFlag.RuneBirth);
        }
        else
        {
            PlayingStageData.AddFlag(p.x, p.y, GlobalVars.EditingGrid);
        }

        RefreshBackImageEditor(p);
        if (m_blocks[p.x, p.y] == null)
        {
            if ((int)GlobalVars.EditingColor < 7) //只有在可以被消除地块时
            {
                CreateBlock(p.x, p.y, false);
                m_blocks[p.x, p.y].ChangeColor(GlobalVars.EditingColor);
                // The new block is moved into place, because CreateBlock is called here after the
                // grid was refreshed.
                RefreshBlockPos(p);
            }
        }

        if (GlobalVars.EditingGrid == GridFlag.GiftExit)
        {
            DestoryFruitExitSprites();
            InitFruitExitSprites();
        }

        editChanged = true;
    }
    
    /// <summary>
    /// Hides only the batch marker; the pending BatchEditState and start corner in UIStageEditor
    /// are left as they are.
    /// </summary>
    public void CancleBatchMode()
    { 
        m_batchMode.gameObject.SetActive(false);
    }
}
