using System.Collections.Generic;

public static class ListExtensions
{
    /// <summary>
    /// Takes the first item, moves it to the end and returns it, so repeated calls cycle through
    /// the list. Throws on an empty list.
    /// </summary>
    public static T PutFirstLast<T>(this List<T> list)
    {
        T item = list[0];
        list.RemoveAt(0);
        list.Add(item);
        return item;
    }
}
