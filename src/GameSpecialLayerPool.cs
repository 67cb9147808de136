/*
 * Queues delayed line clears, each pairing a position to clear with a trigger cell, and fires
 * BlockArea.EatLine for an entry when its trigger cell is eaten, when a drop ends, or once its
 * accumulated frame time passes one second. A flag grid mirrors the queued trigger cells so OnEat
 * can skip scanning the list. Init allocates that grid, so it must run before Add or OnEat.
 */
using System.Collections.Generic;

public class GameSpecialLayerPool {
    class DelayProceedSpecialEat {
        public Position pos;
        public Position eatPos;
        public float time = 0.0f;

        public DelayProceedSpecialEat(Position pos, Position matchPos) {
            this.pos = pos;
            eatPos   = matchPos;
        }
    }

    /// <summary>
    /// Every removal loop walks backwards so RemoveAt does not shift unvisited entries.
    /// </summary>
    private List<DelayProceedSpecialEat> specialLayerEatPos = new List<DelayProceedSpecialEat>();
    private bool[,] m_specialLayerDelayEatMap;
    private BlockArea m_blockArea;

    public GameSpecialLayerPool(BlockArea blockArea) {
        m_blockArea = blockArea;
    }

    public void Init() {
        m_specialLayerDelayEatMap = new bool[GameUtil.BlockCountX, GameUtil.BlockCountY];
        specialLayerEatPos.Clear();
    }

    public void Add(Position pos, Position eatPos) {
        m_specialLayerDelayEatMap[eatPos.x, eatPos.y] = true;
        specialLayerEatPos.Add(new DelayProceedSpecialEat(pos, eatPos));
    }

    /// <summary>
    /// Moves stay blocked while any delayed clear is still pending.
    /// </summary>
    public bool IsMoveAble() {
        return specialLayerEatPos.Count == 0;
    }

    public void OnEat(int i, int j) {

        // Several entries can share one trigger cell, so all matching entries fire.
        if (m_specialLayerDelayEatMap[i, j]) {
            m_specialLayerDelayEatMap[i, j] = false;
            for (int k = specialLayerEatPos.Count - 1; k >= 0; k--) {
                DelayProceedSpecialEat d = specialLayerEatPos[k];
                Position               p = d.eatPos;
                if (p.x == i && p.y == j) {
                    specialLayerEatPos.RemoveAt(k);
                    m_blockArea.EatLine(d.pos);
                }
            }
        }
    }

    /// <summary>
    /// Fires every pending entry at once, whatever its elapsed time.
    /// </summary>
    public void OnDropEnd() {
        for (int i = specialLayerEatPos.Count - 1; i >= 0; i--) {
            DelayProceedSpecialEat d = specialLayerEatPos[i];
            specialLayerEatPos.RemoveAt(i);
            m_specialLayerDelayEatMap[d.eatPos.x, d.eatPos.y] = false;
            m_blockArea.EatLine(d.pos);
        }
    }

    public void TimerWork() {
        if (specialLayerEatPos.Count > 0) {
            for (int i = specialLayerEatPos.Count - 1; i >= 0; i--) {
                DelayProceedSpecialEat d = specialLayerEatPos[i];
                // Each entry keeps its own timer, so entries queued on different frames expire
                // separately.
                d.time += UnityEngine.Time.deltaTime;
                if (d.time > 1.0f) { // 1秒経過を持っていたら、とけちゃったものということにする
                    specialLayerEatPos.RemoveAt(i);
                    m_specialLayerDelayEatMap[d.eatPos.x, d.eatPos.y] = false;
                    m_blockArea.EatLine(d.pos);
                }
            }
        }
    }
}
