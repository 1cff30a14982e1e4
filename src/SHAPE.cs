/// <summary>
/// Collision shape of an Obstacle: CIRCLE reads a CircleCollider2D, LINE an EdgeCollider2D and
/// RECT the collider's bounds.
/// </summary>
public enum SHAPE
{
	CIRCLE,
	RECT,
	LINE
}
