using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UI;

/// <summary>
/// Base of every stage manager. Start runs IInit and then IFadeEnd; the stage overrides both and
/// calls the base first. Holds the parts of the stage (rooms, items, close-ups, text window, bars,
/// clear screen) and the close-ups that are open, newest last.
/// </summary>
public class BaseGameManager : MonoBehaviour
{
    [SerializeField]
    protected float fadetime;//クリア画面のフェード時間

    [SerializeField]
    protected bool clearanima;//クリア画面をフェードで出すか

    [SerializeField]
    private BgObjManager bgobj;
    [SerializeField]
    private ItemManager item;
    [SerializeField]
    private UpScreenManager upscreen;
    [SerializeField]
    private TextWindow textwindow;
    [SerializeField]
    private UIManager uimanager;
    [SerializeField]
    private ClearScreen clear;
    [SerializeField]
    private SparkleEffect sparkle;
    [SerializeField]
    private Hint hint;
    [SerializeField]
    private CameraController cameracon;

    private readonly List<string> bgups = new List<string>();

    public event Action<string> OnBgShowEvent;
    public event Action<string> OnBgCloseEvent;

    public BgObjManager GetBgObj { get { return bgobj; } }
    public ItemManager GetItem { get { return item; } }
    public UpScreenManager GetUpScreen { get { return upscreen; } }
    public TextWindow GetTextWindow { get { return textwindow; } }
    public UIManager GetUIManager { get { return uimanager; } }
    public UIToolBar GetToolBar { get { return uimanager.ToolBar; } }
    public ClearScreen GetClear { get { return clear; } }
    public SparkleEffect Sparkle { get { return sparkle; } }
    public Hint GetHint { get { return hint; } }
    public CameraController GetCameraCon { get { return cameracon; } }

    public bool IsCleared { get; protected set; }

    void Start()
    {
        StartCoroutine(IStart());
    }

    IEnumerator IStart()
    {
        yield return IInit();
        yield return IFadeEnd();
    }

    /// <summary>
    /// Opens the room to taps and hands the manager to the item bar; the stage then moves to its
    /// first room.
    /// </summary>
    protected virtual IEnumerator IInit()
    {
        InputEventTrigger.IsEvent = true;
        item.Init(this);
        yield return null;
    }

    /// <summary>
    /// The UI parts are set up here, once the stage's first room is known.
    /// </summary>
    protected virtual IEnumerator IFadeEnd()
    {
        uimanager.Init(this);
        yield return null;
    }

    /// <summary>
    /// Called whenever the room or a close-up changes; stages update the bottom-bar buttons.
    /// </summary>
    protected virtual void MoveButtonSwitch()
    {
    }

    /// <summary>
    /// ゴミ掃除: frees what the finished stage no longer holds before the clear screen.
    /// </summary>
    protected IEnumerator IDustClean()
    {
        GC.Collect();
        yield return null;
    }

    protected IEnumerator IEventLockRelease()
    {
        yield return null;
        EventLock(false, true);
    }

    #region 背景

    public void BgMove(string leveltag, string stagetag)
    {
        bgobj.Move(leveltag, stagetag);
    }

    public void BgMovedEvent(string bgtag)
    {
        MoveButtonSwitch();
    }

    public bool IsBgUp { get { return bgups.Count > 0; } }

    /// <summary>
    /// Opens a close-up over the room; a close-up that is already open is left as it is.
    /// </summary>
    public void BgUp(string bgtag)
    {
        if (bgups.Contains(bgtag)) return;
        bgups.Add(bgtag);
        if (OnBgShowEvent != null) OnBgShowEvent(bgtag);
        MoveButtonSwitch();
    }

    /// <summary>
    /// Closes the newest close-up; also the handler of the close-up's close button.
    /// </summary>
    public void OnBgUpClose()
    {
        if (!IsBgUp) return;
        string bgtag = bgups[bgups.Count - 1];
        bgups.RemoveAt(bgups.Count - 1);
        if (OnBgCloseEvent != null) OnBgCloseEvent(bgtag);
        MoveButtonSwitch();
    }

    public void AllBgUpClose()
    {
        while (IsBgUp) OnBgUpClose();
    }

    public bool IsBackHide(string bgtag)
    {
        return bgtag != "クローゼット" && bgtag != "エントランス";
    }

    public bool IsLeftArrowHide(string bgtag)
    {
        return bgtag == "クローゼット" || bgtag == "エントランス" || bgtag == "キッチン";
    }

    public bool IsRightArrowHide(string bgtag)
    {
        return bgtag == "クローゼット" || bgtag == "エントランス" || bgtag == "バスルーム" || bgtag == "書斎";
    }

    #endregion

    #region 入力ロック

    /// <summary>
    /// Locks or unlocks taps on the room.
    /// </summary>
    public void EventLock(bool islock)
    {
        InputEventTrigger.IsEvent = !islock;
    }

    /// <summary>
    /// With istoolbar the tool bars are hidden while locked and shown again when unlocked.
    /// </summary>
    public void EventLock(bool islock, bool istoolbar)
    {
        EventLock(islock);
        if (istoolbar) GetToolBar.IsToolBarActive(ToolBarType.All, !islock);
    }

    /// <summary>
    /// Locks the room and the taps on the bars of that type; the bars stay shown.
    /// </summary>
    public void EventLock(ToolBarType type, bool islock)
    {
        EventLock(islock);
        GetToolBar.IsToolBarCollActive(type, !islock);
    }

    #endregion

    #region テキスト

    /// <summary>
    /// Shows the dialogue at once; yielding the result waits until the player has read it.
    /// </summary>
    public Coroutine TextWindowShow(string sheet, string calltag)
    {
        return StartCoroutine(textwindow.Show(sheet, calltag));
    }

    public Coroutine TextWindowShow_Stage(string calltag)
    {
        return TextWindowShow(SceneMerge.GetActiveSceneID("stage_"), calltag);
    }

    public Coroutine TextWindowShow_Common(string calltag)
    {
        return TextWindowShow("共通", calltag);
    }

    /// <summary>
    /// Ends when the player has read the last page.
    /// </summary>
    public IEnumerator TextWindowEventShow(string sheet, string calltag)
    {
        return textwindow.Show(sheet, calltag);
    }

    public IEnumerator TextWindowEventShow_Stage(string calltag)
    {
        return TextWindowEventShow(SceneMerge.GetActiveSceneID("stage_"), calltag);
    }

    public IEnumerator TextWindowEventShow_Common(string calltag)
    {
        return TextWindowEventShow("共通", calltag);
    }

    #endregion
}
