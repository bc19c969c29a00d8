// Stand-in for the Unity engine: Vector3 (skeleton, to be filled in).
namespace UnityEngine
{
	public struct Vector3 { }
}
