// Stand-in for UnityEngine.UI.Graphic and UnityEngine.UI.MaskableGraphic (Unity engine): keeps colour and material and the
// stencil state that masks use; draws nothing.
using UnityEngine.EventSystems;
using UnityEngine.Rendering;

namespace UnityEngine.UI
{
    public abstract class Graphic : UIBehaviour
    {
        Color m_color = Color.white;
        Material m_material;

        public virtual Color color { get { return m_color; } set { m_color = value; } }
        /// <summary>
        /// The getter gives null when no material was set, whereas Unity falls back to the default
        /// UI material; neither setter marks anything dirty, unlike Unity.
        /// </summary>
        public virtual Material material { get { return m_material; } set { m_material = value; } }
        public RectTransform rectTransform { get { return GetComponent<RectTransform>(); } }
    }

    public abstract class MaskableGraphic : Graphic
    {
        protected bool m_ShouldRecalculateStencil = true;
        protected Material m_MaskMaterial;
        protected int m_StencilValue;

        public MaskableGraphic() { maskable = true; }

        public bool maskable { get; set; }

        // As in Unity: inside n masks, draw only where the stencil equals the n lower bits.
        public virtual Material GetModifiedMaterial(Material baseMaterial)
        {
            Material toUse = baseMaterial;
            if (m_ShouldRecalculateStencil)
            {
                Transform rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
                m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, rootCanvas) : 0;
                m_ShouldRecalculateStencil = false;
            }
            Mask mask = GetComponent<Mask>();
            if (m_StencilValue > 0 && (mask == null || !mask.IsActive()))
            {
                Material maskMat = StencilMaterial.Add(toUse, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.Equal, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
                StencilMaterial.Remove(m_MaskMaterial);
                m_MaskMaterial = maskMat;
                toUse = m_MaskMaterial;
            }
            return toUse;
        }
    }
}
