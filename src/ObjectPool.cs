using UnityEngine;

public static class ObjectPool {
	/// <summary>Destroys every child of the parent, so a list can be filled again.</summary>
	public static void ClearChild(Transform parent) {
		for (int i = parent.childCount - 1; i >= 0; i--) {
			Object.Destroy(parent.GetChild(i).gameObject);
		}
	}
}
