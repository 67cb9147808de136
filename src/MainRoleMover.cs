/*
 * Plans the main role's routes around the cat only while the cat is idle. Otherwise the base grid
 * is used. When the cat is idle, a copy of the map grid, which leaves the shared array untouched,
 * gets the cat's cell blocked.
 */
using UnityEngine;

public class MainRoleMover : RoleMover
{
    protected override bool[,] GetRouting()
    {
        if (MapGlobal.Cat == null || !MapGlobal.Cat.IsIdle())
        {
            return base.GetRouting();
        }
        else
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

            Position catPos = Util.VectorToPosition(MapGlobal.Cat.pos);
            Position dest = Util.VectorToPosition(target);
            Position src = Util.VectorToPosition(bdp.pos);
            // The cat's cell stays open when it is the main role's own start or target cell, so
            // planning can still leave or reach it.
            if (catPos != dest && catPos != src)
            {
                pos[catPos.x + centerX, catPos.y + centerY] = false;
            }

            return pos;
        }
    }
}
