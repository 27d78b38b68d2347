/*
 * Manages copies of one or more prefabs, keeping idle ones inactive in a free list and spawned
 * ones in an active list. Create fills the free list ahead of time. Spawn takes the first free
 * copy, or else recycles the oldest active one, or else makes a new one; it then places,
 * optionally scales and activates that copy and hands the pool to its IPooledObject components.
 * Destroy deactivates a copy and returns it to the free list.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Friends
{
	// A pool of inactive copies of one or more prefabs, kept under a parent and spawned in turn.
	public class GameObjectPool
	{
		private GameObject[] m_Prefabs;
		private Transform m_Parent;
		private List<GameObject> m_Free = new List<GameObject>();
		private List<GameObject> m_Active = new List<GameObject>();

		public Vector2 ScaleRange { get; set; }

		public static GameObjectPool Create(GameObject prefab, int size, Transform parent)
		{
			return Create(new GameObject[] { prefab }, size, parent);
		}

		public static GameObjectPool Create(GameObject[] prefabs, int size, Transform parent)
		{
			GameObjectPool pool = new GameObjectPool();
			pool.m_Prefabs = prefabs;
			pool.m_Parent = parent;
			for (int i = 0; i < size; i++)
			{
				GameObject go = pool.Make();
				go.SetActive(false);
				pool.m_Free.Add(go);
			}
			return pool;
		}

		public GameObject Spawn(Vector3 position)
		{
			return Spawn(position, Vector3.zero);
		}

		public GameObject Spawn(Vector3 position, Vector3 eulerAngles)
		{
			// Copies destroyed outside the pool are dropped first, so they are never picked for
			// reuse.
			m_Active.RemoveAll(active => active == null);
			GameObject go;
			if (m_Free.Count > 0)
			{
				go = m_Free[0];
				m_Free.RemoveAt(0);
			}
			else if (m_Active.Count > 0)
			{
				// none is free: the oldest is used again
				go = m_Active[0];
				m_Active.RemoveAt(0);
				go.SetActive(false);
			}
			else
			{
				go = Make();
			}
			go.transform.SetParent(m_Parent, true);
			go.transform.position = position;
			go.transform.eulerAngles = eulerAngles;
			// A zero range leaves the scale untouched. A range of (0.8, 1.2) gives a uniform
			// random scale between those values.
			if (ScaleRange != Vector2.zero)
				go.transform.localScale = Vector3.one * Random.Range(ScaleRange.x, ScaleRange.y);
			foreach (IPooledObject pooled in go.GetComponents<IPooledObject>())
				pooled.GameObjectPool = this;
			m_Active.Add(go);
			go.SetActive(true);
			return go;
		}

		public void Destroy(GameObject go)
		{
			if (go == null)
				return;
			go.SetActive(false);
			m_Active.Remove(go);
			// Destroying the same copy twice still leaves one entry in the free list.
			if (!m_Free.Contains(go))
				m_Free.Add(go);
		}

		public void DestroyAll()
		{
			foreach (GameObject go in m_Active.ToArray())
				Destroy(go);
		}

		private GameObject Make()
		{
			// The integer Random.Range excludes its upper bound, so each prefab in the array is
			// equally likely.
			return Object.Instantiate(m_Prefabs[Random.Range(0, m_Prefabs.Length)], m_Parent);
		}
	}
}
