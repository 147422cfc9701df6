/*
 * Hands out identifiers from a queue that ClearAll refills with 5 through 127 (123 ids), keeping
 * the reserved ids 1 to 4 out of the pool.
 */
using System.Collections.Generic;
using UnityEngine;
using Object = UnityEngine.Object;

// PopItem(QPovMonoBehaviour)用固有Identifier発行クラス
public class PopIdentifierPublisher : SingletonBehaviour<PopIdentifierPublisher>
{
	public enum
	ReservedId
	{
		fenec = 1,
		araisan = 2,
		goal = 3,
		copy = 4,
		count = 5,
	};

	static int MinIdentifier = (int)ReservedId.count;
	static int MaxIdentifier = 127;

	Queue<int> idList = new Queue<int>();

	public bool TryLock(out int id)
	{
		// Nothing is issued before ClearAll; an empty pool yields false with id 0.
		if (idList.Count == 0)
		{
			id = 0;
			return false;
		}

		id = idList.Dequeue();

		return true;
	}

	// リリースする呼人がいる
	public void Unlock(int id)
	{
		// Ids outside 5..127, reserved ones included, are dropped rather than queued.
		if (id < MinIdentifier || id > MaxIdentifier)
		{
			return;
		}

		idList.Enqueue(id);
	}

	public void ClearAll()
	{
		idList.Clear();
		for (int i = MinIdentifier; i <= MaxIdentifier; ++i)
		{
			idList.Enqueue(i);
		}
	}
}
