/// <summary>
/// 双向优化链表
/// </summary>
/// <typeparam name="T"></typeparam>
internal class LinkedListOptimized<T>
{
    /// <summary>
    /// Items occupy slots firstIndex up to but not including lastIndex. Every slot outside that
    /// range is kept at default so removed references are released.
    /// </summary>
    private T[] data;
    private const int BUF_SIZE = 100;
    /// <summary>
    /// Advances only in RemoveFirst. The space it leaves behind is reclaimed when AddLast reaches
    /// the array end.
    /// </summary>
    private int firstIndex = 0;
    private int lastIndex = 0;

    /// <summary>
    /// 构造链表操作
    /// </summary>
    public LinkedListOptimized()
    {
        data=new T[BUF_SIZE];
    }

    /// <summary>
    /// 获得长度
    /// </summary>
    public int Count
    {
        get
        {
            return lastIndex - firstIndex;
        }
    }

    /// <summary>
    /// 获得头上的值
    /// </summary>
    public T First
    {
        get
        {
            // An empty list returns default(T), which cannot be told apart from a stored default
            // value.
            if (firstIndex == lastIndex)
            {
                return default(T);
            }
            return data[firstIndex];
        }
    }

    /// <summary>
    /// 获得尾部的值
    /// </summary>
    public T Last
    {
        get
        {
            if (firstIndex == lastIndex)
            {
                return default(T);
            }
            return data[lastIndex - 1];
        }
    }

    /// <summary>
    /// 根据索引访问值
    /// </summary>
    /// <param name="index"></param>
    /// <returns></returns>
    public T this[int index]
    {
        get
        {
            // An out-of-range index returns default(T) instead of throwing.
            if (index >= 0 && index < Count)
            {
                return data[firstIndex + index];
            }
            return default(T);
        }
    }

    /// <summary>
    /// 在尾部增加
    /// </summary>
    /// <param name="t"></param>
    public void AddLast(T t)
    {
        data[lastIndex] = t;
        lastIndex++;
        // Compacts or grows as soon as the end is reached, so the next AddLast always has a free
        // slot. Example: with length 100, firstIndex 60 and 40 items, the list shifts to slots
        // 0..39; with firstIndex 10 and 90 items, it doubles to 200 first.
        if (lastIndex == data.Length)
        {
            if (Count < data.Length / 2)
            {
                ResetPointer();
            }
            else
            {
                Resize();
                ResetPointer();
            }
        }
    }

    /// <summary>
    /// 在头部移除一个元素，必须要小心，最好是建立在First属性不为空的基础上
    /// </summary>
    public void RemoveFirst()
    {
        if (lastIndex != firstIndex)
        {
            data[firstIndex] = default(T);
            firstIndex++;
        }
    }

    /// <summary>
    /// 在尾部移除一个元素，必须要小心，最好是基于Last不为空的基础上
    /// </summary>
    public void RemoveLast()
    {
        if (lastIndex != firstIndex)
        {
            data[lastIndex - 1] = default(T);
            lastIndex--;
        }
    }

    /// <summary>
    /// 重置指针
    /// </summary>
    private void ResetPointer()
    {
        // Copying forward is safe because each destination i never exceeds its source firstIndex +
        // i.
        int count = Count;
        for (int i = 0; i < count; i++)
        {
            data[i] = data[firstIndex + i];
        }
        for (int i = count; i < data.Length; i++)
        {
            data[i] = default(T);
        }
        firstIndex = 0;
        lastIndex = count;
    }

    /// <summary>
    /// 扩容数组
    /// </summary>
    private void Resize()
    {
        // Copies every slot, including the vacated leading ones. ResetPointer then compacts them
        // into place.
        T[] addData = new T[data.Length * 2];
        for (int i = 0; i < data.Length; i++)
        {
            addData[i] = data[i];
        }
        data = addData;
    }

    public void Clear()
    {
        // Pops from the tail one item at a time, resetting each slot. Both indices end equal but
        // are not moved back to zero.
        while (Count > 0)
        {
            RemoveLast();
        }
    }
}
