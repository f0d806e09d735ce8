using UnityEngine;

namespace EvtaLix.Effects
{
	/// <summary>
	/// Looks up the vanilla Mayhem card's first spawned object (its screen-edge bounce) once
	/// and caches it.
	/// </summary>
	internal static class VanillaScreenEdge
	{
		private static ObjectsToSpawn cached;
		private static bool searched;

		public static ObjectsToSpawn Get()
		{
			// The lookup happens once; after a miss later calls return null and do not search
			// again.
			if (searched) return cached;
			searched = true;
			try
			{
				GameObject card = Resources.Load<GameObject>("0 cards/Mayhem");
				Gun gun = card != null ? card.GetComponent<Gun>() : null;
				if (gun != null && gun.objectsToSpawn != null && gun.objectsToSpawn.Length != 0)
					cached = gun.objectsToSpawn[0];
			}
			catch
			{
				// Any failure while loading counts as not found, and the warning is logged a
				// single time.
				cached = null;
			}
			if (cached == null)
				Debug.LogWarning("[EvtaLix] Mayhem screen-edge bounce not found; Meat Yeet will only bounce off walls.");
			return cached;
		}
	}
}
