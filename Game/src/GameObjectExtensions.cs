using UnityEngine;

public static class GameObjectExtensions
{
    /// <summary>
    /// Every T on the object and below it, inactive ones included (hidden views are found and shown again).
    /// </summary>
    public static T[] GetAllComponentsInChildren<T>(this GameObject go)
    {
        return go.GetComponentsInChildren<T>(true);
    }
}
