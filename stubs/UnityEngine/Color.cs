// Stand-in for the Unity engine: Color (skeleton, to be filled in).
namespace UnityEngine
{
	public struct Color { }
}
