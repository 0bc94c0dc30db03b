/*
 * Runs one escape stage on top of BaseGameManager. IInit sets up the stage and subscribes
 * handlers, and IFadeEnd plays the opening, which ends by handing over the screwdriver. Each
 * puzzle step is a public tap handler that sets a Session flag so that one-time events don't
 * repeat, calls EventLock(true, true), and then runs a coroutine that shows text and releases the
 * lock a frame later. Steps that start an Animator clip leave input locked until their matching
 * ...AnimaFinish method runs. The chain ends when the shelf lock's answer is matched: the shelf
 * opens, a Sparkle effect plays, and IClear hands over to the clear screen.
 */
using UnityEngine;
using System.Collections;
using StageExtension;
using EscapeSystem;
using UI;

/// <summary>
/// ステージ06
/// </summary>
public class Stage06 : BaseGameManager
{
    /// <summary>
    /// Groups the pickup objects. oils is a list because several scene objects stand for one oil,
    /// and all of them are hidden on pickup.
    /// </summary>
    [System.Serializable]
    public class Item
    {
        public BgObjEvent binoculars;
        public BgObjEvent cotton;
        [Malee.Reorderable]
        public BgObjEventList oils;
    }
    /// <summary>
    /// アイテム
    /// </summary>
    [SerializeField]
    private Item item;
    /// <summary>
    /// ステージビヘイビア
    /// </summary>
    private StageBehavior stagebehavior;
    /// <summary>
    /// アニメーター：ドア
    /// </summary>
    [SerializeField]
    private Animator door_anima;
    /// <summary>
    /// ドア
    /// </summary>
    [SerializeField]
    private BgObjEvent bg_door;
    /// <summary>
    /// アニメーター：ネジ
    /// </summary>
    [SerializeField]
    private Animator screw_anima;
    /// <summary>
    /// カバーネジ
    /// </summary>
    [SerializeField][Malee.Reorderable]
    private BgObjEventList cover_screws;
    /// <summary>
    /// カバー
    /// </summary>
    [SerializeField]
    private BgObjEvent cover;
    [SerializeField]
    private Animator mirror_anima;
    [SerializeField]
    private SpriteRenderer bg_mirror;
    [SerializeField]
    private Animator window_anima;

    [SerializeField]
    private Animator lipstick_anima;
    /// <summary>
    /// 本棚
    /// </summary>
    [SerializeField][Malee.Reorderable]
    private BgObjEventList shelfs;

    /// <summary>
    /// 本棚ロック
    /// </summary>
    [SerializeField]
    private PointLock shelf_lock;
    /// <summary>
    /// 解答文字
    /// </summary>
    private string shelflock_answer = "0213";

    /// <summary>
    /// Hidden in IFadeEnd once the screwdriver has been handed out.
    /// </summary>
    [SerializeField]
    private GameObject bg03_drawer;

    /// <summary>
    /// 初期化
    /// </summary>
    protected override IEnumerator IInit()
    {
        // Lets the base initialisation finish before any setup for this stage.
        yield return base.IInit();

        BgMove("クローゼット","クローゼット");

        GetToolBar.SetLocation();

        // Every handler below calls stagebehavior, so this lookup must come before any of them can
        // run.
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
        stagebehavior.Init(this);

        // Uses the same condition as IClear, which picks FadeStart when a fade was prepared here
        // and EventStart otherwise.
        if(fadetime > 0 && clearanima){
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }

        // Lets the clear screen wait for IClean, which runs IDustClean and then calls the screen's
        // callback one frame later.
        GetClear.OnShow += IClean;
        OnBgShowEvent += bgtag => OnBgShow(bgtag);
        OnBgCloseEvent += bgtag => OnBgClose(bgtag);
        shelf_lock.OnCheck += ShelfLockCheck;
    }
    /// <summary>
    /// フェードアウト終了後
    /// </summary>
    protected override IEnumerator IFadeEnd()
    {
        // The lock is set again after every awaited step, so input stays blocked for the whole
        // opening. It is released only at the end, one frame after the last text.
        EventLock(ToolBarType.All, true);

        yield return base.IFadeEnd();

        AudioController.PlayMusic("bgm");

        yield return CoroutineCommon.Wait(2f);
        stagebehavior.OnBg03_RightShelfSwitch(false);
        stagebehavior.OnBgUpShow("クローゼットの引き出し",false);
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("ステージ開始時");
        EventLock(ToolBarType.All, true);
        OnBgUpClose();

        // The screwdriver is used on the cover screws and is removed in IScrewAnimaFinish.
        GetItem.ItemGet("item_6_driver","ドライバー",true);
        GetUpScreen.Show("ドライバー");
        EventLock(ToolBarType.All, true);
        bg03_drawer.SetActive(false);
        yield return TextWindowEventShow_Stage("ドライバーゲット");

        EventLock(ToolBarType.All, true);
        yield return null;
        EventLock(ToolBarType.All, false);
    }

    #region クリア時処理
    /// <summary>
    /// クリア判定処理
    /// </summary>
    /// <param name="action">Action.</param>
    private IEnumerator IClean(System.Action action)
    {
        yield return IDustClean();
        yield return null;
        if(action != null)action();
    }
    /// <summary>
    /// クリア後処理
    /// </summary>
    private IEnumerator IClear()
    {
        // Closes all close-ups and locks input before the clear text. It then hides the banner,
        // stops the BGM and starts the clear screen.
        yield return CoroutineCommon.Wait(0.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);
        EventLock(ToolBarType.All, true);

        yield return TextWindowEventShow_Stage("クリア");

        EventLock(ToolBarType.All, true);
        // Scenes without an AdManager instance skip the banner step.
        if (AdManager.Instance != null)
        {
            AdManager.Instance.BannerHide();
        }
        stagebehavior.BGMStop();

        yield return null;

        if(fadetime > 0 && clearanima){
            GetClear.FadeStart();
        }else{
            GetClear.EventStart();
        }
    }

    #endregion

    #region 背景切り替え時

    private void OnBgShow(string bgtag)
    {
        if (bgtag == "寝室の窓")
        {
            // Rewinds the window animation to its start every time this background is shown.
            window_anima.SetTime(0);
        }
    }

    private void OnBgClose(string bgtag)
    {
        // Runs only the first time the switch view is closed while the light is off, because
        // st6_switchoff blocks any repeat.
        if (bgtag == "寝室のスイッチ" && !stagebehavior.IsBg02Light && !Session.GetBool("st6_switchoff")) {
            Session.SetBool("st6_switchoff",true);
            EventLock(true, true);
            StartCoroutine(IBg02LightOff());
        }
    }
    #endregion

    #region アイテムのセリフ

    /// <summary>
    /// アイテムセリフ
    /// </summary>
    private void SetItemUpSerif()
    {
    }
    #endregion

    #region タップスクロール
    /// <summary>
    /// スクロールボタンチェック
    /// </summary>
    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();
    }
    #endregion

    #region Bg02ライトオフイベント

    /// <summary>
    /// 02。電気を切る
    /// </summary>
    private IEnumerator IBg02LightOff()
    {
        yield return TextWindowEventShow_Stage("スイッチを押す");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }
    #endregion

    #region Bg04右ドアイベント
    /// <summary>
    /// ドア
    /// </summary>
    public void OnDoor()
    {
        // Until st6_dooropen is set, tapping opens the door close-up; after that, the door leads
        // on through the stage behaviour.
        if (!Session.GetBool("st6_dooropen"))
        {
            stagebehavior.OnBgUpShow("エントランスの右ドア");
        }
        else
        {
            stagebehavior.OnBg04_RightDoor();
        }
    }
    /// <summary>
    /// 鍵入手
    /// </summary>
    public void OnGetKey()
    {
        // The key can be taken only once, and only while IsBg02Light is false.
        if (Session.GetBool("st6_keyget") || stagebehavior.IsBg02Light) return;

        Session.SetBool("st6_keyget",true);
        EventLock(true, true);
        StartCoroutine(IGetKey());
    }
    /// <summary>
    /// 鍵をゲットしたイベント
    /// </summary>
    private IEnumerator IGetKey()
    {
        yield return TextWindowEventShow_Stage("コウモリタップ");
        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        GetItem.ItemGet("item_common_key_6","鍵",true);
        GetUpScreen.Show("鍵");
        yield return TextWindowEventShow_Stage("鍵ゲット");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }
    /// <summary>
    /// 鍵開ける
    /// </summary>
    public void OnUseKey()
    {
        // The door flag is set at once, so OnDoor changes behaviour even while the opening
        // coroutine is still running.
        if (GetItem.SelectedItem == "鍵")
        {
            Session.SetBool("st6_dooropen",true);
            GetItem.ItemUsed("鍵");
            GetUpScreen.RemoveUpObj("鍵");
            EventLock(true, true);
            StartCoroutine(IDoorOpen());
        }
        else
        {
            AudioController.Play("door_close");
            TextWindowShow_Common("開かない");
        }
    }
    /// <summary>
    /// ドアを開けるイベント
    /// </summary>
    private IEnumerator IDoorOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        // Waits the sound's clip length, so the dialogue follows the unlock sound.
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();

        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        AudioController.Play("door");
        // Input stays locked here. DoorOpenAnimaFinish hides the door, and its coroutine moves to
        // 化粧室 before unlocking.
        door_anima.Play("open");

    }
    /// <summary>
    /// ドア開け終わったアニメーションイベント
    /// </summary>
    public void DoorOpenAnimaFinish()
    {
        bg_door.IsRender = false;
        StartCoroutine(IDoorOpenAnimaFinish());
    }
    /// <summary>
    /// ドア開けるアニメーション終わったあとの処理
    /// </summary>
    private IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("化粧室", "化粧室");

        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }
    #endregion

    #region Bg03機械イベント

    /// <summary>
    /// 双眼鏡ゲットイベント
    /// </summary>
    public void OnGetBinoculars()
    {
        // Deactivating the binoculars also switches the text that OnWindow shows.
        item.binoculars.IsActive = false;
        GetItem.ItemGet("item_6_binoculars", "双眼鏡", true);
        GetUpScreen.Show("双眼鏡");
        TextWindowShow_Stage("双眼鏡ゲット");
    }
    /// <summary>
    /// カバーネジ開ける
    /// </summary>
    public void OnUseDirver(int index)
    {
        if (GetItem.SelectedItem != "ドライバー")
        {
            TextWindowShow_Stage("開けてみよう");
        }else{
            EventLock(true, true);
            int screwcnt = 0;
            // Counts every screw whose collider is off. When the count reaches exactly two,
            // st6_screw is set. With two screws, the first tap gives 1 and the second gives 2. The
            // index also names the animation state, so screw 0 plays state "0".
            cover_screws[index].IsColl = false;

            for(int i = 0;i < cover_screws.Count;i ++){
                if(!cover_screws[i].IsColl)screwcnt ++;
            }
            if(screwcnt == 2){
                Session.SetBool("st6_screw",true);
            }
            screw_anima.Play(index.ToString());
        }
    }
    /// <summary>
    /// ネジ開け終わったアニメーション終わったイベント
    /// </summary>
    public void ScrewAnimaFinish(){
        // Hides every removed screw, including ones removed earlier.
        for(int i = 0;i < cover_screws.Count;i ++){
            if(!cover_screws[i].IsColl){
                cover_screws[i].IsRender = false;
            }
        }
        StartCoroutine(IScrewAnimaFinish());
    }
    /// <summary>
    /// ネジ開け終わったアニマション終わってからの処理
    /// </summary>
    private IEnumerator IScrewAnimaFinish()
    {
        // Without st6_screw, input is simply unlocked. Otherwise the screwdriver is used up, the
        // cover is deactivated and the text is shown before unlocking.
        if (!Session.GetBool("st6_screw"))
        {
            yield return null;
            EventLock(false, true);
        }
        else
        {
            GetItem.ItemUsed("ドライバー");
            GetUpScreen.RemoveUpObj("ドライバー");
            yield return CoroutineCommon.Wait(0.5f);
            cover.IsActive = false;
            yield return CoroutineCommon.Wait(0.5f);
            yield return TextWindowEventShow_Stage("ネジ開けた後");
            yield return null;
            EventLock(false, true);
        }
    }

    #endregion

    #region Bg03窓のイベント

    /// <summary>
    /// 窓
    /// </summary>
    public void OnWindow()
    {
        if (GetItem.SelectedItem != "双眼鏡")
        {
            // IsActive still true means the binoculars haven't been picked up yet.
            if (item.binoculars.IsActive)
            {
                TextWindowShow_Stage("寝室の窓");
            }
            else
            {
                TextWindowShow_Stage("双眼鏡ゲット後");
            }
        }
        else
        {
            stagebehavior.OnBgUpShow("寝室の窓");
            stagebehavior.OnceStageSerif("st6_window","双眼鏡使用");
        }
    }
    /// <summary>
    /// オイルゲット
    /// </summary>
    public void OnGetOil()
    {
        // Hides every oil object, so no copy can be picked up twice.
        for(int i = 0;i < item.oils.Count; i ++){
            item.oils[i].IsActive = false;
        }
        GetItem.ItemGet("item_6_oil","オイル",true);
        GetUpScreen.Show("オイル");
        TextWindowShow_Stage("オイルゲット");
    }
    /// <summary>
    /// コットンをゲット
    /// </summary>
    public void OnGetCotton()
    {
        item.cotton.IsActive = false;
        GetItem.ItemGet("item_6_cotton_1","コットン",true);
        GetUpScreen.Show("コットン");
        TextWindowShow_Stage("コットンゲット");
    }
    /// <summary>
    /// オイルコットン作る
    /// </summary>
    public void OnOiltoCotton()
    {
        //アイテムチェック
        bool isget1 = GetUpScreen.GetUpObjTag == "オイル" && GetItem.SelectedItem == "コットン";
        // Either order works. For example, with オイル in the close-up and コットン selected, isget1 is
        // true.
        bool isget2 = GetUpScreen.GetUpObjTag == "コットン" && GetItem.SelectedItem == "オイル";

        if (isget1 || isget2)
        {
            // st6_oilget changes the mirror's hint text in OnUseOilCotton.
            Session.SetBool("st6_oilget",true);
            GetItem.ItemUsed("オイル","コットン");
            GetItem.ItemGet("item_6_cotton_2","オイルコットン",true);
            GetUpScreen.Show("オイルコットン");
            GetUpScreen.RemoveUpObj("オイル", "コットン");
            TextWindowShow_Stage("オイルコットンゲット");
        }
    }
    /// <summary>
    /// オイルコットン使用イベント
    /// </summary>
    public void OnUseOilCotton()
    {
        // A disabled mirror renderer marks the mirror as cleaned, so this check comes before the
        // item checks.
        if (bg_mirror.enabled == false)
        {
            TextWindowShow_Stage("化粧室の鏡綺麗");
            return;     
        }
        if (GetItem.SelectedItem != "オイルコットン")
        {
            if (!Session.GetBool("st6_oilget"))
            {
                TextWindowShow_Common("化粧室の鏡");
            }
            else
            {
                TextWindowShow_Stage("オイルコットンゲット");
            }
        }
        else
        {   
            EventLock(true, true);
            AudioController.Play("st_6_huku");
            // Input stays locked until MirrorAnimaFinish uses up the cotton and its coroutine
            // unlocks.
            mirror_anima.Play("1_0");
        }
    }
    public void MirrorAnimaFinish()
    {
        GetItem.ItemUsed("オイルコットン");
        GetUpScreen.RemoveUpObj("オイルコットン");
        // Disabling the renderer is the only record that the mirror has been cleaned.
        bg_mirror.enabled=false;
        StartCoroutine(IMirrorAnimaFinish());
    }
    private IEnumerator IMirrorAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return TextWindowEventShow_Stage("化粧室の鏡綺麗");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }
    #endregion

    #region 口紅
    public void OnLipstick()
    {
        // One-shot guard under its own Session key.
        if(Session.GetBool("s6_lipstick"))return;
        Session.SetBool("s6_lipstick",true);
        EventLock(true, true);
        lipstick_anima.Play("moveup");
    }
    public void LipstickAnimaFinish()
    {
        StartCoroutine(ILipstickAnimaFinish());
    }
    /// <summary>
    /// アニメーション終わってからの処理
    /// </summary>
    private IEnumerator ILipstickAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return TextWindowEventShow_Stage("口紅動かした後");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    #endregion



    #region 本棚ロック

    /// <summary>
    /// 本棚ロックの確認
    /// </summary>
    /// <param name="value">Value.</param>
    private void ShelfLockCheck(string value){
        // The entered string must match shelflock_answer exactly. Any other value does nothing
        // here.
        if(value == shelflock_answer){
            shelf_lock.IsAnswer = true;
            EventLock(true, true);
            StartCoroutine(IOpenShelf());
        }
    }
    /// <summary>
    /// テンキー開ける
    /// </summary>
    private IEnumerator IOpenShelf()
    {
        yield return CoroutineCommon.Wait(0.5f);
        var audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();
        OnBgUpClose();

        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        AudioController.Play("shelf");
        // Swaps the closed shelf (index 0) for the open one (index 1), so the list needs at least
        // two entries.
        shelfs[0].IsActive = false;
        shelfs[1].IsActive = true;
        yield return CoroutineCommon.Wait(1f);

        OnBgUpClose();

        EventLock(ToolBarType.All, true);
        // The clear sequence continues from Sparkle's end callback, not from this coroutine.
        Sparkle.OnEffectEnd += () => {
            StartCoroutine(ISparkleEnd());
        };
        Sparkle.Play();
    }
    /// <summary>
    /// スパークル終わったあとの処理
    /// </summary>
    private IEnumerator ISparkleEnd()
    {
        EventLock(ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);
        // Hides the effect before IClear begins the clear sequence.
        Sparkle.IsActive = false;
        yield return IClear();
    }
    #endregion

}
