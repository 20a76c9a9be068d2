// Stand-in for NGUI's BetterList<T>: a growable list with a public buffer and size.
using System;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// A list whose backing array (buffer) and item count (size) are public, as the scripts read them.
/// </summary>
public class BetterList<T> : IEnumerable<T>
{
	/// <summary>Backing array; only the first size entries are in use.</summary>
	public T[] buffer;

	/// <summary>Number of items in use.</summary>
	public int size = 0;

	public delegate int CompareFunc(T left, T right);

	public T this[int i]
	{
		get { return buffer[i]; }
		set { buffer[i] = value; }
	}

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; ++i)
			yield return buffer[i];
	}

	IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

	void Grow()
	{
		T[] larger = new T[buffer == null ? 8 : Math.Max(buffer.Length * 2, 8)];
		if (buffer != null && size > 0)
			Array.Copy(buffer, larger, size);
		buffer = larger;
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		buffer[size++] = item;
	}

	public void Insert(int index, T item)
	{
		if (buffer == null || size == buffer.Length) Grow();
		if (index < 0 || index >= size) {
			buffer[size++] = item;
			return;
		}
		Array.Copy(buffer, index, buffer, index + 1, size - index);
		buffer[index] = item;
		++size;
	}

	public int IndexOf(T item)
	{
		if (buffer == null) return -1;
		EqualityComparer<T> eq = EqualityComparer<T>.Default;
		for (int i = 0; i < size; ++i)
			if (eq.Equals(buffer[i], item)) return i;
		return -1;
	}

	public bool Contains(T item) { return IndexOf(item) >= 0; }

	public bool Remove(T item)
	{
		int index = IndexOf(item);
		if (index < 0) return false;
		RemoveAt(index);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (buffer == null || index < 0 || index >= size) return;
		--size;
		Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	/// <summary>Empties the list but keeps the buffer.</summary>
	public void Clear()
	{
		if (buffer != null) Array.Clear(buffer, 0, buffer.Length);
		size = 0;
	}

	/// <summary>Empties the list and drops the buffer.</summary>
	public void Release()
	{
		size = 0;
		buffer = null;
	}

	public T[] ToArray()
	{
		T[] result = new T[size];
		if (size > 0) Array.Copy(buffer, result, size);
		return result;
	}

	public void Sort(CompareFunc comparer)
	{
		if (size == 0) return;
		List<T> items = new List<T>(ToArray());
		// A stable sort: items that compare equal keep their order.
		List<T> sorted = new List<T>(items.Count);
		foreach (T item in items) {
			int at = sorted.Count;
			while (at > 0 && comparer(sorted[at - 1], item) > 0) --at;
			sorted.Insert(at, item);
		}
		sorted.CopyTo(buffer, 0);
	}
}
