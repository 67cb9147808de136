/// <summary>
/// A challenge room: its id, whether it is open (State 1) or closed (0), how many places are free, and
/// its area ("activity" rooms are not joined automatically).
/// </summary>
public class CloudRoom
{
	public string RoomId { get; set; }
	public int State { get; set; }
	public int EmptyPosition { get; set; }
	public string Area1 { get; set; }
}
