/*
 * Contract for pooled objects: the owning GameObjectPool is assigned through a write-only
 * property, and Destroy disposes of the object.
 */
using UnityEngine;

namespace Friends 
{
	public interface IPooledObject
	{
		GameObjectPool GameObjectPool{set;}
		void Destroy();
	}
}
