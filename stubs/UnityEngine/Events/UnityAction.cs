// Stand-in for UnityEngine.Events.UnityAction<T0, T1> (Unity engine): the delegate of SceneManager.sceneLoaded.
namespace UnityEngine.Events
{
    public delegate void UnityAction<T0, T1>(T0 arg0, T1 arg1);
}
