// Frame hook shared by the outside-service stand-ins: their answers arrive on a later frame, as the real SDKs' do.
using System;
using System.Collections;
using UnityEngine;

internal class LaterFrame : MonoBehaviour
{
    private static LaterFrame runner;

    /// <summary>Runs the action on the next frame; a reset run drops the pending ones with the object.</summary>
    internal static void Run(Action action)
    {
        if (runner == null)
        {
            GameObject go = new GameObject("[Outside services]");
            DontDestroyOnLoad(go);
            runner = go.AddComponent<LaterFrame>();
        }
        runner.StartCoroutine(Next(action));
    }

    private static IEnumerator Next(Action action)
    {
        yield return null;
        action();
    }
}
