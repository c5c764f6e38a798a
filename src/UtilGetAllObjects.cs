/*
 * Wraps FindObjectsOfType with inactive objects included; each call scans the whole scene and
 * copies the result into a new list.
 */
using System.Collections.Generic;
using UnityEngine;

// Finds scene objects and components, inactive ones included.
public static class UtilGetAllObjects
{
    public static List<GameObject> GetAllSceneObjects()
    {
        return new List<GameObject>(Object.FindObjectsOfType<GameObject>(true));
    }

    public static List<T> GetAllSceneComponent<T>() where T : Object
    {
        return new List<T>(Object.FindObjectsOfType<T>(true));
    }
}
