// Stand-in for the PoolManager package (PathologicalGames): a spawn pool that reuses despawned instances of its prefabs.
using System.Collections.Generic;
using UnityEngine;

namespace PathologicalGames
{
	public class SpawnPool : MonoBehaviour
	{
		public List<GameObject> prefabs = new List<GameObject>();

		private readonly Dictionary<Transform, string> made = new Dictionary<Transform, string>();
		private readonly List<Transform> idle = new List<Transform>();

		public Transform Spawn(string prefabName, Vector3 position, Quaternion rotation)
		{
			Transform spawn = idle.Find(t => made[t] == prefabName);
			if (spawn != null)
			{
				idle.Remove(spawn);
			}
			else
			{
				GameObject prefab = prefabs.Find(p => p.name == prefabName);
				bool active = prefab.activeSelf;
				prefab.SetActive(false);
				spawn = ((GameObject)Instantiate(prefab)).transform;
				prefab.SetActive(active);
				made[spawn] = prefabName;
				spawn.parent = transform;
			}
			spawn.position = position;
			spawn.rotation = rotation;
			// No OnSpawned or OnDespawned message is sent here, unlike PoolManager, which
			// broadcasts them to the instance.
			spawn.gameObject.SetActive(true);
			return spawn;
		}

		public void Despawn(Transform spawn)
		{
			if (idle.Contains(spawn))
			{
				return;
			}
			spawn.gameObject.SetActive(false);
			spawn.parent = transform;
			idle.Add(spawn);
		}
	}
}
