/// <summary>
/// How a Gate opens. NONE leaves the gate where it is.
/// </summary>
public enum MOVE_TYPE
{
	NONE,
	SLIDE_LEFT,
	SLIDE_RIGHT
}
