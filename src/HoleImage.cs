/*
 * Image that draws only where the stencil of its enclosing masks does not match, the reverse of a
 * normal masked Image, so it fills outside the mask area.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Rendering;
using UnityEngine.UI;

public class HoleImage : Image
{
	public override Material GetModifiedMaterial(Material baseMaterial)
	{
		Material modifiedMaterial = baseMaterial;
		
		if (m_ShouldRecalculateStencil)
		{
			var rootCanvas = MaskUtilities.FindRootSortOverrideCanvas(transform);
			m_StencilValue = maskable ? MaskUtilities.GetStencilDepth(transform, rootCanvas) : 0;
			m_ShouldRecalculateStencil = false;
		}
		
		var mask = GetComponent<Mask>();
		Material candMat = null;
		if (m_StencilValue > 0)
		{
			if (mask == null || !mask.IsActive())
			{
				// Depth 2 gives reference and read mask 3, and NotEqual skips pixels inside all
				// enclosing masks.
				candMat = StencilMaterial.Add(modifiedMaterial, (1 << m_StencilValue) - 1, StencilOp.Keep, CompareFunction.NotEqual, ColorWriteMask.All, (1 << m_StencilValue) - 1, 0);
				// Releases the previous stencil material before replacing it.
				StencilMaterial.Remove(m_MaskMaterial);
				m_MaskMaterial = candMat;
				modifiedMaterial = m_MaskMaterial;
			}
		}
		
		return modifiedMaterial;
	}
}
