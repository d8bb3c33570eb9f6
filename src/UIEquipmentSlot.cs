/*
 * Ties an item slot to one slot of an InvEquipment. Reading and replacing go through that
 * equipment; without one, the slot shows nothing and hands the offered item back.
 */
using UnityEngine;

/// <summary>
/// Equipment slot can accept and release items.
/// </summary>

[AddComponentMenu("NGUI/Examples/UI Equipment Slot")]
public class UIEquipmentSlot : UIItemSlot
{
	public InvEquipment equipment;
	public InvBaseItem.Slot slot;
	
	protected override InvGameItem observedItem { get { return equipment != null ? equipment.GetItem(slot) : null; } }

	protected override InvGameItem Replace (InvGameItem item)
	{
		return (equipment != null ? equipment.Replace(slot, item) : item);
	}
}
