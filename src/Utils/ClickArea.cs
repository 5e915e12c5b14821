/*
 * An invisible UI Graphic that draws no geometry but still receives raycasts, giving a clickable
 * area the size of its RectTransform.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Utils
{
    // Simple Clickable Area to attach
    public class ClickArea : Graphic
    {
        protected ClickArea()
        {
            useLegacyMeshGeneration = false;
        }

        protected override void Awake()
        {
            base.Awake();
            raycastTarget = true;
        }

        protected override void OnPopulateMesh(VertexHelper vh)
        {
            vh.Clear();
        }
    }
}
