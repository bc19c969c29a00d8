// Stand-in for the Unity engine: the base of every engine object (skeleton, to be filled in).
namespace UnityEngine
{
	public class Object { }
}
