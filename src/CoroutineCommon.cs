using System;
using System.Collections;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Runs coroutines that belong to no stage object, on an object of its own made when first needed.
/// </summary>
public class CoroutineCommon : MonoBehaviour
{
    private static CoroutineCommon instance;

    public static WaitForSeconds Wait(float time)
    {
        return new WaitForSeconds(time);
    }

    public static Coroutine Start(IEnumerator routine)
    {
        if (!instance) instance = new GameObject("CoroutineCommon").AddComponent<CoroutineCommon>();
        return instance.StartCoroutine(routine);
    }
}

public static class SceneMerge
{
    /// <summary>
    /// The number in the active scene's name: 2 for "stage_2"; 0 when it has none.
    /// </summary>
    public static int GetActiveSceneID()
    {
        string digits = string.Concat(Array.FindAll(SceneManager.GetActiveScene().name.ToCharArray(), char.IsDigit));
        return digits.Length > 0 ? int.Parse(digits) : 0;
    }

    public static string GetActiveSceneID(string head)
    {
        return PublicMethod.StringBuild(head, GetActiveSceneID());
    }
}

public static class PublicMethod
{
    public static string StringBuild(params object[] values)
    {
        return string.Concat(values);
    }
}

/// <summary>
/// Screen fades. There is no screen to tint here, so a fade is its timing.
/// </summary>
public static class CameraFade
{
    /// <summary>
    /// Fades out over time, runs action while the screen is covered, waits, then fades back in.
    /// </summary>
    public static IEnumerator Trans(float time, float wait, Color color, Action action)
    {
        yield return CoroutineCommon.Wait(time);
        if (action != null) action();
        yield return CoroutineCommon.Wait(wait);
        yield return CoroutineCommon.Wait(time);
    }

    public static IEnumerator Trans(float time, float wait, Action action)
    {
        return Trans(time, wait, Color.black, action);
    }

    /// <summary>
    /// Starts at once: fades out, waits, then loads the scene.
    /// </summary>
    public static Coroutine Trans(float time, string scene, float wait)
    {
        return CoroutineCommon.Start(ILoad(time, scene, wait));
    }

    private static IEnumerator ILoad(float time, string scene, float wait)
    {
        yield return CoroutineCommon.Wait(time);
        yield return CoroutineCommon.Wait(wait);
        SceneManager.LoadScene(scene);
    }
}

/// <summary>
/// Whether taps on the room reach its objects; BaseGameManager.EventLock switches it.
/// </summary>
public static class InputEventTrigger
{
    public static bool IsEvent { get; set; } = true;
}

public class MyRangeAttribute : PropertyAttribute
{
    public readonly float min, max;

    public MyRangeAttribute(float min, float max)
    {
        this.min = min;
        this.max = max;
    }
}

/// <summary>
/// Stage objects that need the manager; StageBehavior.Init hands it to every one under it.
/// </summary>
public interface IStageObject
{
    void Init(BaseGameManager manager);
}
