// Stand-in for UnityEngine.AnimatorStateInfo (Unity engine): the name of an Animator's current state.
namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        readonly string m_name;

        internal AnimatorStateInfo(string name) { m_name = name; }

        // "idle" matches a state played as "idle" or "Base.idle"; "Base.idle" matches both as well,
        // but not "UperBody.idle".
        public bool IsName(string name)
        {
            if (m_name == null || name == null) return false;
            if (m_name == name) return true;
            int a = m_name.LastIndexOf('.');
            int b = name.LastIndexOf('.');
            if (m_name.Substring(a + 1) != name.Substring(b + 1)) return false;
            return a < 0 || b < 0;
        }
    }
}
