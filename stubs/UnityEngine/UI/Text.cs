// Stand-in for UnityEngine.UI.Text (Unity engine): a UI label keeping its text; draws nothing.
namespace UnityEngine.UI
{
    public class Text : MaskableGraphic
    {
        string m_text = "";

        public virtual string text { get { return m_text; } set { m_text = value ?? ""; } }
    }
}
