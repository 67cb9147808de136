// Stand-in for UnityEngine's script attributes AddComponentMenu, ExecuteInEditMode and HideInInspector (Unity engine):
// editor hints, read by nothing here.
using System;

namespace UnityEngine
{
    public sealed class AddComponentMenu : Attribute
    {
        public AddComponentMenu(string menuName) { }
    }

    public sealed class ExecuteInEditMode : Attribute
    {
    }

    public sealed class HideInInspector : Attribute
    {
    }
}
