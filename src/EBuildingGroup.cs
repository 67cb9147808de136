/// <summary>
/// A building group named in a story action (FsmUnlockBuilding); each value is the group's id in
/// the "BuildingGroup" config. InValid is 0, the value an action left unset holds, so that action
/// uses its plain groupId instead.
/// </summary>
public enum EBuildingGroup
{
    InValid = 0,
}
