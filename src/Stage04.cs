/*
 * Runs one escape stage from the opening scene to the clear screen: the player starts with a pouch
 * and a key, then opens the door, finds the lens, solves the word lock for the gloves, lifts the
 * pot to find the zipper fittings, opens the pouch for the pliers, and cuts the wire on the shelf.
 * Each step has a public handler that checks the selected item, a Session flag or an object's
 * active or render state. It then starts a coroutine that plays sound, dialogue and animation
 * while EventLock blocks input. Flags and object states set by one step decide which message or
 * branch the next handler takes.
 */
using EscapeSystem;
using FileProcess;
using Malee;
using UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// Stage controller; scene objects and lock widgets are assigned in the Inspector, and
/// stagebehavior is resolved in IInit before any handler can use it.
/// </summary>
public class Stage04 : BaseGameManager
{
    /// <summary>
    /// Pickups that are hidden by setting IsActive to false once collected; handlers read that
    /// state back to choose hint messages.
    /// </summary>
    [Serializable]
    public class Item
    {
        /// <summary>
        /// Still active while the zipper fittings have not been taken; OnUseGloves and
        /// OnUseFittings branch on it.
        /// </summary>
        public BgObjEvent fittings;
        public BgObjEvent lens;
    }

    //------------------------------------------------
    #region ===　定数　===

    #region ▼ SerializeField メンバ（Inspectorからの入力）
    [SerializeField] private Item item;

    #endregion

    #endregion
    //------------------------------------------------
    private StageBehavior stagebehavior;
    /// <summary>
    /// Plays "open" at the end of IDoorOpen; DoorOpenAnimaFinish then moves the player to the
    /// entrance.
    /// </summary>
    [SerializeField] private Animator door_anima;
    /// <summary>
    /// The fittings attached to the pouch; once IsRender is true, OnUseFittings returns at once.
    /// </summary>
    [SerializeField] private UpObjEvent fittings;
    /// <summary>
    /// The wire on the shelf; IsRender stays true until the pliers cut it, and OnUsePliers branches
    /// on that.
    /// </summary>
    [SerializeField] private BgObjEvent wire;
    /// <summary>
    /// Word lock whose OnCheck sends each entered string to FireLockCheck; IsAnswer marks it
    /// solved.
    /// </summary>
    [SerializeField] private Text3DLock fire_lock;
    /// <summary>
    /// The pot is switched off as an event and moved after it has been lifted in IPotAnimaFinish.
    /// </summary>
    [SerializeField] private BgObjEvent pot;
    [SerializeField] private BgObjEvent gloves;
    /// <summary>
    /// Plays "move" when the gloves are used; PotAnimaFinish continues from there.
    /// </summary>
    [SerializeField] private Animator pot_anima;
    /// <summary>
    /// Compared with == in FireLockCheck, so the entry must match exactly, including case.
    /// </summary>
    private string firelock_answer = "FREE";

    #region ===　メソッド　===

    // 初回起動
    protected override IEnumerator IInit()
    {
        // The base setup runs first, and only then is this stage's starting background set.
        yield return base.IInit();
        BgMove("寝室", "寝室");
        GetToolBar.SetLocation();

        // Searches this object and its children; every later stagebehavior call depends on this
        // lookup finding a component.
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
        stagebehavior.Init(this);

        // The clear screen is prepared for a fade only when fadetime is positive and clearanima is
        // set; IClear uses the same test to pick FadeStart or EventStart.
        if (fadetime > 0 && clearanima)
        {
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }
        // IClean runs when the clear screen shows, and it receives the action to call when it is
        // done.
        GetClear.OnShow += IClean;

        OnBgShowEvent += (bgtag) => OnBgShow(bgtag);    // 背景ロード時のアイテム表示制御
        OnBgCloseEvent += OnBgClose;
        // Every entry on the word lock goes through FireLockCheck, and a wrong entry changes
        // nothing.
        fire_lock.OnCheck += FireLockCheck;
    }

    // フェード終了後開始
    protected override IEnumerator IFadeEnd()
    {
        // Input stays locked for the whole intro; EventLock(true) is repeated after each awaited
        // step, and input is released only at the end.
        EventLock(ToolBarType.All, true);
        yield return base.IFadeEnd();
        // BGM開始
        AudioController.PlayMusic("bgm");

        // After a two-second pause, the shelf and the bedroom box close-up open before the opening
        // dialogue.
        yield return CoroutineCommon.Wait(2f);
        stagebehavior.OnBg2_RightShelfSwitch(false);
        stagebehavior.OnBgUpShow("寝室の箱", false);

        EventLock(ToolBarType.All, true);

        // 開始時会話
        yield return TextWindowEventShow_Stage("ステージ開始時");

        EventLock(ToolBarType.All, true);
        OnBgUpClose();
        // The pouch and key are granted only after the opening dialogue and the closing of the
        // close-up.
        GetItem.ItemGet("item_4_pochette", "ポシェット", false);    // ポシェット獲得
        GetItem.ItemGet("item_common_key_3", "鍵", false);    // 鍵獲得

        // 獲得演出
        GetUpScreen.Show("ポシェットと鍵");
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("ポシェットと鍵");

        EventLock(ToolBarType.All, true);

        // Input is unlocked one frame after the last dialogue finishes.
        yield return null;
        EventLock(ToolBarType.All, false);
    }

    /// <summary>
    /// Clears leftover objects with IDustClean, waits a frame, then calls the action it was given;
    /// a null action is skipped.
    /// </summary>
    private IEnumerator IClean(Action action)
    {
        // ゴミ掃除
        yield return IDustClean();

        yield return null;

        if (action != null)
            action();
    }

    /// <summary>
    /// Closes every close-up and overlay, plays the clear dialogue, hides the banner if an
    /// AdManager exists, stops the BGM and then shows the clear screen.
    /// </summary>
    private IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);

        // クリア会話・演出
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("クリア");

        EventLock(ToolBarType.All, true);
        if (AdManager.Instance != null)
            AdManager.Instance.BannerHide();
        stagebehavior.BGMStop();

        yield return null;

        // ステージクリア画面フェード開始
        if (fadetime > 0 && clearanima)
        {
            GetClear.FadeStart();
        }
        // ステージクリア画面表示
        else
        {
            GetClear.EventStart();
        }
    }

    private void OnBgShow(string bgtag)
    {
    }

    private void OnBgClose(string bgtag)
    {
    }

    // アイテムの使いかた説明会話をセット
    private void SetItemUpSerif()
    {
    }

    // アロータッチコールバック
    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();
    }

    #endregion
    //------------------------------------------------
    #region ===　イベントハンドラ　===

    /// <summary>
    /// ボタン：ドア
    /// </summary>
    public void OnDoor()
    {
        // Until st4_dooropen is set, tapping the door shows its close-up; after that, the tap goes
        // to the next background.
        if (!Session.GetBool("st4_dooropen"))
            stagebehavior.OnBgUpShow("リビングの左ドア");
        else
            stagebehavior.OnBg01_LeftDoor();
    }

    /// <summary>
    /// アイテム使用：鍵
    /// </summary>
    public void OnUseKey()
    {
        // 鍵所持時のみドア解除
        if (Session.GetBool("鍵"))
        {
            // The flag is set before the coroutine starts, so OnDoor and later key uses take the
            // opened-door branches.
            Session.SetBool("st4_dooropen", true);
            GetItem.ItemUsed("鍵");       // アイテム使用
            GetUpScreen.RemoveUpObj("鍵");// 鍵削除アロー削除
            EventLock(true);

            StartCoroutine(IDoorOpen());
        }
        else if (!Session.GetBool("st4_dooropen"))
        {
            // Without the key and with the door still shut, only the locked sound and message are
            // given.
            AudioController.Play("door_close");
            TextWindowShow_Common("開かない");
        }
        else
                stagebehavior.OnBg02_Door();
    }

    /// <summary>
    /// Waits for the full unlock sound and the input dialogue before it starts the door animation;
    /// input stays locked until IDoorOpenAnimaFinish releases it.
    /// </summary>
    private IEnumerator IDoorOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        EventLock(true);

        // 扉のアニメを進める
        AudioController.Play("door");
        door_anima.Play("open");
    }

    /// <summary>
    /// 扉のアニメ終了後イベント
    /// </summary>
    public void DoorOpenAnimaFinish()
    {
        StartCoroutine(IDoorOpenAnimaFinish());
    }

    /// <summary>
    /// Moves to the entrance, then unlocks input one frame after the move finishes.
    /// </summary>
    private IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("エントランス", "エントランス");
        EventLock(true);

        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// アイテム獲得：虫眼鏡
    /// </summary>
    public void OnGetLens()
    {
        // The lens in the scene is hidden so that it cannot be collected twice.
        item.lens.IsActive = false;
        GetItem.ItemGet("item_4_lens", "虫眼鏡", true);
        GetUpScreen.Show("虫眼鏡");
    }

    /// <summary>
    /// アイテム使用：虫眼鏡
    /// </summary>
    public void OnUseLens()
    {
        // フォーカスアイテムでなければ使用不可
        if (GetItem.SelectedItem != "虫眼鏡")
            TextWindowShow_Common("エントランスのポスター");
        else
        {
            // Only with the lens selected is the zoomed poster shown, and the st4_postert_zoom key
            // keeps that dialogue to a single showing.
            stagebehavior.OnBgUpShow("エントランスのポスター拡大");
            stagebehavior.OnceStageSerif("st4_postert_zoom", "虫眼鏡使用");
        }
    }

    /// <summary>
    /// ボタン；クローゼットのFIRE引き出し
    /// </summary>
    public void OnFireDrawer()
    {
        // Once the lock is solved, tapping the drawer does nothing here.
        if (!fire_lock.IsAnswer)
            stagebehavior.OnBgUpShow("クローゼットのFIREロック");
    }

    private void FireLockCheck(string value)
    {
        if (value == firelock_answer)
        {
            // Marking the lock solved first makes OnFireDrawer ignore further taps while the
            // drawer opens.
            fire_lock.IsAnswer = true;
            EventLock(true);

            StartCoroutine(IOpenFireDrawer());
        }
    }

    /// <summary>
    /// After the unlock sound and dialogue, closes the lock close-up, opens the drawer, and grants
    /// the gloves with the st4_gloves_get flag, which OnUseGloves reads for its hint.
    /// </summary>
    private IEnumerator IOpenFireDrawer()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        EventLock(true);

        OnBgUpClose();

        EventLock(true);
        yield return CoroutineCommon.Wait(0.5f);

        stagebehavior.OnBg03_FreeDrawerSwitch();

        yield return CoroutineCommon.Wait(0.5f);

        // 鍋つかみ獲得
        Session.SetBool("st4_gloves_get", true);
        GetItem.ItemGet("item_4_gloves", "鍋つかみ", true);
        GetUpScreen.Show("鍋つかみ");

        EventLock(true);
        yield return TextWindowEventShow_Stage("鍋つかみゲット");

        EventLock(true);
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// アイテム使用：鍋つかみ
    /// </summary>
    public void OnUseGloves()
    {
        // Three cases: if the fittings are already taken, a general pot message shows; if the
        // gloves are not selected, the hint depends on whether they were found; if they are
        // selected, the gloves are used and the pot animation starts.
        if(!item.fittings.IsActive)
            TextWindowShow_Common("フォンデュ鍋");
        else if (GetItem.SelectedItem != "鍋つかみ")
        {
            if (!Session.GetBool("st4_gloves_get"))
                TextWindowShow_Common("フォンデュ鍋");
            else
                TextWindowShow_Stage("鍋つかみゲット後");
        }
        else
        {
            GetItem.ItemUsed("鍋つかみ");
            GetUpScreen.RemoveUpObj("鍋つかみ");
            EventLock(true);

            pot_anima.Play("move");
        }
    }

    /// <summary>
    /// 鍋つかみアニメ終了後イベント
    /// </summary>
    public void PotAnimaFinish()
    {
        StartCoroutine(IPotAnimaFinish());
    }

    /// <summary>
    /// Grants the fittings through OnGetFittings, which hides item.fittings, so later glove uses
    /// fall into the first branch of OnUseGloves.
    /// </summary>
    private IEnumerator IPotAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return TextWindowEventShow_Stage("鍋持ち上げた時");

        OnGetFittings();
        gloves.IsActive = true;
        // Turning off the pot's event component stops it from reacting to taps once it has been
        // lifted.
        pot.enabled = false;
        pot.LocalPosition = new Vector3(1.01f, -0.01f, -0.01f);
        EventLock(true);
        yield return TextWindowEventShow_Stage("ジッパーの金具ゲット");

        EventLock(true);
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// アイテム獲得：ジッパーの金具
    /// </summary>
    public void OnGetFittings()
    {
        item.fittings.IsActive = false;
        GetItem.ItemGet("item_4_fittings", "ジッパーの金具", true);
        GetUpScreen.Show("ジッパーの金具");
    }

    /// <summary>
    /// アイテム使用：ジッパーの金具
    /// </summary>
    public void OnUseFittings()
    {
        // Once the fittings are attached, the pouch needs no more handling here.
        if(fittings.IsRender) return;
        if (GetItem.SelectedItem != "ジッパーの金具")
        {
            // While item.fittings is still active, the fittings have not been found, so the "no
            // fittings" message is shown.
            if (item.fittings.IsActive)
                TextWindowShow_Stage("ジッパーの金具がない");
            else
                TextWindowShow_Stage("ジッパーの金具ゲット後");
        }
        else
        {
            GetItem.ItemUsed("ジッパーの金具");
            GetUpScreen.RemoveUpObj("ジッパーの金具");
            EventLock(true);
            // With the collider off and the render on, the fittings can't be tapped again, and the
            // check at the top then returns.
            fittings.IsColl = false;
            fittings.IsRender = true;

            StartCoroutine(IOpenPochette());
        }
    }

    /// <summary>
    /// Swaps the closed pouch for the opened one; both use the item_4_pochette id, and the open
    /// pouch goes under a different name.
    /// </summary>
    private IEnumerator IOpenPochette()
    {
        yield return CoroutineCommon.Wait(0.5f);
        GetUpScreen.Close();

        EventLock(true);
        yield return CoroutineCommon.Wait(0.5f);

        AudioController.Play("st_4_zipper");

        GetItem.ItemUsed("ポシェット");
        GetItem.ItemGet("item_4_pochette", "ポシェット開ける", true);
        GetUpScreen.Show("ポシェット開ける");
        GetUpScreen.RemoveUpObj("ポシェット");

        EventLock(true);
        yield return TextWindowEventShow_Stage("ポシェット開ける");

        EventLock(true);
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// アイテム獲得：ペンチ
    /// </summary>
    public void OnGetPliers()
    {
        // The st4_pliers_get flag chooses the hint in OnUsePliers while the pliers are not
        // selected.
        Session.SetBool("st4_pliers_get", true);
        GetItem.ItemUsed("ポシェット開ける");
        GetItem.ItemGet("item_4_pliers", "ペンチ", true);
        GetUpScreen.Show("ペンチ");
        GetUpScreen.RemoveUpObj("ポシェット開ける");

        TextWindowShow_Stage("ペンチゲット");
    }

    /// <summary>
    /// アイテム使用：ペンチ
    /// </summary>
    public void OnUsePliers()
    {
        // フォーカスアイテムでなければ使用不可
        if (!wire.IsRender)
            stagebehavior.OnBg03_RightShelfSwitch();
        else if (GetItem.SelectedItem != "ペンチ")
        {
            if (!Session.GetBool("st4_pliers_get"))
                TextWindowShow_Stage("ペンチがない");
            else
                TextWindowShow_Stage("ペンチゲット後");
        }
        else
        {
            // Cutting hides the wire, so any later call to OnUsePliers goes straight to the shelf
            // switch.
            GetItem.ItemUsed("ペンチ");
            GetUpScreen.RemoveUpObj("ペンチ");
            AudioController.Play("st_4_penchi");
            EventLock(true);
            wire.IsRender = false;
            StartCoroutine(IOpenRightShelf());
        }
    }

    /// <summary>
    /// Removes the wire, plays the cut dialogue, opens the shelf, closes every close-up and starts
    /// the sparkle effect; the stage finishes in ISparkleEnd.
    /// </summary>
    private IEnumerator IOpenRightShelf()
    {
        yield return CoroutineCommon.Wait(0.5f);

        wire.IsActive = false;
        yield return TextWindowEventShow_Stage("ペンチで切る");

        EventLock(ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);

        // 棚を開く
        stagebehavior.OnBg03_RightShelfSwitch();

        yield return CoroutineCommon.Wait(1f);

        AllBgUpClose();

        EventLock(ToolBarType.All, true);
        // When the sparkle effect reports that it has ended, ISparkleEnd runs and leads into
        // IClear.
        Sparkle.OnEffectEnd += () => StartCoroutine(ISparkleEnd());
        Sparkle.Play();
    }

    /// <summary>
    /// Hides the sparkle after a short pause, then runs the clear sequence while the whole toolbar
    /// stays locked.
    /// </summary>
    private IEnumerator ISparkleEnd()
    {
        EventLock(ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);
        Sparkle.IsActive = false;
        yield return IClear();
    }

    #endregion
}
