using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using TiledMap;
using UnityEngine;
using Xunit;

// The main role walking on the map from the start: the map (MapGlobal.MainMap) loads its walkable
// cells from Resources/Map/routing.txt, the castle's locked building closes the ring of cells
// around its courtyard (x 4..6, y 34..36, its RoutingChange), and a story's RoleMove sends the role
// (MainRoleController, moved by MainRoleMover) to a target, cell by cell along MapRouting's way.
// A new player's role stands at (0, 36), on the map's last open row.
[Collection("Engine")]
public class MapRoutingTests
{
    [Fact]
    public void TheMainRoleWalksAroundTheCastleToItsTargetAlongTheRouting()
    {
        Player.Start();
        Map map = MapGlobal.MainMap;
        MainRoleController role = MapGlobal.MainRole;
        Assert.Equal(new Vector2(0, 36), role.pos);
        Assert.False(map.IsInRouting(5, 36));

        List<Vector2> visited = Walk(new Vector2(10, 36));
        Assert.False(role.GetComponent<RoleMover>().IsMoving());
        Assert.Equal(new Vector2(10, 36), role.pos);
        // Drawn where the map puts that cell, from the next frame on.
        Player.Frames(1);
        Assert.Equal(map.GetGridTransformPos(new Vector2(10, 36)), role.transform.localPosition);
        // Every cell on the way is walkable and one step from the last; the castle is passed above
        // its walls, as the map's edge closes the row below.
        for (int i = 0; i < visited.Count; i++)
        {
            Assert.True(map.IsInRouting((int)visited[i].x, (int)visited[i].y), "blocked cell " + visited[i]);
            if (i > 0)
            {
                Assert.True(Mathf.Abs(visited[i].x - visited[i - 1].x) <= 1 && Mathf.Abs(visited[i].y - visited[i - 1].y) <= 1);
            }
        }
        Assert.Contains(visited, c => c.x == 5 && c.y == 33);
        // Back to idle, the animator at its own speed again.
        Assert.Equal((int)EMainRoleAnimation.idle, role.CurrentAnimation);
        Assert.Equal(1f, role.m_animator.speed);
        Assert.Empty(Player.Errors);
    }

    [Fact]
    public void ATargetNoWayLeadsToEndsTheMoveAtOnceWhereTheRoleStands()
    {
        Player.Start();
        MainRoleController role = MapGlobal.MainRole;
        // The castle's courtyard; the map's edge (a blocked cell of routing.txt); off the map.
        Vector2[] targets = { new Vector2(5, 35), new Vector2(-10, 36), new Vector2(100, 0) };
        Assert.True(MapGlobal.MainMap.IsInRouting(5, 35));
        Assert.False(MapGlobal.MainMap.IsInRouting(-10, 36));
        foreach (Vector2 target in targets)
        {
            RoleMove move = Move(target);
            Player.Frames(2);

            Assert.True(move.Finished, "no end for " + target);
            Assert.False(role.GetComponent<RoleMover>().IsMoving());
            Assert.Equal(new Vector2(0, 36), role.pos);
            Assert.Equal((int)EMainRoleAnimation.idle, role.CurrentAnimation);
        }
        Assert.Empty(Player.Errors);
    }

    // Sends the role by a move of the running story and runs the frames until it ends; the cells
    // passed.
    private static List<Vector2> Walk(Vector2 target)
    {
        MainRoleController role = MapGlobal.MainRole;
        List<Vector2> visited = new List<Vector2>();
        RoleMove move = Move(target);
        for (int i = 0; i < 1200 && !move.Finished; i++)
        {
            Player.Frames(1);
            Vector2 cell = new Vector2(Mathf.Round(role.pos.x), Mathf.Round(role.pos.y));
            if (visited.Count == 0 || visited[visited.Count - 1] != cell)
            {
                visited.Add(cell);
            }
        }
        Assert.True(move.Finished);
        return visited;
    }

    private static RoleMove Move(Vector2 target)
    {
        RoleMove move = new RoleMove();
        move.roleObject = new FsmOwnerDefault();
        move.roleObject.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
        move.roleObject.GameObject.Value = MapGlobal.MainRole.gameObject;
        move.target = new FsmVector2();
        move.target.Value = target;
        move.isRouting = new FsmBool();
        move.isRouting.Value = true;
        move.speed = 4;
        Player.PlayStoryAction(move);
        return move;
    }
}
