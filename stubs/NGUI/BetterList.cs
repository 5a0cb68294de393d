// Stand-in for the NGUI plug-in: BetterList<T>, a growable list over a public buffer whose first `size`
// items are live.
using System.Collections.Generic;

public class BetterList<T>
{
	public T[] buffer;
	public int size;

	public T this[int i] { get { return buffer[i]; } set { buffer[i] = value; } }

	public IEnumerator<T> GetEnumerator()
	{
		for (int i = 0; i < size; i++) yield return buffer[i];
	}

	public void Add(T item)
	{
		if (buffer == null || size == buffer.Length) System.Array.Resize(ref buffer, size == 0 ? 32 : size * 2);
		buffer[size++] = item;
	}

	public bool Remove(T item)
	{
		if (buffer == null) return false;
		int i = System.Array.IndexOf(buffer, item, 0, size);
		if (i < 0) return false;
		RemoveAt(i);
		return true;
	}

	public void RemoveAt(int index)
	{
		if (index < 0 || index >= size) return;
		size--;
		System.Array.Copy(buffer, index + 1, buffer, index, size - index);
		buffer[size] = default(T);
	}

	// An empty list gives an empty array.
	public T[] ToArray()
	{
		T[] items = new T[size];
		if (size > 0) System.Array.Copy(buffer, items, size);
		return items;
	}
}
