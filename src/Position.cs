/// <summary>
/// A board cell. A value type, so copies never share state; packed as x + y * 100 for the stage
/// data's keys and lists.
/// </summary>
public struct Position
{
    public int x;
    public int y;

    public static Position UnAvailablePos
    {
        get { return new Position(-1, -1); }
    }

    public Position(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public void Set(int x, int y)
    {
        this.x = x;
        this.y = y;
    }

    public bool IsAvailable()
    {
        // Either coordinate being negative makes the position unavailable; UnAvailablePos and
        // MakeItUnAvailable both use (-1, -1).
        return x >= 0 && y >= 0;
    }

    public void MakeItUnAvailable()
    {
        x = -1;
        y = -1;
    }

    public int ToInt()
    {
        return ToInt(x, y);
    }

    public static int ToInt(int x, int y)
    {
        // The packing round-trips only while 0 <= x < 100; for example, (3, 7) gives 703, and
        // FromInt(703) gives x 3 and y 7.
        return x + y * 100;
    }

    public void FromInt(int value)
    {
        // C# % and / truncate toward zero, so (-1, -1) packs to -101 and unpacks back to (-1, -1).
        x = value % 100;
        y = value / 100;
    }

    public static Position CreatePosition(int value)
    {
        Position p = new Position();
        p.FromInt(value);
        return p;
    }

    public static bool operator ==(Position a, Position b)
    {
        return a.x == b.x && a.y == b.y;
    }

    public static bool operator !=(Position a, Position b)
    {
        return !(a == b);
    }

    public override bool Equals(object obj)
    {
        return obj is Position && (Position)obj == this;
    }

    public override int GetHashCode()
    {
        // Equal positions pack to the same value, so the hash agrees with ==.
        return ToInt();
    }

    public override string ToString()
    {
        return "(" + x + "," + y + ")";
    }
}
