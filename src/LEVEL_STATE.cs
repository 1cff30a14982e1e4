/// <summary>
/// Saved progress of one level.
/// </summary>
public enum LEVEL_STATE
{
	UNPLAYED,
	COMPLETED,
	SKIPPED
}
