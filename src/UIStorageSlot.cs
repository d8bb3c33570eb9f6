using UnityEngine;

/// <summary>
/// Equipment slot can accept and release items.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Storage Slot")]
public class UIStorageSlot : UIItemSlot
{
	public UIItemStorage storage;
	public int slot = 0;
	
	protected override InvGameItem observedItem { get { return storage != null ? storage.GetItem(slot) : null; } }
	/// <summary>
	/// With no storage the item is handed back and the slot shows empty.
	/// </summary>
	protected override InvGameItem Replace (InvGameItem item) { return storage != null ? storage.Replace(slot, item) : item; }
}
