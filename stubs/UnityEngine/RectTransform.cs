// Stand-in for UnityEngine.RectTransform (Unity engine): a Transform with a pivot and a size; anchoredPosition is the
// local x/y (anchors at the parent's centre) and rect the size around the pivot.
namespace UnityEngine
{
    public sealed class RectTransform : Transform
    {
        RectTransform() { }

        public Vector2 pivot { get; set; } = new Vector2(0.5f, 0.5f);
        public Vector2 sizeDelta { get; set; } = new Vector2(100f, 100f);

        public Vector2 anchoredPosition
        {
            get { return new Vector2(localPosition.x, localPosition.y); }
            set { localPosition = new Vector3(value.x, value.y, localPosition.z); }
        }

        public Rect rect { get { return new Rect(-pivot.x * sizeDelta.x, -pivot.y * sizeDelta.y, sizeDelta.x, sizeDelta.y); } }
    }
}
