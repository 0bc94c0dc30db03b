/*
 * Runs another escape stage from the closet to the clear screen: the player starts with a cloth,
 * which wipes the entrance door and can be put on or taken off the closet dolls. A rotation lock
 * opens the door to the kitchen, where the scoop clears the chocolate box and a number lock on the
 * freezer gives a pot. The pot is heated on the IH, the hot pot melts the chocolate dome and
 * reveals the sweets key, and the key opens the drawer that ends the stage. Each public handler
 * checks the selected item, a Session flag or an object's state, then hands timed sound, dialogue
 * and animation to a coroutine under EventLock. Flags and object states carry progress from one
 * handler to the next.
 */
using EscapeSystem;
using FileProcess;
using MyExtention;
using Malee;
using UI;
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System;
using Object = UnityEngine.Object;

/// <summary>
/// Stage controller wired from the Inspector; stagebehavior is resolved in IInit before any handler
/// runs.
/// </summary>
public class Stage05 : BaseGameManager
{
    /// <summary>
    /// Scene pickups that handlers hide when collected and read back to pick messages.
    /// </summary>
    [Serializable]
    public class Item
    {
        /// <summary>
        /// The cloth sprite in the closet is turned off when the cloth is given at the start.
        /// </summary>
        public SpriteRenderer cloths;
        public SpriteRenderer clearitem;
        public BgObjEvent sweetskey;
        public BgObjEvent scop;
        public BgObjEvent pot;
        /// <summary>
        /// The recipe may sit on several objects, and all of them are deactivated together when it
        /// is picked up.
        /// </summary>
        [Reorderable] public StageExtension.BgObjEventList recipes;
    }

    //------------------------------------------------
    #region ===　定数　===

    #region ▼ SerializeField メンバ（Inspectorからの入力）
    [SerializeField] private Item item;
    /// <summary>
    /// Cloth sprites for each doll, indexed by the argument of OnDoll; DollClothInit turns them all
    /// off, so at most one is shown after OnDoll puts a cloth on.
    /// </summary>
    [SerializeField, Reorderable] private StageExtension.SpriteRenderList dollcloths;

    #endregion

    #endregion
    //------------------------------------------------
    private StageBehavior stagebehavior;
    /// <summary>
    /// Rotation lock whose OnCheck sends the current dial values to DoorLockCheck.
    /// </summary>
    public RotationLock door_lock;
    /// <summary>
    /// Compared with the entered values through ListEqual; the door opens only on a match.
    /// </summary>
    private List<int> doorlock_answer = new List<int>() {1, 1, 2, 2, 3, 0};
    [SerializeField]
    private BgObjEvent bg_door;
    [SerializeField]
    private Animator door_anima;
    /// <summary>
    /// Dirt marks on the door, all hidden in one step when the cloth is used.
    /// </summary>
    [SerializeField, Reorderable] private StageExtension.BgObjEventList door_dirts;

    public Text3DLock freezer_lock;
    /// <summary>
    /// Compared with the freezer lock entry by exact string equality.
    /// </summary>
    private string freezerlock_answer = "508";
    [SerializeField, Reorderable] private StageExtension.SpriteRenderList choco_masks;
    /// <summary>
    /// The chocolate in the box; the scoop sets IsRender to false, and OnUseScop reads it to pick
    /// its message.
    /// </summary>
    [SerializeField] private BgObjEvent choco;
    /// <summary>
    /// The pot shown on the IH while it heats; it is active only between using the pot and the end
    /// of IHotPotAnimaFinish.
    /// </summary>
    [SerializeField] private BgObjEvent ih_pot;
    [SerializeField] private Animator chocodome_anima;
    /// <summary>
    /// The melted dome sprite; once it is enabled, OnUseHotPot only shows the eating message.
    /// </summary>
    [SerializeField] private SpriteRenderer chocodome_melt;
    [SerializeField] private ParticleSystem pot_steam;
    /// <summary>
    /// Closed and open drawer states; IOpenDrawer deactivates entry 0 and activates entry 1, so the
    /// list needs at least two entries.
    /// </summary>
    [SerializeField, Reorderable] private StageExtension.BgObjEventList drawers;
    #region ===　メソッド　===

    // 初回起動
    protected override IEnumerator IInit()
    {
        yield return base.IInit();
        // This stage starts in the closet, and the opening sequence shows the closet's right shelf
        // there.
        BgMove("クローゼット", "クローゼット");
        GetToolBar.SetLocation();

        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
        stagebehavior.Init(this);

        if (fadetime > 0 && clearanima)
        {
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }
        GetClear.OnShow += IClean;

        OnBgShowEvent += (bgtag) => OnBgShow(bgtag);    // 背景ロード時のアイテム表示制御
        // OnBgClose resets the cloth and dolls when the drawer close-up closes.
        OnBgCloseEvent += (bgtag) => OnBgClose(bgtag);
        // Each lock reports entries to its own check method, and a wrong entry leaves every state
        // unchanged.
        door_lock.OnCheck += DoorLockCheck;
        freezer_lock.OnCheck += FreezerLockCheck;
    }

    // フェード終了後開始
    protected override IEnumerator IFadeEnd()
    {
        // Input stays locked through the intro, and EventLock(true) is repeated after each awaited
        // step until the final release.
        EventLock(ToolBarType.All, true);
        yield return base.IFadeEnd();
        // BGM開始
        AudioController.PlayMusic("bgm");

        yield return CoroutineCommon.Wait(2f);
        stagebehavior.OnBg03_RightShelfSwitch(false);
        stagebehavior.OnBgUpShow("クローゼットの右棚", false);

        EventLock(ToolBarType.All, true);

        // 開始時会話
        yield return TextWindowEventShow_Stage("ステージ開始時");

        EventLock(ToolBarType.All, true);
        OnBgUpClose();
        // Hiding the scene sprite and granting the cloth together makes it look picked up.
        item.cloths.enabled = false;
        GetItem.ItemGet("item_5_cloth", "布", true);    // 布獲得

        // 獲得演出
        GetUpScreen.Show("布");
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("布ゲット");

        EventLock(ToolBarType.All, true);

        yield return null;
        EventLock(ToolBarType.All, false);
    }

    /// <summary>
    /// Clears leftover objects, waits a frame, then calls the given action if it is not null.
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
    /// Closes the close-ups and overlays, plays the clear dialogue, hides the banner when an
    /// AdManager exists, stops the BGM, then fades in or shows the clear screen directly.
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
        // Leaving the drawer close-up returns the cloth if it is not held and takes the cloths off
        // every doll, so the cloth can't be left on a doll. For example, with the cloth on doll 1,
        // closing the view re-grants the cloth and hides doll 1's cloth.
        if (bgtag == "クローゼットの引き出し")
        {
            if (!GetItem.IsItem("布"))
                GetItem.ItemGet("item_5_cloth", "布", false);

            DollClothInit();
        }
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

    #region ▼ エントランスのドアと人形

    /// <summary>
    /// ボタン：ドア
    /// </summary>
    public void OnDoor()
    {
        // Until the rotation lock sets st5_dooropen, tapping the door opens its lock close-up;
        // after that, it leads to the next background.
        if (!Session.GetBool("st5_dooropen"))
            stagebehavior.OnBgUpShow("エントランスの左ドア");
        else
            stagebehavior.OnBg04_LeftDoor();
    }

    /// <summary>
    /// アイテム使用：布
    /// </summary>
    public void OnUseCloth()
    {
        // 選択アイテムが布でなければ除外
        if (GetItem.SelectedItem != "布")
            TextWindowShow_Stage("汚れをふかなきゃ");
        else
        {
            // ゴミを掃除する
            for (int i = 0; i < door_dirts.Count; i++)
                door_dirts[i].IsActive = false;

            // All the dirt is wiped at once, and no flag is set, so the cloth can be used again.
            GetItem.ItemUsedToFrame("布");
            TextWindowShow_Stage("汚れをふいた後");
        }
    }

    /// <summary>
    /// ボタン；ロック
    /// </summary>
    private void DoorLockCheck(List<int> values)
    {
        // On a match, the lock is marked solved and the flag is set before the coroutine, so
        // OnDoor and OnKitchenShelf take their opened branches straight away.
        if (values.ListEqual(doorlock_answer))
        {
            door_lock.IsAnswer = true;
            EventLock(true);
            Session.SetBool("st5_dooropen", true);
            StartCoroutine(IDoorOpen());
        }
    }

    /// <summary>
    /// Waits for the unlock sound and dialogue, closes the lock close-up, then plays the door sound
    /// and opening animation with input still locked.
    /// </summary>
    private IEnumerator IDoorOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        EventLock(true);

        yield return CoroutineCommon.Wait(0.5f);
        OnBgUpClose();
        EventLock(true);

        yield return CoroutineCommon.Wait(0.5f);

        // 扉のアニメを進める
        AudioController.Play("door");
        door_anima.Play("open");
    }

    /// <summary>
    /// 扉のアニメ終了後イベント
    /// </summary>
    public void DoorOpenAnimaFinish()
    {
        // The background door is hidden before the move, so the open doorway stays after the
        // animation.
        bg_door.IsRender = false;
        StartCoroutine(IDoorOpenAnimaFinish());
    }

    private IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("キッチン", "キッチン");
        EventLock(true);

        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// Without the cloth selected, a tap removes a doll's cloth and returns it to the inventory, or
    /// shows a message if that doll has none. With the cloth selected, all doll cloths are cleared,
    /// then this doll's is shown and the cloth is consumed. For example, with doll 2 dressed, using
    /// the cloth on doll 0 hides doll 2's cloth and shows doll 0's.
    /// </summary>
    public void OnDoll(int index)
    {
        // フォーカスアイテムが布でなければ人形の布を取る
        if (GetItem.SelectedItem != "布")
        {
            if (!dollcloths[index].enabled)
                TextWindowShow_Stage("クローゼットの人形");
            else
            {
                dollcloths[index].enabled = false;
                GetItem.ItemGet("item_5_cloth", "布", false);
            }
        }
        else
        {
            DollClothInit();

            dollcloths[index].enabled = true;
            GetItem.ItemUsed("布");
        }
    }

    /// <summary>
    /// Turns off every doll cloth sprite; OnDoll and OnBgClose both call it.
    /// </summary>
    private void DollClothInit()
    {
        for (int i = 0; i < dollcloths.Count; i++)
            if (dollcloths[i].enabled)
                dollcloths[i].enabled = false;
    }

    /// <summary>
    /// Every copy of the recipe is hidden before the item is granted.
    /// </summary>
    public void OnGetRecipe()
    {
        for (int i = 0; i < item.recipes.Count; i++)
            item.recipes[i].IsActive = false;

        GetItem.ItemGet("item_5_recipe", "レシピ", true);
        GetUpScreen.Show("レシピ");
        TextWindowShow_Stage("レシピゲット");
    }

    #endregion

    /// <summary>
    /// The shelf opens only after door_lock is solved; before that, the lock close-up is shown.
    /// </summary>
    public void OnKitchenShelf()
    {
        if (!door_lock.IsAnswer)
        {
            stagebehavior.OnBgUpShow("キッチンの棚ロック");
            return;
        }

        stagebehavior.OnBg05_ShelfSwitch();
    }

    /// <summary>
    /// Same unlock sequence as the other lock coroutines: a pause, the unlock sound for its full
    /// length, the input dialogue, then the shelf opens and input is released a frame later.
    /// </summary>
    private IEnumerator IOpenShelf()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        EventLock(true);

        yield return CoroutineCommon.Wait(0.5f);

        // 棚を見る
        stagebehavior.OnBg05_ShelfSwitch();

        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// The scoop in the scene is deactivated, and item.scop.IsActive then tells OnUseScop that it
    /// has been picked up.
    /// </summary>
    public void OnGetScop()
    {
        item.scop.IsActive = false;

        GetItem.ItemGet("item_5_scoop", "スコップ", true);
        GetUpScreen.Show("スコップ");

        TextWindowShow_Stage("スコップゲット");
    }

    /// <summary>
    /// When the scoop is not selected, one of three messages shows: the scoop is still in the
    /// scene, the chocolate is still in the box, or the box is empty. The final else belongs to the
    /// outer if, so only a selected scoop reaches the coroutine.
    /// </summary>
    public void OnUseScop()
    {
        // フォーカスアイテムが違う場合はメッセージ表示
        if (GetItem.SelectedItem != "スコップ")
            if (item.scop.IsActive)
                TextWindowShow_Common("マーブルチョコ");
            else if (choco.IsRender)
                TextWindowShow_Stage("スコップゲット後");
            else
                TextWindowShow_Stage("空の箱");
        else
        {
            GetItem.ItemUsed("スコップ");
            GetUpScreen.RemoveUpObj("スコップ");
            EventLock(true);

            StartCoroutine(IUseScop());
        }
    }

    private IEnumerator IUseScop()
    {
        yield return CoroutineCommon.Wait(0.5f);

        // Hiding the chocolate moves OnUseScop over to the empty-box message.
        choco.IsRender = false;
        yield return TextWindowEventShow_Stage("スコップ使用後");

        yield return null;
        EventLock(false);
    }

    public void OnKitchenFreezerBottom()
    {
        // Until the number lock is solved, the freezer's lock close-up is shown instead of opening
        // it.
        if (!freezer_lock.IsAnswer)
        {
            stagebehavior.OnBgUpShow("キッチンの冷蔵庫ロック");
            return;
        }

        stagebehavior.OnBg05_FreezerBottomOpen();
    }

    private void FreezerLockCheck(string value)
    {
        if (value == freezerlock_answer)
        {
            // Marking the lock solved first means that further freezer taps open the drawer rather
            // than the lock view.
            freezer_lock.IsAnswer = true;
            EventLock(true);

            StartCoroutine(IOpenFreezerBottom());
        }
    }

    /// <summary>
    /// After the unlock sound and dialogue, closes the lock close-up and opens the bottom freezer
    /// drawer, then releases input a frame later.
    /// </summary>
    private IEnumerator IOpenFreezerBottom()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        EventLock(true);

        OnBgUpClose();

        EventLock(true);
        yield return CoroutineCommon.Wait(0.5f);

        stagebehavior.OnBg05_FreezerBottomOpen();


        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// The pot's IsActive state tells OnUsePot which message to show when the pot is not selected.
    /// </summary>
    public void OnGetPot()
    {
        item.pot.IsActive = false;

        GetItem.ItemGet("item_5_hotpot", "鍋", true);
        GetUpScreen.Show("鍋");

        TextWindowShow_Stage("鍋ゲット");
    }

    public void OnUsePot()
    {
        // Once the pot has been heated, the IH spot ignores further taps.
        if (Session.GetBool("st5_hotpot_get"))
            return;
        // フォーカスアイテムが違う場合はメッセージ表示
        if (GetItem.SelectedItem != "鍋")
            if (item.pot.IsActive)
                TextWindowShow_Common("キッチンのIH");
            else
                TextWindowShow_Stage("キッチンのIH");
        else
        {
            GetItem.ItemUsed("鍋");
            GetUpScreen.RemoveUpObj("鍋");

            // 調度品（IH部分）表示&アニメスタート
            ih_pot.IsActive = true;
            EventLock(true);
            ih_pot.AnimaPlay("0_1", 0);
        }
    }

    // 鍋温めアニメ終了
    public void HotPotAnimaFinish()
    {
        StartCoroutine(IHotPotAnimaFinish());
    }

    /// <summary>
    /// Plays the IH sound and steam, shows the dialogue, hides the IH pot, sets st5_hotpot_get, and
    /// grants the warm pot under the same item_5_hotpot id with a new name.
    /// </summary>
    private IEnumerator IHotPotAnimaFinish()
    {
        AudioController.Play("st_5_pot_ih");
        pot_steam.Play();
        yield return CoroutineCommon.Wait(1f);

        yield return TextWindowEventShow_Stage("鍋温まった");
        EventLock(true);

        // 鍋をなくす
        ih_pot.IsActive = false;
        Session.SetBool("st5_hotpot_get", true);

        // 鍋獲得処理
        GetItem.ItemGet("item_5_hotpot", "温かい鍋", true);
        GetUpScreen.Show("温かい鍋");

        // チョコドーム説明
        yield return TextWindowEventShow_Stage("温かい鍋ゲット");

        EventLock(true);
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// The melted dome blocks everything else; otherwise a missing selection shows a hint that
    /// depends on whether the pot has been heated, and a selected hot pot is consumed and starts
    /// the melt animation.
    /// </summary>
    public void OnUseHotPot()
    {
        // チョコドームが溶けていて選択できない
        if (chocodome_melt.enabled)
        {
            TextWindowShow_Common("チョコドーム食べる");
            return;
        }

        // フォーカスアイテムが違う
        if (GetItem.SelectedItem != "温かい鍋")
        {
            // 鍋を獲得していない
            if (!Session.GetBool("st5_hotpot_get"))
                TextWindowShow_Common("チョコドーム");
            else
                TextWindowShow_Stage("チョコドーム");
        }
        else
        {
            GetItem.ItemUsed("温かい鍋");
            GetUpScreen.RemoveUpObj("温かい鍋");
            EventLock(true);

            // チョコドーム溶かすアニメスタート
            chocodome_anima.Play("melt");
        }
    }

    /// <summary>
    /// チョコドーム溶かすアニメ終了イベント
    /// </summary>
    public void ChocodomeAnimaFinish()
    {
        // チョコドーム溶かしたやつ表示
        chocodome_melt.enabled = true;
        // The melted sprite is enabled before the coroutine, so OnUseHotPot blocks other taps from
        // now on.
        StartCoroutine(IChocodomeAnimaFinish());
    }

    /// <summary>
    /// After the melt dialogue, grants the sweets key through OnGetSweetsKey and shows its dialogue
    /// before input is released.
    /// </summary>
    private IEnumerator IChocodomeAnimaFinish()
    {
        // チョコドームで溶かした説明
        yield return TextWindowEventShow_Stage("チョコドーム溶けた");
        EventLock(true);

        // お菓子の鍵獲得
        OnGetSweetsKey();
        yield return TextWindowEventShow_Stage("お菓子の鍵ゲット");

        EventLock(true);
        yield return null;
        EventLock(false);
    }

    /// <summary>
    /// Hiding the key in the scene changes the hint that OnUseDrawerKey shows when the key is not
    /// selected.
    /// </summary>
    public void OnGetSweetsKey()
    {
        item.sweetskey.IsActive = false;

        GetItem.ItemGet("item_5_key", "お菓子の鍵", true);
        GetUpScreen.Show("お菓子の鍵");
    }

    /// <summary>
    /// Without the key selected, the message depends on whether the key is still in the scene; with
    /// it, the key is consumed and the drawer sequence starts.
    /// </summary>
    public void OnUseDrawerKey()
    {
        // フォーカスアイテムでなければ使用不可
        if (GetItem.SelectedItem != "お菓子の鍵")
            if (item.sweetskey.IsActive)
                TextWindowShow_Common("開かない");
            else
                TextWindowShow_Stage("お菓子の鍵ゲット後");
        else
        {
            GetItem.ItemUsed("お菓子の鍵");
            GetUpScreen.RemoveUpObj("お菓子の鍵");
            EventLock(true);

            StartCoroutine(IOpenDrawer());
        }
    }

    /// <summary>
    /// After the unlock sound and dialogue, swaps the drawer from closed to open, closes every
    /// close-up and starts the sparkle, which ends the stage through ISparkleEnd.
    /// </summary>
    private IEnumerator IOpenDrawer()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();

        EventLock(true);
        yield return CoroutineCommon.Wait(0.5f);

        AudioController.Play("drawer");
        drawers[0].IsActive = false;
        drawers[1].IsActive = true;
        yield return CoroutineCommon.Wait(1f);
        AllBgUpClose();

        EventLock(ToolBarType.All, true);
        // ISparkleEnd starts when the sparkle effect reports its end, and leads into IClear.
        Sparkle.OnEffectEnd += () => StartCoroutine(ISparkleEnd());
        Sparkle.Play();
    }

    /// <summary>
    /// Hides the sparkle after a short pause, then runs the clear sequence with the whole toolbar
    /// locked.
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
