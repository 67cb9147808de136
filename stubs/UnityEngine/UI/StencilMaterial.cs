// Stand-in for UnityEngine.UI.StencilMaterial (Unity engine): shared copies of a material with stencil settings, counted by use.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine.UI
{
    public static class StencilMaterial
    {
        class Entry
        {
            public Material baseMat, customMat;
            public int count, stencilId, readMask, writeMask;
            public StencilOp operation;
            public CompareFunction compareFunction;
            public ColorWriteMask colorMask;
        }

        static readonly List<Entry> s_list = new List<Entry>();

        public static Material Add(Material baseMat, int stencilID, StencilOp operation, CompareFunction compareFunction, ColorWriteMask colorWriteMask, int readMask, int writeMask)
        {
            if ((stencilID <= 0 && colorWriteMask == ColorWriteMask.All) || baseMat == null) return baseMat;
            foreach (Entry e in s_list)
                if (e.baseMat == baseMat && e.stencilId == stencilID && e.operation == operation && e.compareFunction == compareFunction
                    && e.colorMask == colorWriteMask && e.readMask == readMask && e.writeMask == writeMask)
                {
                    e.count++;
                    return e.customMat;
                }
            // Unity warns and returns baseMat unchanged when the material lacks the stencil
            // properties; this stub copies it and sets them anyway.
            Material m = new Material(baseMat);
            m.name = "Stencil Id:" + stencilID + ", Op:" + operation + ", Comp:" + compareFunction + ", WriteMask:" + writeMask + ", ReadMask:" + readMask + ", ColorMask:" + colorWriteMask + " (" + baseMat.name + ")";
            m.SetInt("_Stencil", stencilID);
            m.SetInt("_StencilOp", (int)operation);
            m.SetInt("_StencilComp", (int)compareFunction);
            m.SetInt("_StencilReadMask", readMask);
            m.SetInt("_StencilWriteMask", writeMask);
            m.SetInt("_ColorMask", (int)colorWriteMask);
            s_list.Add(new Entry { baseMat = baseMat, customMat = m, count = 1, stencilId = stencilID, operation = operation, compareFunction = compareFunction, colorMask = colorWriteMask, readMask = readMask, writeMask = writeMask });
            return m;
        }

        public static void Remove(Material customMat)
        {
            if (customMat == null) return;
            for (int i = 0; i < s_list.Count; i++)
            {
                if (s_list[i].customMat != customMat) continue;
                // The entry is only dropped at zero; Unity also destroys its custom material then.
                if (--s_list[i].count == 0) s_list.RemoveAt(i);
                return;
            }
        }
    }
}
