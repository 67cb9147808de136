/// <summary>
/// Base of the managers that load their data when made (FtueManager, GameUserItemManager):
/// Reload makes them load it again.
/// </summary>
public abstract class BaseManager
{
    public abstract void Reload();
}
