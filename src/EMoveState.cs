/*
 * Whether something is currently moving or static.
 */
namespace TorroNor
{
	public enum EMoveState
	{
		MOVING,
		STATIC
	}
}
