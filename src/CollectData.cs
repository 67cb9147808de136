/*
 * Serializable settings for one collectible block colour (count, order, power), plus two
 * JsonIgnore fields for UI state and remaining count that exist only at runtime.
 */
using Newtonsoft.Json;
using UnityEngine;

public class CollectData
{
    public TBlockColor BlockColor;          // 猫的种类
    public int CollectCount;                // 收集阶段 需要收集的猫的数量
    public int CollectIndex;                // 收集阶段 收集的猫的顺序
    public int Power;                       // 收集阶段 爆炸的能力 

	// 当前应该显示的UI状态
	[JsonIgnore]
    public CollectState State;
	// 当前爆炸猫的个数,表示还有多少个猫需要打击
	[JsonIgnore]
    public int UICount;

    public CollectData()
    {

    }

    /// <summary>
    /// Copies the runtime UI fields as well as the serialized ones.
    /// </summary>
    public CollectData(CollectData copy)
    {
        BlockColor = copy.BlockColor;
        CollectCount = copy.CollectCount;
        CollectIndex = copy.CollectIndex;
        Power = copy.Power;

        State = copy.State;
        UICount = copy.UICount;
    }
}
