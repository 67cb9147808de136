/*
 * Four integer settings, Min, Max, Space and Num, for block creation, with a field-by-field copy
 * constructor.
 */
using Newtonsoft.Json;
using UnityEngine;

public class StageBlockCreateConfig
{
    public int Min;
    public int Max;
    public int Space;
    public int Num;

    public StageBlockCreateConfig()
    {

    }

    public StageBlockCreateConfig(StageBlockCreateConfig copy)
    {
        Min = copy.Min;
        Max = copy.Max;
        Space = copy.Space;
        Num = copy.Num;
    }
}
