using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>
/// Shared helpers: the game's random source, secrets, scene clean-up and the tile colours.
/// </summary>
public static class Utility
{
    public static System.Random random = new System.Random();

    public static Color blueTileColor = new Color(0f, 0.4f, 1f, 0.5f);
    public static Color redTileColor = new Color(1f, 0.1f, 0.1f, 0.5f);
    public static Color greenTileColor = new Color(0.1f, 0.9f, 0.2f, 0.5f);
    public static Color blackTileColor = new Color(0f, 0f, 0f, 0.5f);
    public static Color yellowTileColor = new Color(1f, 0.9f, 0.1f, 0.5f);
    public static Color whiteTileColor = new Color(1f, 1f, 1f, 0.5f);

    const string PASSWORD_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

    /// <summary>A random string of letters and digits, safe on a command line. Drawn from a
    /// cryptographic source, since it is used for secrets.</summary>
    public static string CreatePassword(int length)
    {
        var password = new StringBuilder(length);
        for (int i = 0; i < length; i++)
        {
            password.Append(PASSWORD_CHARS[System.Security.Cryptography.RandomNumberGenerator.GetInt32(PASSWORD_CHARS.Length)]);
        }
        return password.ToString();
    }

    /// <summary>Destroys the children of the object found by name; the object itself stays.
    /// Nothing happens when it is not found.</summary>
    public static void ClearGameObject(string name)
    {
        GameObject parent = GameObject.Find(name);
        if (parent != null)
        {
            DestroyChildren(parent.transform);
        }
    }

    /// <summary>Destroys the children of the child found under the parent; both stay. Nothing
    /// happens when either is not found.</summary>
    public static void ClearGameObject(string parent, string child)
    {
        GameObject parentObject = GameObject.Find(parent);
        if (parentObject == null)
        {
            return;
        }
        Transform childTransform = parentObject.transform.Find(child);
        if (childTransform != null)
        {
            DestroyChildren(childTransform);
        }
    }

    static void DestroyChildren(Transform parent)
    {
        var children = new List<GameObject>();
        foreach (Transform child in parent)
        {
            children.Add(child.gameObject);
        }
        foreach (GameObject child in children)
        {
            Object.DestroyImmediate(child);
        }
    }
}
