/// <summary>
/// Keeps the most recent items up to a fixed capacity; adding to a full buffer drops the oldest.
/// Index 0 is the oldest item kept.
/// </summary>
public class CircularBuffer<T>
{
    readonly T[] items;
    int start;
    int count;

    public CircularBuffer(int capacity)
    {
        items = new T[capacity];
    }

    public int Count
    {
        get { return count; }
    }

    public T this[int index]
    {
        get
        {
            if (index < 0 || index >= count)
            {
                throw new System.ArgumentOutOfRangeException(nameof(index));
            }
            return items[(start + index) % items.Length];
        }
    }

    public void Add(T item)
    {
        if (count < items.Length)
        {
            items[(start + count) % items.Length] = item;
            count++;
        }
        else
        {
            items[start] = item;
            start = (start + 1) % items.Length;
        }
    }

    public void Clear()
    {
        System.Array.Clear(items, 0, items.Length);
        start = 0;
        count = 0;
    }
}
