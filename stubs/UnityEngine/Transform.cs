// Stand-in for the Unity engine: Transform (skeleton, to be filled in).
namespace UnityEngine
{
	public class Transform : Component { }
}
