// Stand-in for the Unity engine: Vector2 (skeleton, to be filled in).
namespace UnityEngine
{
	public struct Vector2 { }
}
