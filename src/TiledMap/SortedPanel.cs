/*
 * A bucket keeps a list of DepthObjects whose transforms are its children. After any add or update
 * marks it dirty, the next Update sorts a copy of the list by ascending depth and assigns sibling
 * indices in that order, so lower depth comes first. The add methods reparent the transform and
 * set the dirty flag. The remove methods only drop the list entry, which leaves the remaining
 * children in sorted order.
 */
using UnityEngine;
using System.Collections.Generic;
using System;
using TiledMap;

namespace TiledMap
{
    public class SortedPanel : MonoBehaviour
    {
        [NonSerialized]
        public bool dirty;
        public List<DepthObject> objects = new List<DepthObject>();

        void Update()
        {
            if (dirty)
            {
                // The sort runs on a copy, so the list keeps its insertion order.
                DepthObject[] childs = new DepthObject[objects.Count];
                for (int i = 0; i < objects.Count; i++)
                {
                    childs[i] = objects[i];
                }
                if (childs.Length >= 2)
                {
                    // This is a bubble sort with a strict comparison, so equal depths keep list
                    // order: depths [5, 2, 2] become [2, 2, 5] with the two 2s unswapped. Cost
                    // grows with the square of the count.
                    for (int i = 0; i < childs.Length; i++)
                    {
                        for (int j = childs.Length - 2; j >= i; j--)
                        {
                            if (childs[j].depth > childs[j + 1].depth)
                            {
                                DepthObject obj = childs[j];
                                childs[j] = childs[j + 1];
                                childs[j + 1] = obj;
                            }
                        }
                    }
                }

                for (int i = 0; i < childs.Length; i++)
                {
                    childs[i].transform.SetSiblingIndex(i);

                }
                dirty = false;
            }
        }

        /// <summary>
        /// The match is by the unit's DepthObject reference. The returned flag lets a caller stop
        /// searching other panels.
        /// </summary>
        public bool RemoveObject(MapUnit obj)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (obj.depthObject == objects[i])
                {
                    objects.RemoveAt(i);
                    return true;
                }
            }
            return false;
        }

        public void RemoveObject(DepthObject obj)
        {
            for (int i = 0; i < objects.Count; i++)
            {
                if (obj == objects[i])
                {
                    objects.RemoveAt(i);
                    return;
                }
            }
        }

        public DepthObject AddObject(GameObject obj, int depth)
        {
            DepthObject dep = new DepthObject();
            dep.depth = depth;
            dep.transform = obj.transform;
            return AddObject(dep);
        }

        /// <summary>
        /// The DepthObject keeps a back-reference to this panel, which MapObjectSort compares when
        /// moving objects between buckets.
        /// </summary>
        public DepthObject AddObject(DepthObject obj)
        {
            obj.transform.parent = transform;
            obj.panel = this;
            objects.Add(obj);
            dirty = true;
            return obj;
        }
        
        public void AddObject(MapUnit mapUnit)
        {
            DepthObject depthObjet = new DepthObject();
            depthObjet.depth = mapUnit.depth;
            depthObjet.transform = mapUnit.transform;
            // The depth is copied once, and later SetDepth calls update it through
            // mapUnit.depthObject.
            mapUnit.depthObject = AddObject(depthObjet);
        }
    }
}
