/*
 * Holds items in a fixed number of slots, with parallel arrays for each slot's item, unit count
 * and mark count; a slot with a null item is empty. Stackable items share one slot up to
 * Constants.MaxItemStackSize and are represented by a single Item reference. Marks count units
 * added with markItem, so RemoveMarkedItems can take them back together. ToXML writes one item per
 * unit, and ImportFromXML feeds them back through AddItem, which restacks them.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml;

namespace Battlepaths.Items
{
	public class Inventory
	{
		/// <summary>
		/// The three arrays are indexed by slot and must stay aligned; Sort moves all three
		/// together.
		/// </summary>
		private int size_;
		private Item[] items_;
		private int[] quantities_;
		private int[] marked_;
		
		public int Size { get { return size_; } }
		public Item[] Items { get { return items_; } }
			
		public Inventory(int size)
		{
			size_ = size;
			items_ = new Item[size];
			quantities_ = new int[size];
			marked_ = new int[size];
		}
		
		public bool AddItem(Item item)
		{
			return AddItem(item, false);
		}
		
		/// <summary>
		/// A stackable item first goes onto the first slot with the same Name and room; the passed
		/// object is then not stored and only the count rises. Otherwise the item takes the first
		/// empty slot. Returns false for null or when neither exists.
		/// </summary>
		public bool AddItem(Item item, bool markItem)
		{
			if (item == null)
				return false;
			
			if (item.IsStackable) 
			{
				int stacksWithFreeSlots;
				List<int> quantity = GetItemQuantity(item.Name, out stacksWithFreeSlots);
				
				// The quantity query only decides whether the scan is worth doing; the scan
				// repeats the same name and room test.
				if (quantity.Count > 0 && stacksWithFreeSlots > 0)
				{
					for (int i = 0; i < items_.Length; i++)
					{
						if (items_[i] != null && items_[i].Name == item.Name && quantities_[i] < Constants.MaxItemStackSize) 
						{
							quantities_[i]++;
							if (markItem)
								marked_[i]++;
							return true;
						}
					}
				}
			}
			
			
			for (int i = 0; i < Size; i++) 
			{
				if (items_[i] == null) 
				{
					items_[i] = item;
					quantities_[i] = 1;
					if (markItem)
						marked_[i]++;
					return true;
				}
			}
			
			return false;
		}
		
		/// <summary>
		/// Stacking here depends on the slot's item being stackable, not the passed one, and it
		/// sets no mark.
		/// </summary>
		public bool AddItemAtPosition(Item item, int position)
		{
			if (position > Size - 1)
				return false;
			
			Item itemAtPosition = items_[position];
			if (itemAtPosition != null && itemAtPosition.IsStackable && itemAtPosition.Name == item.Name
				&& GetSlotQuantity(position) < Constants.MaxItemStackSize)
			{
				quantities_[position]++;
				return true;
			}
			else if (itemAtPosition == null)
			{
				items_[position] = item;
				quantities_[position] = 1;
				return true;
			}
			
			return false;
		}
		
		public bool CanCollect(Item item)
		{
			if (HasFreeSlots())
				return true;
			
			// With no empty slot, only SingleUse items can still fit, by joining a stack of the
			// same name with room; the test is on Type, not IsStackable.
			if (item.Type != ItemType.SingleUse) 
				return false;
			
			int stacksWithFreeSlots;
			List<int> quantity = GetItemQuantity(item.Name, out stacksWithFreeSlots);
			
			if (quantity.Count > 0 && stacksWithFreeSlots > 0)
				return true;
			
			return false;
		}
		
		public void Clear()
		{
			for (int i = 0; i < size_; ++i)
			{
				items_[i] = null;
				quantities_[i] = 0;
				marked_[i] = 0;
			}
		}
			
		public Item GetItemByIndex(int index)
		{
			return items_[index];
		}
		
		public Item GetItemByName(String name) 
		{
			foreach (var item in items_)
				if (item != null && item.Name == name)
					return item;

			return null;
		}
		
		/// <summary>
		/// Returns the count of every slot with that name, in slot order; the out value counts
		/// those below the stack cap. Example: stacks of 3 and of the cap give [3, cap] and 1.
		/// </summary>
		public List<int> GetItemQuantity(String name, out int stacksWithFreeSlots)
		{
			List<int> quantity = new List<int>();
			int freeSlot = 0;
			for (int i = 0; i < items_.Length; i++)
			{
				if (items_[i] != null && items_[i].Name == name)
				{
					quantity.Add(quantities_[i]);
					if (quantities_[i] < Constants.MaxItemStackSize)
					{
						freeSlot++;
					}
				}
			}
			
			stacksWithFreeSlots = freeSlot;
			return quantity;
		}
		
		public int GetSlotQuantity(int slotId)
		{
			if (items_[slotId] != null)
				return quantities_[slotId];
					
			return 0;
		}
		
		public bool HasFreeSlots()
		{
			foreach (var item in items_)
				if (item == null)
					return true;
				
			return false;
		}
		
		/// <summary>
		/// Loaded items are added after whatever is already held; items that find no room are
		/// dropped, since AddItem's result is ignored.
		/// </summary>
		public void ImportFromXML(XmlReader reader)
		{
			reader.ReadToFollowing("Inventory");
			List<Item> items = ItemLoader.Load(reader.ReadSubtree());
			
			foreach (var item in items) 
				AddItem(item);
		}
		
		public int OccupiedSlots()
		{
			int numSlots = 0;
			foreach (var item in items_)
				if (item != null)
					numSlots++;

			return numSlots;
		}
		
		/// <summary>
		/// Removes one unit and returns the slot's shared Item reference; the slot and its marks
		/// are cleared only when the count reaches zero.
		/// </summary>
		public Item RemoveItem(int index)
		{
			if (index < 0 || index >= size_)
				return null;
			
			if (items_[index] != null)
			{
				Item ret = items_[index];
				quantities_[index]--;
				
				if (quantities_[index] == 0)
				{
					items_[index] = null;
					marked_[index] = 0;
				}
				
				return ret;
			}
			
			return null;
		}
		
		/// <summary>
		/// Matches by reference and takes one unit from every slot holding that object.
		/// </summary>
		public void RemoveItem(Item toRemove)
		{
			for (int i = 0; i < items_.Length; i++)
				if (items_[i] == toRemove)
					RemoveItem(i);
		}
		
		public void RemoveMarkedItems() 
		{
			for (int i = 0; i < size_; ++i)
			{
				if (marked_[i] > 0) 
				{
					// When the marks reach the slot's count, the last removal clears marked_[i],
					// which ends this loop.
					for (int j = 0; j < marked_[i]; j++)
					{
						RemoveItem(i);
					}
				}
				
				marked_[i] = 0;
			}
		}
		
		public void Sort()
		{
			// Compacts occupied slots to the front in their current order, with their counts and
			// marks.
			Item[] sortedItems = new Item[Size];
			int[] sortedQuantities = new int[Size];
			int[] sortedMarks = new int[Size];
			int nextEmptyIndex = 0;
			
			for (int i = 0; i < Size; i++)
			{
				if ( items_[i] != null)
				{
					sortedItems[nextEmptyIndex] = items_[i];
					sortedQuantities[nextEmptyIndex] = quantities_[i];
					sortedMarks[nextEmptyIndex] = marked_[i];
					nextEmptyIndex++;
				}
			}

			// New arrays replace the old ones, so an array obtained earlier through Items no
			// longer reflects the inventory.
			items_ = sortedItems;
			quantities_  = sortedQuantities;
			marked_ = sortedMarks;
		}
		
		public string ToXML()
		{
			StringBuilder result = new StringBuilder();
			XmlWriterSettings xwSettings = new XmlWriterSettings();
			xwSettings.OmitXmlDeclaration = true;

			using (XmlWriter writer = XmlWriter.Create(result, xwSettings))
			{
				writer.WriteRaw("\n\n");
				writer.WriteStartElement("Inventory");

				if (OccupiedSlots() > 0)
				{
					for (int i = 0; i < items_.Length; i++)
					{
						if (items_[i] != null)
						{
							Item current = items_[i];
							// Each unit is written as a full item element, so a stack of five
							// appears five times; marks are not saved.
							for (int j = 0; j < quantities_[i]; j++)
							{
								writer.WriteRaw(current.ToXML());
								writer.WriteRaw("\n");
							}
						}
					}
				}

				writer.WriteEndElement();
			}

			return result.ToString();
		}
		
		public void UnmarkAllItems()
		{
			for (int i = 0; i < size_; i++)
				marked_[i] = 0;
		}
	}
}
