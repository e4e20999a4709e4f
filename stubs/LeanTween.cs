// Stand-in for LeanTween: a value tween that calls back every frame, moving linearly and ending exactly at its target.
using System;
using System.Collections;
using UnityEngine;

public static class LeanTween {
    public static void value(GameObject gameObject, Action<float> callback, float from, float to, float time) {
        UnityEngine.PlayerLoop.StartCoroutine(Tween(callback, from, to, time));
    }

    static IEnumerator Tween(Action<float> callback, float from, float to, float time) {
        float start = Time.realtimeSinceStartup, t;
        while ((t = (Time.realtimeSinceStartup - start) / time) < 1) {
            callback(from + (to - from) * t);
            yield return null;
        }
        callback(to);
    }
}
