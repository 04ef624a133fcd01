/*
 * Pools instances of view prefabs and records which owner holds each one. The static map is shared
 * by every ViewPool with the same type arguments and is keyed by the prefab's instance ID. Its
 * inner map pairs each created instance with an owner, and a null owner marks the instance as
 * free. MallocView reuses a free instance or creates one, FreeView nulls the owner, and ClearPool
 * drops a prefab's entries without destroying them.
 */
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityLibrary.Extensions;

namespace UnityLibrary.Helpers
{
	public class ViewPool<TPrefab, TOwner>
		where TPrefab : MonoBehaviour
		where TOwner : class
	{
		static Dictionary<int, Dictionary<TPrefab, TOwner>> viewPool = new Dictionary<int, Dictionary<TPrefab, TOwner>>();


		public void ClearPool(int prefabInstanceId)
		{
			if (viewPool.ContainsKey(prefabInstanceId))
			{
				viewPool[prefabInstanceId].Clear();

				viewPool.Remove(prefabInstanceId);
			}
		}

		public void ClearPool(TPrefab viewPrefab)
		{
			if (viewPrefab != null)
			{
				ClearPool(viewPrefab.GetInstanceID());
			}
		}

		public TPrefab MallocView(TPrefab viewPrefab, TOwner owner, Transform parentTransform, bool resetLocal = true)
		{
			if (viewPrefab == null)
				return null;

			TPrefab instance;

			int viewPrefabInstanceId = viewPrefab.GetInstanceID();

			if (!viewPool.ContainsKey(viewPrefabInstanceId))
			{
				viewPool.Add(viewPrefabInstanceId, new Dictionary<TPrefab, TOwner>());
			}

			// find owner == null
			var freeViewOwnerNullPair = viewPool[viewPrefabInstanceId].FirstOrDefault(p => p.Value == null);

			// With no free entry, FirstOrDefault returns a default pair whose Key is null.
			if (freeViewOwnerNullPair.Key != null)
			{
				// use free view
				instance = freeViewOwnerNullPair.Key;
				instance.transform.parent = null;
				instance.transform.parent = parentTransform;

				instance.transform.ResetLocal();

				viewPool[viewPrefabInstanceId][instance] = owner;
			}
			else
			{
				instance = Object.Instantiate<TPrefab>(viewPrefab);
				// The suffix is the pool size after adding, so with two existing views the new one
				// gets 3 appended.
				instance.name = instance.name + (viewPool[viewPrefabInstanceId].Count + 1);
				instance.transform.parent = null;
				instance.transform.parent = parentTransform;

				instance.transform.ResetLocal();

				viewPool[viewPrefabInstanceId].Add(instance, owner);
			}

			return instance;
		}

		public void FreeView(int prefabInstanceId, TPrefab view)
		{
			if (view == null || !viewPool.ContainsKey(prefabInstanceId))
			{
				return;
			}

			// Indexer assignment also adds a view not yet in this prefab's map, as a free entry.
			viewPool[prefabInstanceId][view] = null;
		}

		public void FreeView(TPrefab viewPrefab, TPrefab view)
		{
			if (viewPrefab == null)
			{
				return;
			}

			FreeView(viewPrefab.GetInstanceID(), view);
		}
	}

}
