// Stands in for NGUI's inventory example: item kinds (InvBaseItem), item instances (InvGameItem), databases, equipment, storage and the slot base.
using System.Collections.Generic;
using UnityEngine;

[System.Serializable]
public class InvBaseItem
{
	public enum Slot { None, Weapon, Shield, Body, Shoulders, Bracers, Boots, Trinket, _LastDoNotUse }

	public int id16 = 0;
	public string name = "New Item";
	public string description;
	public Slot slot = Slot.None;
	public int minItemLevel = 1;
	public int maxItemLevel = 50;
	public Color color = Color.white;
	public string iconName = "";
	/// <summary>Model shown on the attachment point of the slot when worn.</summary>
	public GameObject attachment;
}

public class InvGameItem
{
	public enum Quality { Broken, Cursed, Damaged, Worn, Sturdy, Polished, Improved, Crafted, Superior, Enchanted, Epic, Legendary, _LastDoNotUse }

	[SerializeField] int mBaseItemID = 0;
	public Quality quality = Quality.Sturdy;
	public int itemLevel = 1;

	[System.NonSerialized] InvBaseItem mBaseItem;

	public InvGameItem (int id) { mBaseItemID = id; }
	public InvGameItem (int id, InvBaseItem bi) { mBaseItemID = id; mBaseItem = bi; }

	public int baseItemID { get { return mBaseItemID; } }

	public InvBaseItem baseItem
	{
		get
		{
			if (mBaseItem == null) mBaseItem = InvDatabase.FindByID(mBaseItemID);
			return mBaseItem;
		}
	}

	/// <summary>"Epic Sword" style: the quality, then the kind.</summary>
	public string name { get { return baseItem == null ? null : quality + " " + baseItem.name; } }
}

public class InvDatabase : MonoBehaviour
{
	static readonly List<InvDatabase> mList = new List<InvDatabase>();

	/// <summary>Every database in the scene, in the order they came up.</summary>
	public static List<InvDatabase> list
	{
		get
		{
			mList.RemoveAll(db => db == null);
			return mList;
		}
	}

	/// <summary>Upper 16 bits of a full item ID.</summary>
	public int databaseID = 0;
	public List<InvBaseItem> items = new List<InvBaseItem>();

	void Awake () { if (!mList.Contains(this)) mList.Add(this); }
	void OnDestroy () { mList.Remove(this); }

	InvBaseItem GetItem (int id16)
	{
		foreach (InvBaseItem item in items) if (item.id16 == id16) return item;
		return null;
	}

	/// <summary>The item kind of a full ID: database in the upper 16 bits, item in the lower.</summary>
	public static InvBaseItem FindByID (int id32)
	{
		int dbID = (id32 >> 16) & 0xFFFF;
		foreach (InvDatabase db in list)
			if (db.databaseID == dbID) return db.GetItem(id32 & 0xFFFF);
		return null;
	}
}

public class InvEquipment : MonoBehaviour
{
	[System.NonSerialized] InvGameItem[] mItems;
	[System.NonSerialized] InvAttachmentPoint[] mAttachments;

	public InvGameItem[] equippedItems { get { return mItems; } }

	/// <summary>Puts the item in its own slot; returns what was there before, or the item itself when it fits no slot.</summary>
	public InvGameItem Equip (InvGameItem item)
	{
		if (item == null) return null;
		InvBaseItem bi = item.baseItem;
		if (bi == null) return item;
		return Replace(bi.slot, item);
	}

	public InvGameItem Unequip (InvBaseItem.Slot slot) { return Replace(slot, null); }

	/// <summary>Swaps the slot's item for this one (null empties it) and shows the new item's model; returns the old item.</summary>
	public InvGameItem Replace (InvBaseItem.Slot slot, InvGameItem item)
	{
		InvBaseItem bi = item != null ? item.baseItem : null;
		if (slot == InvBaseItem.Slot.None || slot == InvBaseItem.Slot._LastDoNotUse) return item;
		if (bi != null && bi.slot != slot) return item;

		if (mItems == null) mItems = new InvGameItem[(int)InvBaseItem.Slot._LastDoNotUse];
		int index = (int)slot - 1;
		InvGameItem prev = mItems[index];
		mItems[index] = item;

		if (mAttachments == null) mAttachments = GetComponentsInChildren<InvAttachmentPoint>();
		foreach (InvAttachmentPoint ip in mAttachments)
		{
			if (ip.slot != slot) continue;
			ip.Attach(bi != null ? bi.attachment : null);
		}
		return prev;
	}

	public InvGameItem GetItem (InvBaseItem.Slot slot)
	{
		if (slot == InvBaseItem.Slot.None || slot == InvBaseItem.Slot._LastDoNotUse || mItems == null) return null;
		return mItems[(int)slot - 1];
	}

	public bool HasEquipped (InvBaseItem.Slot slot) { return GetItem(slot) != null; }
}

/// <summary>A slot that shows an item it observes; a click picks the item up or puts the held one in.</summary>
public abstract class UIItemSlot : MonoBehaviour
{
	public UISprite icon;
	public UIWidget background;
	public UILabel label;

	/// <summary>The item taken out of a slot and not yet put anywhere.</summary>
	public static InvGameItem mDraggedItem;

	protected abstract InvGameItem observedItem { get; }

	/// <summary>Puts the item in the slot and returns what was there; an unfit item comes back unchanged.</summary>
	protected abstract InvGameItem Replace (InvGameItem item);

	void OnClick ()
	{
		if (mDraggedItem != null) mDraggedItem = Replace(mDraggedItem);
		else if (observedItem != null) mDraggedItem = Replace(null);
		Show();
	}

	void Update () { Show(); }

	void Show ()
	{
		InvGameItem item = observedItem;
		InvBaseItem bi = item != null ? item.baseItem : null;
		if (icon != null)
		{
			icon.enabled = bi != null && !string.IsNullOrEmpty(bi.iconName);
			if (bi != null) { icon.spriteName = bi.iconName; icon.color = bi.color; }
		}
		if (label != null) label.text = item != null ? item.name : "";
		if (background != null) background.color = item != null ? Color.white : Color.grey;
	}

	public override string ScreenText ()
	{
		InvGameItem item = observedItem;
		return item != null ? "holds " + item.name + " (level " + item.itemLevel + ")" : "empty";
	}
}

/// <summary>A grid of storage slots made from a template; each slot shows one entry of the storage.</summary>
public class UIItemStorage : MonoBehaviour
{
	public int maxItemCount = 8;
	public int maxRows = 4;
	public int maxColumns = 4;
	public GameObject template;
	public int spacing = 128;
	public int padding = 10;

	[System.NonSerialized] List<InvGameItem> mItems = new List<InvGameItem>();

	public List<InvGameItem> items
	{
		get
		{
			while (mItems.Count < maxItemCount) mItems.Add(null);
			return mItems;
		}
	}

	public InvGameItem GetItem (int slot) { return slot >= 0 && slot < items.Count ? mItems[slot] : null; }

	/// <summary>Stores the item in the slot and returns what was there; past the last slot the item comes back.</summary>
	public InvGameItem Replace (int slot, InvGameItem item)
	{
		if (slot < 0 || slot >= maxItemCount) return item;
		InvGameItem prev = items[slot];
		mItems[slot] = item;
		return prev;
	}

	void Start ()
	{
		if (template == null) return;
		int count = 0;
		for (int y = 0; y < maxRows; ++y)
		{
			for (int x = 0; x < maxColumns; ++x)
			{
				if (count >= maxItemCount) return;
				GameObject go = NGUITools.AddChild(gameObject, template);
				go.SetActive(false);   // the slot wakes once it knows its storage
				go.name = "Slot" + count;
				go.transform.localPosition = new Vector3(padding + (x + 0.5f) * spacing, -padding - (y + 0.5f) * spacing, 0f);
				UIStorageSlot slot = go.GetComponent<UIStorageSlot>();
				if (slot != null)
				{
					slot.storage = this;
					slot.slot = count;
				}
				go.SetActive(true);
				++count;
			}
		}
	}
}
