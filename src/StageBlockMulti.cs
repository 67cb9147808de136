/*
 * Holds a colour array; the copy constructor allocates a new array, so edits to one never affect
 * the other.
 */
using Newtonsoft.Json;
using UnityEngine;

public class StageBlockMulti
{
    public TBlockColor[] colors;
    public StageBlockMulti()
    {

    }

    public StageBlockMulti(StageBlockMulti copy)
    {
        colors = new TBlockColor[copy.colors.Length];
        for (int i = 0; i < copy.colors.Length; ++i)
        {
            colors[i] = copy.colors[i];
        }
    }
}
