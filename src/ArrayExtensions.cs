/*
 * Adds helpers for picking random items from arrays, checking an array for an item, and copying a
 * Transform's direct children into an array. The random helpers all draw indices from
 * UnityEngine.Random.
 */
using UnityEngine;

public static class ArrayExtensions {
	public static T RandomItem<T>(this T[] array)
	{
		// Random.Range with ints excludes the upper bound, so the index always runs from 0 to
		// Length-1.
		return array[Random.Range(0, array.Length)];
	}
	//count - кількість елементів
	public static T[] RandomArray<T>(this T[] array, int count)
	{
		T[] result = new T[count];
		for (int i = 0; i < count; i++)
		{
			// Distinct items are drawn only when fewer are asked for than the source holds. For 3
			// from 5 items, each draw is retried until it is not already in the result; a count of
			// 5 or more allows repeats.
			if (count < array.Length)
			{
				T item = array.RandomItem();
				// Searches only slots 0 to i-1, so slots not yet filled never count as taken.
				while (System.Array.IndexOf(result, item, 0, i) >= 0)
				{
					item = array.RandomItem();
				}
				result[i] = item;
			} else
			{
				result[i] = array.RandomItem();
			}
		}
		return result;
	}

	public static T[] RandomArray<T>(this T[] array, int count, bool canRepeat)
	{
		T[] result = new T[count];
		for (int i = 0; i < count; i++)
		{
			if (count < array.Length)
			{
				T item = array.RandomItem();
				// canRepeat true skips the retry even when count is below Length.
				if (!canRepeat)
				{
					while (System.Array.IndexOf(result, item, 0, i) >= 0)
					{
						item = array.RandomItem();
					}
				}
				result[i] = item;
			}
			else
			{
				result[i] = array.RandomItem();
			}
		}
		return result;
	}

	public static bool Contains<T>(this T[] array, T obj)
	{
		for (int i = 0; i < array.Length; i++)
		{
			// Null elements are skipped, so searching for null returns false.
			if(array[i] != null)
				if (array[i].Equals(obj))
				{
					return true;
				}
		}
		return false;
	}

	public static Transform[] Childs(this Transform transform)
	{
		Transform[] result = new Transform[transform.childCount];
		for (int i = 0; i < transform.childCount; i++) {
			result[i] = transform.GetChild(i);
		}
		return result;
	}
}
