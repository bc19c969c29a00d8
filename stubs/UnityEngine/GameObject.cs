// Stand-in for the Unity engine: GameObject (skeleton, to be filled in).
namespace UnityEngine
{
	public class GameObject : Object { }
}
