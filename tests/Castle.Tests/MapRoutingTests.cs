using System.Collections.Generic;
using HutongGames.PlayMaker;
using HutongGames.PlayMaker.Actions;
using TiledMap;
using UnityEngine;
using Xunit;

// The main role walking on the castle map through the project's own code: the map (TiledMap.Map)
// loads its walkable cells from Resources/Map/routing.txt when it starts, a building's RoutingChange
// closes the cells it stands on, and a story's RoleMove action sends the role (MainRoleController,
// moved by MainRoleMover) to a target, cell by cell along MapRouting's way. Role positions are
// relative to the map's centre cell (centerX, centerY).
[Collection("Engine")]
public class MapRoutingTests
{
    private const int CenterX = 10;
    private const int CenterY = 34;

    [Fact]
    public void TheMainRoleWalksAroundABuildingToItsTargetAlongTheRouting()
    {
        Map map = StartMap();
        try
        {
            // A wall from (5,-5) to (5,5), straight across the direct way.
            List<Vector2> wall = new List<Vector2>();
            for (int y = -5; y <= 5; y++)
            {
                wall.Add(new Vector2(5, y));
            }
            AddBuilding(wall.ToArray());
            MainRoleController role = AddMainRole(new Vector2(0, 0));
            FrameLoop.RunFrame();
            Assert.True(map.routing[CenterX, CenterY]);
            Assert.False(map.routing[5 + CenterX, CenterY]);

            List<Vector2> visited = Walk(role, new Vector2(10, 0));
            RoleMover mover = role.GetComponent<RoleMover>();
            Assert.IsType<MainRoleMover>(mover);
            Assert.False(mover.IsMoving());
            Assert.Equal(new Vector2(10, 0), role.pos);
            // Drawn where the map puts that cell, from the next frame on.
            FrameLoop.RunFrame();
            Assert.Equal(map.GetGridTransformPos(new Vector2(10, 0)), role.transform.localPosition);
            // Every cell on the way is walkable, one step from the last, and the wall is passed at
            // one of its ends.
            for (int i = 0; i < visited.Count; i++)
            {
                Assert.True(map.IsInRouting((int)visited[i].x, (int)visited[i].y), "blocked cell " + visited[i]);
                if (i > 0)
                {
                    Assert.True(Mathf.Abs(visited[i].x - visited[i - 1].x) <= 1 && Mathf.Abs(visited[i].y - visited[i - 1].y) <= 1);
                }
            }
            Assert.Contains(visited, c => c.x == 5 && Mathf.Abs(c.y) == 6);
            // Back to idle, the animator at its own speed again.
            Assert.Equal((int)EMainRoleAnimation.idle, role.CurrentAnimation);
            Assert.Equal(1f, role.m_animator.speed);
        }
        finally
        {
            EndMap();
        }
    }

    [Fact]
    public void ATargetNoWayLeadsToEndsTheMoveAtOnceWhereTheRoleStands()
    {
        Map map = StartMap();
        try
        {
            // A ring of buildings around (8,0).
            List<Vector2> ring = new List<Vector2>();
            for (int x = 7; x <= 9; x++)
            {
                for (int y = -1; y <= 1; y++)
                {
                    if (x != 8 || y != 0)
                    {
                        ring.Add(new Vector2(x, y));
                    }
                }
            }
            AddBuilding(ring.ToArray());
            MainRoleController role = AddMainRole(new Vector2(0, 0));
            FrameLoop.RunFrame();

            // Inside the ring; on the map's edge (a blocked cell of routing.txt); off the map.
            Vector2[] targets = { new Vector2(8, 0), new Vector2(-CenterX, 0), new Vector2(100, 0) };
            Assert.True(map.IsInRouting(8, 0));
            Assert.False(map.IsInRouting(-CenterX, 0));
            foreach (Vector2 target in targets)
            {
                RoleMove move = Move(role, target);
                FrameLoop.RunFrame();
                FrameLoop.RunFrame();

                Assert.True(move.Finished, "no end for " + target);
                Assert.False(role.GetComponent<RoleMover>().IsMoving());
                Assert.Equal(new Vector2(0, 0), role.pos);
                Assert.Equal((int)EMainRoleAnimation.idle, role.CurrentAnimation);
            }
        }
        finally
        {
            EndMap();
        }
    }

    [Fact]
    public void AnIdleCatInTheWayIsWalkedAroundButNotOneOnTheTarget()
    {
        Map map = StartMap();
        try
        {
            MainRoleController role = AddMainRole(new Vector2(0, 0));
            CatController cat = AddCat(new Vector2(5, 0));
            FrameLoop.RunFrame();
            cat.SetIdleFast();
            Assert.True(cat.IsIdle());

            List<Vector2> visited = Walk(role, new Vector2(10, 0));
            Assert.Equal(new Vector2(10, 0), role.pos);
            Assert.DoesNotContain(new Vector2(5, 0), visited);
            // The cat's cell stays walkable on the map itself.
            Assert.True(map.IsInRouting(5, 0));

            // Sitting on the role's target, the cat does not keep the role from it.
            cat.pos = new Vector2(10, 6);
            Walk(role, new Vector2(10, 6));
            Assert.Equal(new Vector2(10, 6), role.pos);
        }
        finally
        {
            EndMap();
        }
    }

    [Fact]
    public void TheCatPlansItsWayAroundTheRestOfTheMainRolesWay()
    {
        StartMap();
        try
        {
            MainRoleController role = AddMainRole(new Vector2(0, 0));
            CatController cat = AddCat(new Vector2(5, -3));
            FrameLoop.RunFrame();

            Move(role, new Vector2(12, 0));
            FrameLoop.RunFrame();
            RoleMover hero = role.GetComponent<RoleMover>();
            Assert.True(hero.IsMoving());
            // The cells the role has still to walk when the cat sets off.
            List<Position> heroRest = hero.routing.GetRange(hero.routingIndex, hero.routing.Count - hero.routingIndex);
            Assert.Contains(new Position(5, 0), heroRest);

            Move(cat, new Vector2(5, 3));
            FrameLoop.RunFrame();
            CatMover catMover = cat.GetComponent<CatMover>();
            Assert.True(catMover.IsMoving());
            foreach (Position p in catMover.routing)
            {
                Assert.DoesNotContain(p, heroRest);
            }
            Assert.Equal(new Position(5, 3), catMover.routing[catMover.routing.Count - 1]);
        }
        finally
        {
            EndMap();
        }
    }

    // Sends the role by a story move and runs the frames until it ends; the cells passed.
    private static List<Vector2> Walk(RoleController role, Vector2 target)
    {
        List<Vector2> visited = new List<Vector2>();
        RoleMove move = Move(role, target);
        for (int i = 0; i < 1200 && !move.Finished; i++)
        {
            FrameLoop.RunFrame();
            Vector2 cell = new Vector2(Mathf.Round(role.pos.x), Mathf.Round(role.pos.y));
            if (visited.Count == 0 || visited[visited.Count - 1] != cell)
            {
                visited.Add(cell);
            }
        }
        Assert.True(move.Finished);
        return visited;
    }

    private static CatController AddCat(Vector2 pos)
    {
        GameObject obj = new GameObject("Cat");
        obj.transform.parent = MapGlobal.MapTerrain;
        obj.AddComponent<PrefabRef>().prefabPath = "Map/Role/Cat3D";
        // The prefab's own animator plays the cat's jumps.
        obj.AddComponent<Animator>();
        CatController cat = obj.AddComponent<CatController>();
        cat.dynamicUnit = obj.AddComponent<DynamicUnit>();
        cat.pos = pos;
        MapGlobal.Cat = cat;
        return cat;
    }

    private static RoleMove Move(RoleController role, Vector2 target)
    {
        PlayMakerFSM story = new GameObject("FSMStory").AddComponent<PlayMakerFSM>();
        RoleMove move = new RoleMove();
        move.roleObject = new FsmOwnerDefault();
        move.roleObject.OwnerOption = OwnerDefaultOption.SpecifyGameObject;
        move.roleObject.GameObject.Value = role.gameObject;
        move.target = new FsmVector2();
        move.target.Value = target;
        move.isRouting = new FsmBool();
        move.isRouting.Value = true;
        move.speed = 4;
        story.Fsm.EnterState(move);
        return move;
    }

    private static void AddBuilding(Vector2[] cells)
    {
        RoutingChange change = new GameObject("Building").AddComponent<RoutingChange>();
        change.disableRouting = cells;
    }

    private static MainRoleController AddMainRole(Vector2 pos)
    {
        MainRoleController role = GameTestState.AddMainRole();
        role.dynamicUnit = role.gameObject.AddComponent<DynamicUnit>();
        role.pos = pos;
        return role;
    }

    // The map scene's objects as MapGlobal.Init finds them: the terrain with its sorted panel and the
    // map, whose routing is read when it starts.
    private static Map StartMap()
    {
        GameTestState.StartFresh();
        SingletonClass<StoryManager>.Singleton.FastStory = false;
        GameTestState.StartSettings();
        new GameObject("CastleEnviroment").AddComponent<CastleEnviroment>();
        GameObject terrain = new GameObject("MapTerrain");
        MapGlobal.MapTerrain = terrain.transform;
        GameObject sorted = new GameObject("SortedPanel");
        sorted.transform.parent = terrain.transform;
        SingletonClass<MapObjectSort>.Singleton.SortedPanel = sorted.AddComponent<SortedPanel>();
        SingletonClass<MapObjectSort>.Singleton.Init();

        GameObject mapObject = new GameObject("Map");
        mapObject.transform.parent = terrain.transform;
        Map map = mapObject.AddComponent<Map>();
        map.width = 60;
        map.height = 72;
        map.tilewidth = 64;
        map.tileheight = 32;
        map.centerX = CenterX;
        map.centerY = CenterY;
        MapGlobal.MainMap = map;
        FrameLoop.RunFrame();
        return map;
    }

    private static void EndMap()
    {
        MapGlobal.Cat = null;
        MapGlobal.MainMap = null;
        GameTestState.End();
    }
}
