using System.Collections.Generic;
using TiledMap;

/// <summary>
/// Shortest walk on the map's routing grid (A*, eight directions, 10 a straight step and 14 a
/// diagonal one). A diagonal step needs both straight cells beside it open, so roles never cut
/// a blocked corner.
/// </summary>
public class MapRouting
{
    private const int StraightCost = 10;
    private const int DiagonalCost = 14;

    private static readonly int[] s_dirX = { 1, -1, 0, 0, 1, 1, -1, -1 };
    private static readonly int[] s_dirY = { 0, 0, 1, -1, 1, -1, 1, -1 };

    /// <summary>
    /// src and dest are role positions, relative to the map's blank border (centerX, centerY);
    /// routing is indexed [x, y] from the grid's corner, true where a role may walk. Returns the
    /// cells after src up to dest, in grid indexes (callers subtract the centre again); empty when
    /// src is dest, when dest is off the grid or blocked, or when no way leads there. src itself
    /// may stand on a blocked cell.
    /// </summary>
    public List<Position> Routing(Map map, bool[,] routing, Position src, Position dest)
    {
        List<Position> path = new List<Position>();
        int width = routing.GetLength(0);
        int height = routing.GetLength(1);
        int sx = src.x + map.centerX;
        int sy = src.y + map.centerY;
        int dx = dest.x + map.centerX;
        int dy = dest.y + map.centerY;

        if (!InGrid(sx, sy, width, height) || !InGrid(dx, dy, width, height) || !routing[dx, dy])
        {
            return path;
        }
        if (sx == dx && sy == dy)
        {
            return path;
        }

        int count = width * height;
        int[] cost = new int[count];
        int[] from = new int[count];
        bool[] closed = new bool[count];
        for (int i = 0; i < count; i++)
        {
            cost[i] = int.MaxValue;
            from[i] = -1;
        }

        // Open cells ordered by estimated total cost, then by index; the key packs both.
        SortedSet<long> open = new SortedSet<long>();
        int start = sx + sy * width;
        int goal = dx + dy * width;
        cost[start] = 0;
        open.Add(Key(Estimate(sx, sy, dx, dy), start, count));

        while (open.Count > 0)
        {
            long first = open.Min;
            open.Remove(first);
            int cur = (int)(first % count);
            if (closed[cur])
            {
                continue;
            }
            if (cur == goal)
            {
                break;
            }
            closed[cur] = true;

            int cx = cur % width;
            int cy = cur / width;
            for (int d = 0; d < s_dirX.Length; d++)
            {
                int nx = cx + s_dirX[d];
                int ny = cy + s_dirY[d];
                if (!InGrid(nx, ny, width, height) || !routing[nx, ny])
                {
                    continue;
                }
                bool diagonal = s_dirX[d] != 0 && s_dirY[d] != 0;
                if (diagonal && (!routing[nx, cy] || !routing[cx, ny]))
                {
                    continue;
                }
                int next = nx + ny * width;
                if (closed[next])
                {
                    continue;
                }
                int newCost = cost[cur] + (diagonal ? DiagonalCost : StraightCost);
                if (newCost < cost[next])
                {
                    cost[next] = newCost;
                    from[next] = cur;
                    open.Add(Key(newCost + Estimate(nx, ny, dx, dy), next, count));
                }
            }
        }

        if (from[goal] < 0)
        {
            return path;
        }
        for (int cell = goal; cell != start; cell = from[cell])
        {
            path.Add(new Position(cell % width, cell / width));
        }
        path.Reverse();
        return path;
    }

    private static bool InGrid(int x, int y, int width, int height)
    {
        return x >= 0 && y >= 0 && x < width && y < height;
    }

    /// <summary>
    /// Octile distance: diagonal steps for the shorter side, straight steps for the rest.
    /// </summary>
    private static int Estimate(int x, int y, int dx, int dy)
    {
        int ax = x > dx ? x - dx : dx - x;
        int ay = y > dy ? y - dy : dy - y;
        int min = ax < ay ? ax : ay;
        int max = ax < ay ? ay : ax;
        return DiagonalCost * min + StraightCost * (max - min);
    }

    private static long Key(int f, int cell, int count)
    {
        return (long)f * count + cell;
    }
}
