/*
 * On start, creates a randomly rolled item for each ID in itemIDs, equips it on this object's
 * InvEquipment (adding one if missing), then removes this component so the work happens only once.
 */
using UnityEngine;

/// <summary>
/// Helper script that will equip items automatically on start.
/// </summary>

[AddComponentMenu("NGUI/Examples/Equip Items")]
public class EquipItems : MonoBehaviour
{
	public int[] itemIDs;

	void Start ()
	{
		if (itemIDs != null && itemIDs.Length > 0)
		{
			// GetComponent<T>() doesn't allocate memory unlike gameObject.GetComponent<T>()
			InvEquipment eq = GetComponent<InvEquipment>();
			if (eq == null) eq = gameObject.AddComponent<InvEquipment>();
			int qualityRange = (int)InvGameItem.Quality._LastDoNotUse;

			for (int i = 0, imax = itemIDs.Length; i < imax; ++i)
			{
				int itemID = itemIDs[i];
				InvBaseItem bi = InvDatabase.FindByID(itemID);

				if (bi != null)
				{
					InvGameItem item = new InvGameItem(itemID, bi);
					// The integer Random.Range excludes its maximum, so quality is any enum value
					// below _LastDoNotUse.
					item.quality = (InvGameItem.Quality)Random.Range(0, qualityRange);
					item.itemLevel = NGUITools.RandomRange(bi.minItemLevel, bi.maxItemLevel);
					eq.Equip(item);
				}
				else Debug.LogWarning("Can't resolve the item ID of " + itemID);
			}
		}
		// The component is destroyed whether or not any items were equipped.
		Destroy(this);
	}
}
