/*
 * Serializable description of a block placed in a stage (special kind, colour, HP, cage ice and
 * sand), built empty, as a copy, or from the matching fields of a CapBlock.
 */
using Newtonsoft.Json;
using UnityEngine;

public class StageBlock
{
    public TSpecialBlock Special;
    public TBlockColor BlockColor;
    //for Stone
    public int Hp;
    public TCageIce CageIce;
    public TSand Sand;


    public StageBlock()
    {

    }

    public StageBlock(StageBlock copy)
    {
        Special = copy.Special;
        BlockColor = copy.BlockColor;
        Hp = copy.Hp;
        CageIce = copy.CageIce;
        Sand = copy.Sand;
    }

    public StageBlock(CapBlock block)
    {
        Special = block.special;
        BlockColor = block.color;
        Hp = block.Hp;
        CageIce = block.cageIce;
        Sand = block.sand;
    }
}
