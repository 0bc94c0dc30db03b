/*
 * Drives one stage from text commands and prints what the player would see change. Start boots
 * Engine, has Scene.Build make the stage and runs frames until nothing waits on time. Do then
 * reaches each named method by reflection through Call. Poll compares the room, close-up, item
 * bar, room objects and clear screen with the last printed values kept in this object, and logs
 * only the differences.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

/// <summary>
/// Does the host's part of Unity for one stage: builds its scene, runs frames, passes the
/// player's taps and the animations' end events to their handlers, and prints what the player
/// sees change.
/// </summary>
public class Host
{
    /// <summary>
    /// Game time per frame, so wait 1 runs about twenty frames.
    /// </summary>
    const float FrameTime = 0.05f;
    /// <summary>
    /// Caps Settle at 300 seconds of game time, which is 6000 frames.
    /// </summary>
    const float MaxSettle = 300f;

    public BaseGameManager Manager { get; }
    readonly string scene;
    /// <summary>
    /// Last printed texts; a value that is still empty at the first poll prints nothing.
    /// </summary>
    string room = "", upview = "", items = "";
    bool cleared;
    /// <summary>
    /// Null until the first poll, which only records each object's state.
    /// </summary>
    Dictionary<GameObject, bool> shown;

    Host(int stage)
    {
        Manager = Scene.Build(stage);
        scene = SceneManager.GetActiveScene().name;
        // Close-ups are logged as BgUp and OnBgUpClose raise these events, not by polling.
        Manager.OnBgShowEvent += tag => Engine.Log("[close-up] " + tag);
        Manager.OnBgCloseEvent += tag => Engine.Log("[close-up closed] " + tag);
    }

    /// <summary>Starts stage N (2 to 8) and runs its frames until it waits on the player.</summary>
    public static Host Start(int stage, TextWriter output)
    {
        Engine.Out = output;
        Engine.Boot(typeof(BaseGameManager).Assembly);
        var host = new Host(stage);
        host.Settle();
        return host;
    }

    /// <summary>Runs one command: tap Type.Method [args], anim Type.Method [args] or wait S.</summary>
    public void Do(string line)
    {
        // Text from the first # on is dropped, so "tap X.Y # note" becomes "tap X.Y"; an empty
        // result is neither logged nor run.
        line = line.Split('#')[0].Trim();
        if (line.Length == 0) return;
        Engine.Log("> " + line);
        var words = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        // Only the parts before and after the first dot name the type and the method; a wait whose
        // word is not a number throws out of Do.
        if (words[0] == "wait" && words.Length == 2)
            Run(float.Parse(words[1], CultureInfo.InvariantCulture));
        else if ((words[0] == "tap" || words[0] == "anim") && words.Length >= 2 && words[1].Contains('.'))
            Call(words[0] == "tap", words[1].Split('.')[0], words[1].Split('.')[1], words.Skip(2).ToArray());
        else
            Engine.Log("(unknown command; use tap Type.Method [args], anim Type.Method [args] or wait S)");
        // Poll shows what the call changed at once; Settle then plays out what it started.
        Poll();
        Settle();
    }

    /// <summary>
    /// A tap passes the gates a real tap would: the room lock for manager and StageBehavior
    /// handlers, an active object and an enabled collider. An anim skips all of them.
    /// </summary>
    void Call(bool istap, string typename, string methodname, string[] args)
    {
        var target = UnityEngine.Object.FindObjectsOfType<Component>(true).FirstOrDefault(c => Is(c.GetType(), typename));
        if (target == null) { Engine.Log($"(no {typename} in the scene)"); return; }
        // Overloads are told apart only by argument count.
        var method = Methods(target.GetType()).FirstOrDefault(m => m.Name == methodname && m.GetParameters().Length == args.Length);
        if (method == null) { Engine.Log($"(no {typename}.{methodname} with {args.Length} argument(s))"); return; }
        if (istap && (target is BaseGameManager || target is StageBehavior) && !InputEventTrigger.IsEvent)
        {
            Engine.Log("(room input is locked: the tap is dropped)");
            return;
        }
        if (istap && !target.gameObject.activeInHierarchy)
        {
            Engine.Log($"({target.name} is not on screen: the tap is dropped)");
            return;
        }
        var collider = target.GetComponent<Collider2D>();
        if (istap && collider != null && !collider.enabled)
        {
            Engine.Log($"({target.name} takes no taps now: the tap is dropped)");
            return;
        }
        try
        {
            // Only exceptions from inside the method are caught; a parse error in Convert leaves
            // Do uncaught.
            method.Invoke(target, method.GetParameters().Select((p, i) => Convert(args[i], p.ParameterType)).ToArray());
        }
        catch (TargetInvocationException e)
        {
            Engine.Errors.Add(e.InnerException);
            Engine.Log("[exception] " + e.InnerException.GetType().Name + ": " + e.InnerException.Message);
        }
    }

    /// <summary>
    /// Matches up the base chain, so BaseGameManager finds any stage manager.
    /// </summary>
    static bool Is(Type type, string name)
    {
        for (; type != null; type = type.BaseType)
            if (type.Name == name) return true;
        return false;
    }

    static MethodInfo[] Methods(Type type)
    {
        return type.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
    }

    /// <summary>
    /// Other types are found by object name: arg cable for a BgObjEvent parameter picks the
    /// BgObjEvent on the object named cable, active or not; if none is found, First throws.
    /// </summary>
    static object Convert(string arg, Type type)
    {
        if (type == typeof(string)) return arg;
        if (type == typeof(bool)) return bool.Parse(arg);
        if (type == typeof(int)) return int.Parse(arg, CultureInfo.InvariantCulture);
        if (type == typeof(float)) return float.Parse(arg, CultureInfo.InvariantCulture);
        return UnityEngine.Object.FindObjectsOfType<Component>(true).First(c => c.name == arg && type.IsInstanceOfType(c));
    }

    /// <summary>Runs frames for S seconds of game time, then until nothing waits on time.</summary>
    public void Run(float seconds)
    {
        for (var t = 0f; t < seconds; t += FrameTime) Frame();
        Settle();
    }

    void Settle()
    {
        // Three frames in a row with nothing waiting on time end the loop; any waiting frame
        // resets the count.
        var idle = 0;
        for (var t = 0f; t < MaxSettle && idle < 3; t += FrameTime)
        {
            Frame();
            idle = Engine.WaitsOnTime ? 0 : idle + 1;
        }
    }

    void Frame()
    {
        Engine.Frame(FrameTime);
        Poll();
    }

    /// <summary>
    /// Prints the room, the item close-up, the item bar, the room objects shown or hidden and the
    /// clear screen when they change.
    /// </summary>
    void Poll()
    {
        if (SceneManager.GetActiveScene().name != scene) return;
        Print(ref room, Manager.GetBgObj.GetBgTag, "[room] ");
        Print(ref upview, Manager.GetUpScreen.GetUpObjTag, "[item close-up] ");
        Print(ref items, Manager.GetItem.ToString(), "[items] ");
        // Skip(1) drops the StageBehavior itself; an object counts as shown when it is active and
        // its SpriteRenderer, if it has one, is enabled.
        var now = Manager.GetComponentInChildren<StageBehavior>().GetComponentsInChildren<Transform>(true).Skip(1)
            .ToDictionary(t => t.gameObject, t => t.gameObject.activeInHierarchy && t.GetComponent<SpriteRenderer>()?.enabled != false);
        foreach (var (go, on) in now)
            if (shown != null && shown.TryGetValue(go, out var was) && was != on) Engine.Log((on ? "[shown] " : "[hidden] ") + go.name);
        shown = now;
        // Logged only as the clear screen goes from hidden to shown.
        if (!cleared && Manager.GetClear.gameObject.activeSelf) Engine.Log("[clear screen] " + scene + " cleared");
        cleared = Manager.GetClear.gameObject.activeSelf;
    }

    static void Print(ref string last, string now, string head)
    {
        if (last == now) return;
        last = now;
        Engine.Log(head + (now.Length > 0 ? now : "(none)"));
    }
}
