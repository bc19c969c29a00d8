// Stand-in for the Unity engine: components (skeleton, to be filled in).
namespace UnityEngine
{
	public class Component : Object { }
	public class Behaviour : Component { }
	public class MonoBehaviour : Behaviour { }
}
