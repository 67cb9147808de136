/*
 * Keeps the set of collected collection ids next to the definitions loaded from the "Collection"
 * config file. Collected ids are restored from the DB key on construction and merged as a union
 * with the server copy in SyncDataFromServer. Any change is written both to the DB key and to the
 * LocalUser server string through SaveCollection.
 */
using System.Collections.Generic;
using System.Linq;

public class CollectionManager : SingletonClass<CollectionManager> {
    public class Collection
    {
        public int id;
        public string spriteName;
    }

    private HashSet<int> m_collected = new HashSet<int>();
    private Dictionary<int, Collection> m_collectionData = new Dictionary<int, Collection>();

    public int TotalNum { get { return m_collectionData.Count; } private set { } }

    public CollectionManager()
    {
        if (DB.HasKey("CollectionCollected"))
        {
            int[] collected = DB.GetIntArray("CollectionCollected");
            for (int i = 0; i < collected.Length; i++)
                m_collected.Add(collected[i]);
        }

        // Dictionary.Add throws if the config lists the same id twice.
        CapsConfig.LoadConfigFile(
            "Collection",
            (data) =>
            {
                Collection c = new Collection();
                c.id = int.Parse(data[0]);
                c.spriteName = data[1];
                m_collectionData.Add(c.id, c);
            }
            , null);
    }

    public void ClearData()
    {
        m_collected.Clear();
        DB.DeleteKey("CollectionCollected");
    }

    /// <summary>
    /// Takes the union of server and local ids, so nothing collected locally is removed; it saves
    /// and sets isChanged only when a new id arrives.
    /// </summary>
    public void SyncDataFromServer(ref bool isChanged)
    {
        bool updateSuccess = false;
        int[] serverCollections = Util.StringToIntArray(LocalUser.Current.CollectionCollected_Server);
        if (serverCollections != null && serverCollections.Length > 0)
        {
            for (int i = 0; i < serverCollections.Length; i++)
            {
                if (!m_collected.Contains(serverCollections[i]))
                {
                    m_collected.Add(serverCollections[i]);
                    updateSuccess = true;
                    isChanged = true;
                }
            }
        }

        if (updateSuccess)
            SaveCollection();
    }

    public void AddCollection(int id)
    {
        m_collected.Add(id);
        // Adding an id already held leaves the set unchanged but still saves.
        SaveCollection();
    }    

    public int[] GetCollectionIds()
    {
        return m_collected.ToArray();
    }

    /// <summary>
    /// Every collected id must have a config entry, or the dictionary lookup throws; the order
    /// follows the set's enumeration.
    /// </summary>
    public Collection[] GetCollectionDatas()
    {
        Collection[] collections = new Collection[m_collected.Count];
        int[] ids = GetCollectionIds();
        for (int i = 0; i < collections.Length; i++)
        {
            collections[i] = m_collectionData[ids[i]];
        }
        return collections;
    }

    public Collection GetCollectionData(int id)
    {
        if (m_collectionData.ContainsKey(id))
            return m_collectionData[id];
        else
            return null;
    }

    private void SaveCollection()
    {
        int[] ids = m_collected.ToArray();
        LocalUser.Current.CollectionCollected_Server = Util.IntArrayToString(ids);
        DB.SetIntArray("CollectionCollected", ids);
    }

    public bool HasAnyCollection()
    {
        return m_collected.Count > 0;
    }
}
