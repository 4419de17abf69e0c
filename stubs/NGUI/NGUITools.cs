// Stand-in for NGUI 3's NGUITools: the helpers the game calls, acting on the engine stand-in.
using UnityEngine;

public static class NGUITools
{
    public static void SetActive(GameObject go, bool state)
    {
        if (go)
            go.SetActive(state);
    }

    public static void SetActiveChildren(GameObject go, bool state)
    {
        if (!go)
            return;
        foreach (Transform child in go.transform)
            child.gameObject.SetActive(state);
    }

    public static bool GetActive(GameObject go)
    {
        return go && go.activeInHierarchy;
    }

    public static void Destroy(UnityEngine.Object obj)
    {
        if (obj)
            UnityEngine.Object.Destroy(obj);
    }

    /// <summary>The engine stand-in destroys at once, so this is the same as Destroy.</summary>
    public static void DestroyImmediate(UnityEngine.Object obj)
    {
        Destroy(obj);
    }
}
