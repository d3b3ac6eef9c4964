using System;
using System.Collections;
using System.Collections.Generic;

namespace Torleren.Vellelia.Framework
{
	/// <summary>
	/// A list of items.
	/// </summary>
	public abstract class ItemCollectionBase : ICollection
	{
		protected readonly List<Item> items;

		protected ItemCollectionBase(List<Item> items)
		{
			this.items = items;
		}

		public int Count { get { return items.Count; } }

		public Item this[int index] { get { return items[index]; } }

		public IEnumerator GetEnumerator()
		{
			return items.GetEnumerator();
		}

		public void CopyTo(Array array, int index)
		{
			((ICollection)items).CopyTo(array, index);
		}

		public bool IsSynchronized { get { return false; } }

		public object SyncRoot { get { return ((ICollection)items).SyncRoot; } }
	}

	/// <summary>
	/// The children of an item, in order, found by index or by name (null when absent).
	/// </summary>
	public class ChildItemsCollection : ItemCollectionBase
	{
		public ChildItemsCollection() : base(new List<Item>()) { }

		public Item this[string name]
		{
			get { return items.Find(item => item.Name == name); }
		}

		/// <summary>
		/// Gets the base name, or the base name with the lowest number from 1 that no child has.
		/// </summary>
		public string GetNewName(string baseName)
		{
			if (this[baseName] == null)
			{
				return baseName;
			}
			int number = 1;
			while (this[baseName + number] != null)
			{
				number++;
			}
			return baseName + number;
		}

		internal void Add(Item item)
		{
			items.Add(item);
		}
	}

	/// <summary>
	/// The items of a project of one type, wherever they stand.
	/// </summary>
	public class AllItemsByTypeCollection : ItemCollectionBase
	{
		internal AllItemsByTypeCollection(List<Item> items) : base(items) { }
	}

	/// <summary>
	/// All items of a project by full name (null when absent).
	/// </summary>
	public class AllItemsCollection : IEnumerable
	{
		readonly ChildItemsCollection top;

		internal AllItemsCollection(ChildItemsCollection top)
		{
			this.top = top;
		}

		public Item this[string fullName]
		{
			get
			{
				foreach (Item item in this)
				{
					if (item.FullName == fullName)
					{
						return item;
					}
				}
				return null;
			}
		}

		public IEnumerator GetEnumerator()
		{
			Stack<IEnumerator> stack = new Stack<IEnumerator>();
			stack.Push(top.GetEnumerator());
			while (stack.Count > 0)
			{
				IEnumerator current = stack.Peek();
				if (!current.MoveNext())
				{
					stack.Pop();
					continue;
				}
				Item item = (Item)current.Current;
				yield return item;
				stack.Push(item.Items.GetEnumerator());
			}
		}
	}
}
