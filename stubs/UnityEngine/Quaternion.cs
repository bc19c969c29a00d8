// Stand-in for the Unity engine: Quaternion (skeleton, to be filled in).
namespace UnityEngine
{
	public struct Quaternion { }
}
