// Stand-in for the TrashMan pooling asset (TrashMan, TrashManRecycleBin): a plain stand-in written for
// this project, not the asset's code. A bin per prefab keeps the copies it made. spawn hands out a free
// copy (one that was switched off with SetActive(false) and not destroyed), switched on and placed, or a
// new Instantiate copy. The game's scripts never switch spawned tiles off (they recycle them in place),
// so in practice every spawn makes a new copy; destroyed copies (their play screen closed) are dropped.
using System.Collections.Generic;
using UnityEngine;

public class TrashManRecycleBin
{
    public GameObject prefab;
    internal readonly List<GameObject> copies = new List<GameObject>();
}

public static class TrashMan
{
    static readonly Dictionary<GameObject, TrashManRecycleBin> bins =
        new Dictionary<GameObject, TrashManRecycleBin>(ReferenceEqualityComparer.Instance);

    /// <summary>A bin for a prefab already managed is kept, with its copies.</summary>
    public static void manageRecycleBin(TrashManRecycleBin recycleBin)
    {
        if (!bins.ContainsKey(recycleBin.prefab))
            bins[recycleBin.prefab] = recycleBin;
    }

    public static GameObject spawn(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        TrashManRecycleBin bin;
        if (!bins.TryGetValue(prefab, out bin))
        {
            bin = new TrashManRecycleBin { prefab = prefab };
            bins[prefab] = bin;
        }
        bin.copies.RemoveAll(c => c == null);
        foreach (var copy in bin.copies)
        {
            if (!copy.activeSelf)
            {
                copy.transform.position = position;
                copy.transform.rotation = rotation;
                copy.SetActive(true);
                return copy;
            }
        }
        var made = (GameObject)Object.Instantiate(prefab, position, rotation);
        bin.copies.Add(made);
        return made;
    }

    /// <summary>Host/tests: forget every bin and its copies.</summary>
    public static void Reset()
    {
        bins.Clear();
    }
}
