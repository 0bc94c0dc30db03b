using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// The player's input into a lock. Each input raises the lock's OnCheck; a solved lock, or one
/// whose room is locked, takes no more input.
/// </summary>
public abstract class BaseLock : MonoBehaviour
{
    [SerializeField]
    private UILabel display;//入力表示

    public bool IsAnswer { get; set; }

    protected bool IsInput { get { return !IsAnswer && InputEventTrigger.IsEvent; } }

    protected void Display(string value)
    {
        display.text = value;
    }

    protected void Display(string value, bool issound)
    {
        if (issound) AudioController.Play("lock_btn");
        Display(value);
    }
}

/// <summary>
/// Digits entered one by one; OnCheck gets all of them so far.
/// </summary>
public class CountLock : BaseLock
{
    private readonly List<int> values = new List<int>();

    public event Action<List<int>> OnCheck;

    public void OnNumber(int number)
    {
        if (!IsInput) return;
        values.Add(number);
        Display(string.Concat(values), true);
        if (OnCheck != null) OnCheck(new List<int>(values));
    }

    /// <summary>
    /// Empties the entry, after a wrong code.
    /// </summary>
    public void Clear()
    {
        values.Clear();
        Display(string.Empty);
    }

    /// <summary>
    /// Resets the entry when the lock's view closes.
    /// </summary>
    public void Init()
    {
        Clear();
    }
}

/// <summary>
/// Wheels of letters or digits; OnCheck gets the whole reading, one character a wheel.
/// </summary>
public class Text3DLock : BaseLock
{
    [SerializeField]
    private string[] wheels;//ホイールごとの文字

    private int[] indexs;

    public event Action<string> OnCheck;

    private int[] Indexs
    {
        get
        {
            if (indexs == null) indexs = new int[wheels.Length];
            return indexs;
        }
    }

    private string Reading
    {
        get
        {
            string value = string.Empty;
            for (int i = 0; i < wheels.Length; i++) value += wheels[i][Indexs[i]];
            return value;
        }
    }

    /// <summary>
    /// Turns the wheel to its next character, back to the first after the last.
    /// </summary>
    public void OnWheel(int wheel)
    {
        if (!IsInput) return;
        Indexs[wheel] = (Indexs[wheel] + 1) % wheels[wheel].Length;
        string value = Reading;
        Display(value, true);
        if (OnCheck != null) OnCheck(value);
    }
}

/// <summary>
/// Points tapped in turn; OnCheck gets the points so far. A tap after a full entry starts anew.
/// </summary>
public class PointLock : BaseLock
{
    [SerializeField]
    private int length = 4;//入力できる点の数

    private string value = string.Empty;

    public event Action<string> OnCheck;

    public void OnPoint(int point)
    {
        if (!IsInput) return;
        if (value.Length >= length) value = string.Empty;
        value += point;
        Display(value, true);
        if (OnCheck != null) OnCheck(value);
    }
}

/// <summary>
/// Dials turned one step a tap; OnCheck gets every dial's position.
/// </summary>
public class RotationLock : BaseLock
{
    [SerializeField]
    private int dials = 6;//ダイヤルの数
    [SerializeField]
    private int steps = 4;//一周の段数

    private List<int> values;

    public event Action<List<int>> OnCheck;

    public void OnDial(int dial)
    {
        if (!IsInput) return;
        if (values == null) values = new List<int>(new int[dials]);
        values[dial] = (values[dial] + 1) % steps;
        Display(string.Join(",", values), true);
        if (OnCheck != null) OnCheck(new List<int>(values));
    }
}
