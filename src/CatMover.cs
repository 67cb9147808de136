/*
 * Moves the cat along grid routes while keeping clear of the main role. Each frame Update
 * refreshes two three-cell windows of upcoming route cells, one for the cat and one for the main
 * role. While the cat is moving, a shared cell makes CheckCollision cut the cat's route short and
 * swap its end callback for RoleToIdle. Once the cat has stopped and its animator is idle,
 * RestartMove plans a new route on a copy of the map grid, in which GetRouting blocks the main
 * role's remaining path. When planning finds no route, it is tried again every two seconds.
 */
using UnityEngine;
using System.Collections.Generic;
using System;

[AddComponentMenu("Game/CatMover")]
public class CatMover : RoleMover 
{
	/// <summary>
	/// Looked up lazily in Update. While it is null, the main-role window is not refreshed and
	/// collision checks return early.
	/// </summary>
	MainRoleController mainRole;
    RoleMover mainRoleMover;

    /// <summary>
    /// Set when a collision cuts the route short. Cleared after the first replan attempt made once
    /// the cat is stopped and idle.
    /// </summary>
    bool needRerouting;
    /// <summary>
    /// Set when planning returns no cells. Update then retries every two seconds until a plan
    /// succeeds.
    /// </summary>
    bool waitRerouting;
    /// <summary>
    /// Holds the caller's end callback while RoleToIdle stands in for it, so RestartMove can
    /// restore it.
    /// </summary>
    Action moveEndCallbackRerouting;
    float waitTime;

    CatController m_role;
    /// <summary>
    /// With no route, the windows are filled with placeholder cells (5000+i,0) for the main role
    /// and (10000+i,0) for the cat. Because the two sets differ, two idle roles never register a
    /// shared cell.
    /// </summary>
    public Position[] otherDirtyPos = new Position[3];
    public Position[] dirtyPos = new Position[3];

    void Start()
    {
        base.Start();
        // The cast throws unless bdp holds a CatController.
        m_role = (CatController)bdp;
        RefreshDirtyPos();
    }

    void Update()
    {
        base.Update();

        if (mainRole == null)
            GetOtherMover();

        RefreshDirtyPos();

        if (m_isMoving)
            CheckCollision();

        // A shortened route is replanned only after movement has ended and the animator reports
        // 'idle'.
        if (!m_isMoving && needRerouting)
        {
            if (m_role.IsIdle())
            {
                RestartMove();
                needRerouting = false;
            }
        }

        if(waitRerouting)
        {
            waitTime += Time.deltaTime;

            // waitTime adds up frame time and triggers an attempt once it passes 2 seconds, then
            // resets. At 60 fps that is about every 120 frames.
            if(waitTime > 2)
            {
                waitTime = 0;
                if(RestartMove())
                {
                    waitRerouting = false;
                }
            }
        }
    }

    bool RestartMove()
    {
        // If a collision swapped in RoleToIdle, the original callback is put back before planning.
        // The stored copy is cleared in either case.
        if (moveEndCallback == RoleToIdle)
            moveEndCallback = moveEndCallbackRerouting;
        moveEndCallbackRerouting = null;
        Position src = Util.VectorToPosition(m_role.pos);
        Position dest = Util.VectorToPosition(target);

        // When the cat is already on the target cell, the pending callback runs once and is
        // cleared, and the call counts as a success.
        if (src == dest)
        {
            //已经在目标点 无需继续移动
            if (moveEndCallback != null)
                moveEndCallback();
            moveEndCallback = null;

            return true;
        }

        MapRouting routeing = new MapRouting();
        List<Position> rout = routeing.Routing(MapGlobal.MainMap, GetRouting(), src, dest);

        SingletonClass<RoleLog>.Singleton.AddLog(m_role.gameObject.name, string.Format("cat routing({0},{1}),({2},{3}) count = {4}", src.x, src.y, dest.x, dest.y, rout.Count));
        // An empty route arms the retry timer, and returning false keeps waitRerouting set.
        if (rout.Count == 0)
        {
            waitRerouting = true;
            waitTime = 0;
            return false;
        }


        routing = new List<Position>();
        for(int i = 0; i < rout.Count; ++i) //地图数据是以中心为Zero的
        {
            // Converts each cell back to centred coordinates. For example, with centerX 20 and
            // centerY 15, cell (22,15) becomes (2,0).
            routing.Add(new Position(rout[i].x - MapGlobal.MainMap.centerX, rout[i].y - MapGlobal.MainMap.centerY));
        }

        directTarget = new Vector2(routing[0].x, routing[0].y);
        routingIndex = 0;
        _StartDirectMove();

        m_role.ChangeAnimState(ECatAnimation.walk);

        return true;
    }

    void GetOtherMover()
    {
        mainRole = MapGlobal.MainRole;
        if(mainRole != null)
        mainRoleMover = mainRole.gameObject.GetComponent<RoleMover>();
    }

    //计算当前脏点 在这些脏点上 不能停靠 否则会挡住其他角色
    void RefreshDirtyPos()
    {
        // routing is the cat's own current route, taken from the base mover.
        if (routing.Count > 0)
        {
            RefreshDirtyPos(m_role, this, dirtyPos);
        }
        else
        {
            for (int i = 0; i < dirtyPos.Length; ++i)
            {
                dirtyPos[i] = new Position(10000 + i, 0);
            }
        }

        if (mainRole != null)
        {
            if (mainRoleMover.routing.Count > 0)
            {
                RefreshDirtyPos(mainRole, mainRoleMover, otherDirtyPos);
            }
            else
            {
                for (int i = 0; i < otherDirtyPos.Length; ++i)
                {
                    otherDirtyPos[i] = new Position(5000 + i, 0);
                }
            }
        }
    }

    /// <summary>
    /// Fills a window with the role's current route cell followed by the next cells, repeating the
    /// last real entry when fewer remain. Callers only use it on a non-empty route. For a 5-cell
    /// route, routingIndex 3 gives cells 3, 4 and 4, and routingIndex 5 gives 4, 4 and 4.
    /// </summary>
    void RefreshDirtyPos(RoleController role, RoleMover mover, Position[] dirtyPos)
    {
        //取第一个脏点
        if (mover.routingIndex < mover.routing.Count)
        {
            dirtyPos[0] = mover.routing[mover.routingIndex];
        }
        else
        {
            dirtyPos[0] = mover.routing[mover.routing.Count - 1];
        }

        //取之后的几个脏点
        int i = 1;
        for(; i < dirtyPos.Length; ++i)
        {
            if(i + mover.routingIndex < mover.routing.Count)
            {
                dirtyPos[i] = mover.routing[i + mover.routingIndex];
            }
            else
            {
                break;
            }
        } 

        //补全剩余脏点
        for (; i < dirtyPos.Length; ++i)
        {
            dirtyPos[i] = dirtyPos[i - 1];
        }
    }

    /// <summary>
    /// Any cell shared between the two windows triggers a replan. With three cells in each window,
    /// that is at most nine comparisons.
    /// </summary>
    void CheckCollision()
    {
        if (mainRole == null)
        {
            return;
        }

        bool findDirty = false;
        for (int i = 0; i < dirtyPos.Length; ++i )
        {
            for (int j = 0; j < otherDirtyPos.Length; ++j)
            {
                if (dirtyPos[i] == otherDirtyPos[j])
                {
                    findDirty = true;
                    break;
                }
            }
            if (findDirty)
            {
                break;
            }
        }

        // Keeps the route up to the current point and the next one so the current step finishes, then stops and plans again.
        if (findDirty && routing.Count >= 2)
        {
            //需要重新寻路径 路程保留最近的两个点
            List<Position> newRouting = new List<Position>();
            // With routingIndex 3 on a 10-cell route, Math.Min(5,10) keeps cells 0 to 4. Near the
            // end of a route, the whole route is kept.
            newRouting.AddRange(routing.GetRange(0, Math.Min(routingIndex + 2, routing.Count)));
            routing = newRouting;
            needRerouting = true;

            // This check stops a second collision from overwriting the saved original callback
            // with RoleToIdle.
            if (moveEndCallback != RoleToIdle)
            {
                moveEndCallbackRerouting = moveEndCallback;
                moveEndCallback = RoleToIdle;
            }
        }
    }

    void RoleToIdle()
    {
        m_role.ChangeAnimState(ECatAnimation.idle);
    }

    /// <summary>
    /// Copies the map's passability grid so the shared array is not changed. Every cell of the main
    /// role's remaining route is then set to blocked. The cat's own target and current cells are
    /// forced open afterwards, so a route can still start and end there. Cells are shifted by the
    /// map centre to give array indices.
    /// </summary>
    protected override bool[,] GetRouting()
    {
        bool[,] routing = MapGlobal.MainMap.routing;


        int lenX = routing.GetLength(0);
        int lenY = routing.GetLength(1);
        bool[,] pos = new bool[lenX, lenY];
        for (int i = 0; i < lenX; ++i)
        {
            for (int j = 0; j < lenY; ++j)
            {
                pos[i, j] = routing[i, j];
            }
        }

        int centerX = MapGlobal.MainMap.centerX;
        int centerY = MapGlobal.MainMap.centerY;

        for (int i = mainRoleMover.routingIndex; i < mainRoleMover.routing.Count; i++)
        {
            Position p = mainRoleMover.routing[i];
            pos[p.x + centerX, p.y + centerY] = false;
        }

        {
            Position p = Util.VectorToPosition(target);
            pos[p.x + centerX, p.y + centerY] = true;
        }

        {
            Position p = Util.VectorToPosition(m_role.pos);
            pos[p.x + centerX, p.y + centerY] = true;
        }

        return pos;
    }
}
