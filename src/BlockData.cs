/// <summary>
/// Holds one cell's block: its color, its hit points (starting at 1), and its special, cage,
/// cage-ice and sand values. The copy constructor and Copy assign all six fields.
/// </summary>
public class BlockData
{
	public TBlockColor color;

	public int Hp = 1;

	public TSpecialBlock special;

	public TCageIce cageIce;

	public TSand sand;

	public TCage cage;

	public BlockData()
	{
	}

	public BlockData(BlockData copy)
	{
		this.Copy(copy);
	}

	public void Copy(BlockData copy)
	{
		this.color = copy.color;
		this.Hp = copy.Hp;
		this.special = copy.special;
		this.cage = copy.cage;
		this.cageIce = copy.cageIce;
		this.sand = copy.sand;
	}
}
