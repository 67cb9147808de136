using System.Collections.Generic;

/// <summary>
/// Loads the map resources left for later (map objects of other chapters than the current one,
/// see Jungle.ShowAsync), one a frame from MapGlobal's Update, lowest chapter first. Once none is
/// left it tells MapGlobal, which lets the terrain layer go on loading its full-size pictures.
/// </summary>
public class MapResLoading : SingletonClass<MapResLoading>
{
    private List<KeyValuePair<int, IMapAsyncRes>> m_waiting = new List<KeyValuePair<int, IMapAsyncRes>>();
    private bool m_finished;

    /// <summary>
    /// Resources of one chapter keep the order they came in.
    /// </summary>
    public void Add(int chapter, IMapAsyncRes res)
    {
        int index = m_waiting.Count;
        while (index > 0 && m_waiting[index - 1].Key > chapter)
        {
            index--;
        }
        m_waiting.Insert(index, new KeyValuePair<int, IMapAsyncRes>(chapter, res));
    }

    /// <summary>
    /// Drops what is still waiting, when the map unloads; the next map reports its end again.
    /// </summary>
    public void Clear()
    {
        m_waiting.Clear();
        m_finished = false;
    }

    /// <summary>
    /// The end is reported once the terrain layer exists, since MapGlobal passes it on there.
    /// </summary>
    public void Update()
    {
        while (m_waiting.Count > 0)
        {
            IMapAsyncRes res = m_waiting[0].Value;
            m_waiting.RemoveAt(0);
            // A map object destroyed while waiting (a cleared jungle) is skipped.
            UnityEngine.Object obj = res as UnityEngine.Object;
            if (res is UnityEngine.Object && obj == null)
            {
                continue;
            }
            res.Load();
            return;
        }

        if (!m_finished && MapGlobal.TerrainLayer != null)
        {
            m_finished = true;
            MapGlobal.MapResLoadFinished();
        }
    }
}
