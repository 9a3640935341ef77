/*
 * Shared static helpers: wrap-around array navigation, splitting an array into rows, random picks
 * and numbers, time formatting, delayed and repeating callbacks, scene and cursor handling, and
 * calling a method on every active MonoBehaviour that implements an interface. Wait and Interval
 * run their coroutines on Networking's helper object and create it on first use. All the random
 * helpers draw from one shared System.Random.
 */
using System;
using System.Collections;
using System.Linq;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;
#nullable enable

public static class HelperFunction
{
    public static string ADDITIVE_SCENE = "AdditiveScene";
    private static System.Random random = new System.Random();

    private class _instance : MonoBehaviour
    {
    }

    /// <summary>
    /// Wraps past the end: with three elements and currentIndex 2 it returns array[0]. An empty
    /// array gives default.
    /// </summary>
    public static T GetNextElementInArray<T>(T[] array, int currentIndex)
    {
        if (array.Length == 0)
        {
            return default;
        }

        if (currentIndex + 1 >= array.Length)
        {
            return array[0];
        }

        return array[currentIndex + 1];
    }

    public static T GetPreviousElementInArray<T>(T[] array, int currentIndex)
    {
        if (array.Length == 0)
        {
            return default;
        }

        if (currentIndex - 1 < 0)
        {
            return array[array.Length - 1];
        }

        return array[currentIndex - 1];
    }

    /// <summary>
    /// Index counterpart of GetNextElementInArray; it returns -1 for an empty array.
    /// </summary>
    public static int GetNextIndexInArray<T>(T[] array, int currentIndex)
    {
        if (array.Length == 0)
        {
            return -1;
        }

        if (currentIndex + 1 >= array.Length)
        {
            return 0;
        }

        return currentIndex + 1;
    }

    public static int GetPreviousIndexInArray<T>(T[] array, int currentIndex)
    {
        if (array.Length == 0)
        {
            return -1;
        }

        if (currentIndex - 1 < 0)
        {
            return array.Length - 1;
        }

        return currentIndex - 1;
    }

    /// <summary>
    /// Splits Array into rows of maxLength, with the last row holding the remainder: 7 elements
    /// with maxLength 3 give rows of 3, 3 and 1. maxLength must be positive, since zero throws on
    /// the division.
    /// </summary>
    public static T[][] ArrayToMatrix<T>(T[] Array, int maxLength)
    {
        int rowCount = (int)System.Math.Ceiling((decimal)Array.Length / maxLength);

        T[][] outputMatrix = new T[rowCount][];

        for (int i = 0; i < Array.Length; i++)
        {
            int row = (int)System.Math.Floor((double)i / maxLength);
            // colSize is only used when a row is first allocated, which happens at the row's first
            // element, so Array.Length - i is then the remaining count; for example, i = 6 of 7
            // gives 1.
            int colSize = (row != (rowCount - 1)
            ? maxLength
            : Array.Length - i);

            if (outputMatrix[row] == null)
            {
                outputMatrix[row] = new T[colSize];
            }

            outputMatrix[row][i - row * maxLength] = Array[i];
        }

        return outputMatrix;
    }

    /// <summary>
    /// Picks uniformly, because the upper bound of Next is exclusive; an empty array throws.
    /// </summary>
    public static T RandomArrayElement<T>(T[] array)
    {
        return array[random.Next(0, array.Length)];
    }

    /// <summary>
    /// Draws with replacement, so the result can repeat elements.
    /// </summary>
    public static T[] RandomArrayElements<T>(T[] array, int count)
    {
        System.Collections.Generic.List<T> newArray = new System.Collections.Generic.List<T>();
        for (int i = 0; i < count; i++)
        {
            newArray.Add(RandomArrayElement(array));
        }

        return newArray.ToArray();
    }

    public static int RandomArrayIndex<T>(T[] array)
    {
        if (array.Length == 0)
        {
            Debug.LogError("Array empty");
            return -1;
        }

        return random.Next(0, array.Length);
    }

    public static string FloatToTimeString(float seconds)
    {
        // Hours are dropped: 75.5 gives 01:15.50 and 3661 gives 01:01.00.
        return TimeSpan.FromSeconds(seconds).ToString(@"mm\:ss\.ff");
    }

    public static float RandomNumber(float min, float max)
    {
        // The result lies in [min, max), since NextDouble returns values below 1.
        return (float)random.NextDouble() * (max - min) + min;
    }

    /**
    * Call a function after a certain time
    */
    public static Coroutine Wait(float time, Action OnDone)
    {
        // The returned Coroutine can be passed to Networking.instance.StopCoroutine to cancel
        // OnDone.
        if (Networking.instance == null)
        {
            Networking.Init();
        }

        return Networking.instance.StartCoroutine(_Wait(time, OnDone));
    }

    private static IEnumerator _Wait(float time, Action OnDone)
    {
        yield return new WaitForSeconds(time);
        OnDone();
    }

    /**
    * Call a function repeatedly at a fixed interval
    */
    public static Coroutine Interval(float time, Action Loop)
    {
        if (Networking.instance == null)
        {
            Networking.Init();
        }

        return Networking.instance.StartCoroutine(_Interval(time, Loop));
    }

    private static IEnumerator _Interval(float time, Action Loop)
    {
        // Calls Loop at once and then every time seconds with no end, so the caller has to stop it
        // through the returned Coroutine.
        while (true)
        {
            Loop();
            yield return new WaitForSeconds(time);
        }
    }

    /// <summary>
    /// Moves obj into each scene except AdditiveScene in turn, so it ends in the last such scene in
    /// load order; with Lobby and AdditiveScene loaded, it ends in Lobby. obj must be a root
    /// object.
    /// </summary>
    public static void MoveObjectToScene(GameObject obj)
    {
        int sceneCount = SceneManager.sceneCount;

        for (int i = 0; i < sceneCount; i++)
        {
            var scene = SceneManager.GetSceneAt(i);
            if (scene.name != ADDITIVE_SCENE)
            {
                SceneManager.MoveGameObjectToScene(obj, scene);
            }
        }
    }

    public static void LockCurser(bool locked = true)
    {
        if (locked)
        {
            Cursor.lockState = CursorLockMode.Locked;
        }
        else
        {
            Cursor.lockState = CursorLockMode.None;
        }
    }

    public static T[] FindAllObjectsOfInterface<T>()
    {
        // Scans every active MonoBehaviour in the loaded scenes, so each call costs more as the
        // scenes grow.
        return GameObject.FindObjectsOfType<MonoBehaviour>().OfType<T>().ToArray();
    }

    public static void InvokeInterfaceMethod<T>(Action<T> action)
    {
        var objects = FindAllObjectsOfInterface<T>();
        foreach (T obj in objects)
        {
            action(obj);
        }
    }
}
