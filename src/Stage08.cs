/*
 * Runs one escape stage: setup, the opening sequence, each puzzle handler, the unlock that clears
 * the stage, and the ending. Public On methods start each action, and the AnimaFinish methods
 * carry it on. Most steps lock input with EventLock, play a sound or animation, then run a
 * coroutine that shows dialogue and unlocks one frame later. Progress lives in Session flags:
 * st8_magnet_get for the magnet string, st8_dooropen for the safe, and st8_clear for the exit.
 * Held items are tracked through GetItem by name, and the chain ends by loading the Result scene.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EscapeSystem;

public class Stage08 : BaseGameManager
{
    [SerializeField]
    private Item item;

    /// <summary>
    /// Found among this object's children in IInit, so every step that calls it depends on IInit
    /// having run.
    /// </summary>
    private StageBehavior stagebehavior;

    /// 磁石付き糸
    [SerializeField]
    private SpriteRenderer eraser_open;

    /// ホワイトボード
    [SerializeField]
    private BgObjEvent whitebord;

    /// ホワイトボードの穴
    [SerializeField]
    private BgObjEvent whitebord_hole;

    /// くす玉
    [SerializeField]
    private Animator kusudama_anima;
    /// くす玉オブジェクト List[0]くす玉 List[1]壊れかけ右半分
    [Malee.Reorderable]
    [SerializeField]
    private StageExtension.BgObjEventList kusudamas;
    /// 出てきたキャンディ
    [Malee.Reorderable]
    [SerializeField]
    private StageExtension.BgObjEventList candys;
    /// 机の下の敷物
    [SerializeField]
    private BgObjEvent carpet;

    /// 金庫扉が開くアニメ
    [SerializeField]
    private Animator door_anima;

    /// 机のTextLock
    [SerializeField]
    private Text3DLock desk_lock;

    /// 散らかったアメ玉
    [Malee.Reorderable]
    [SerializeField]
    private StageExtension.BgObjEventList bg_candys;

    /// 机の中にあるアメ玉
    [Malee.Reorderable]
    [SerializeField]
    private StageExtension.SpriteRenderList bg_snalldesks;

    /// 机
    [Malee.Reorderable]
    [SerializeField]
    private StageExtension.BgObjEventList desks;

    /// ホワイトボードの穴
    [SerializeField]
    private BgObjEvent bord_hole;

    /// 「えろ」看板
    [SerializeField]
    private SpriteRenderer bg_whitebord_moji;

    /// 金庫の隠し扉を開ける
    [SerializeField]
    private BgObjEvent cleardoor;


    /// EDソフ化
    [SerializeField]
    private SpriteRenderer result;

    /// EDアニメーター
    [SerializeField]
    private Animator ed_anima;

    /// ED文字アニメ
    [SerializeField]
    private Animator edmoji_anima;

    // アイテムリスト
    [System.Serializable]
    public class Item
    {
        /// 金庫の鍵
        public SpriteRenderer key;
        /// 双眼鏡
        public BgObjEvent binoculars;
        /// イレイザー
        public BgObjEvent eraser;
        /// おもちゃの剣 List[] 0,１見ている方向、１，２見てない方向
        [Malee.Reorderable]
        public StageExtension.BgObjEventList swords;
    }

    // 机の数字鍵の答え
    private string desklock_answer = "1301";

    protected override IEnumerator IInit()
    {
        yield return base.IInit();


        BgMove("バスルーム", "バスルーム");

        GetToolBar.SetLocation();

        stagebehavior = this.gameObject.GetComponentInChildren<StageBehavior>();

        stagebehavior.Init(this);

        // With a positive fadetime and clearanima set, the clear screen is prepared to fade before
        // EventStart. IClear makes the same choice when it starts the clear.
        if (fadetime > 0f && clearanima)
        {
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }
        // IClean waits on IDustClean and then one frame before invoking the callback passed to it.
        GetClear.OnShow += IClean;

        OnBgShowEvent += (string bgtag) => {

            OnBgShow(bgtag);
        };

        OnBgCloseEvent += (string bgtag) => {

            OnBgClose(bgtag);
        };

        // Every code entered on the desk lock is routed to DeskLockCheck.
        desk_lock.OnCheck += DeskLockCheck;
    }

    /// <summary>
    /// Opening sequence: keeps every toolbar locked, starts the music, shows the shelf close-up and
    /// the opening dialogue, then hands the player the eraser.
    /// </summary>
    protected override IEnumerator IFadeEnd()
    {
        EventLock(UI.ToolBarType.All, true);
        yield return base.IFadeEnd();
        AudioController.PlayMusic("bgm");
        yield return CoroutineCommon.Wait(2f);

        // 棚切りわかえ
        stagebehavior.OnBg07_ShelfSwitch();

        // 棚アップ
        stagebehavior.OnBgUpShow("バスルームの棚", false);

        // The lock is set again around each dialogue so input stays blocked until the final
        // release.
        EventLock(UI.ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("ステージ開始時");

        EventLock(UI.ToolBarType.All, true);

        item.eraser.IsActive = false;            //　ゲット前はアイテムを無効にしている

        OnBgUpClose();
        GetItem.ItemGet("item_8_eraser", "イレイザー");
        GetUpScreen.Show("イレイザー");

        EventLock(UI.ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("イレイザーゲット");


        EventLock(UI.ToolBarType.All, true);
        yield return null;                  // ボタンのロックを解除
        EventLock(UI.ToolBarType.All, false);
    }

    IEnumerator IClean(System.Action action)
    {
        yield return IDustClean();

        yield return null;

        if (action != null) action();
    }

    /// <summary>
    /// Closes every close-up and shows the clear dialogue. It hides the banner only when an
    /// AdManager instance exists, stops the BGM, then starts the clear effect either faded or
    /// directly, as chosen in IInit.
    /// </summary>
    IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AllBgUpClose();

        GetUpScreen.AllClose(false);
        EventLock(UI.ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("クリア");
        EventLock(UI.ToolBarType.All, true);

        if (AdManager.Instance != null) AdManager.Instance.BannerHide();

        stagebehavior.BGMStop();

        yield return null;
        // クリア演出開始
        if (fadetime > 0f && clearanima)        GetClear.FadeStart();
        else                                    GetClear.EventStart();
    }

    void OnBgShow(string bgtag)
    {

    }

    void OnBgClose(string bgtag)
    {

    }

    private void SetItemUpSerif()
    {

    }

    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();
    }

    /// <summary>
    /// イレイザー,磁石付き糸
    /// </summary>
    public void OnEraser()
    {
        // The flag is set before the coroutine starts, so repeated calls give the magnet string
        // only once.
        if (!Session.GetBool("st8_magnet_get"))
        {
            Session.SetBool("st8_magnet_get", true);
            EventLock(true, true);
            StartCoroutine(IGetMagnet());
        }
    }

    IEnumerator IGetMagnet()
    {
        eraser_open.enabled = true;
        yield return CoroutineCommon.Wait(0.5f);

        // The eraser is consumed only once both of its uses are done. A whiteboard whose collider
        // is off means OnUseEraser has already run, so taking the magnet here is its last use.
        if (!whitebord.IsColl) GetItem.ItemUsed("イレイザー");
        GetItem.ItemGet("item_8_magnet", "磁石付き糸");
        GetUpScreen.Show("磁石付き糸");
        GetUpScreen.RemoveUpObj("イレイザー");

        EventLock(true, true);
        yield return TextWindowEventShow_Stage("磁石付き糸ゲット");

        EventLock(true, true);
        eraser_open.enabled = false;

        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// イレイザー使用
    /// </summary>
    public void OnUseEraser()
    {
        // Without the eraser selected, only a hint is shown. Turning off the whiteboard collider
        // blocks a second use and signals to IGetMagnet and WhiteBordAnimaFinish that the board is
        // done.
        if (GetItem.SelectedItem != "イレイザー")
        {
            TextWindowShow_Stage("イレイザーゲット後");
            return;
        }

        EventLock(true,true);
        whitebord.IsColl = false;
        AudioController.Play("st_6_huku");
        whitebord.AnimaPlay("1_0");
    }

    public void WhiteBordAnimaFinish()
    {
        bg_whitebord_moji.enabled = false;

        bord_hole.IsActive = true;
        whitebord_hole.IsColl = true;

        // This mirrors IGetMagnet: if the magnet is already taken, this was the eraser's last use.
        // Otherwise ItemUsedToFrame is called instead, and the eraser stays for the magnet.
        if (Session.GetBool("st8_magnet_get"))
        {
            GetItem.ItemUsed("イレイザー");
            GetUpScreen.RemoveUpObj("イレイザー");
        }else
            GetItem.ItemUsedToFrame("イレイザー");

        StartCoroutine(IWhiteBordAnimaFinish());
    }

    IEnumerator IWhiteBordAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return TextWindowEventShow_Stage("イレイザー使用後");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// The magnet string is spent as soon as it is used here. The key is only handed out in
    /// IWhiteBordHoleAnimaFinish.
    /// </summary>
    public void OnWhiteBordHole()
    {
        if (GetItem.SelectedItem != "磁石付き糸")
        {
            TextWindowShow_Stage("ホワイトボードの穴");
            return;
        }

        GetItem.ItemUsed("磁石付き糸");
        GetUpScreen.RemoveUpObj("磁石付き糸");

        EventLock(true, true);
        whitebord_hole.AnimaPlay("move");
    }

    public void WhiteBordHoleAnimaFinish()
    {
        StartCoroutine(IWhiteBordHoleAnimaFinish());
    }

    IEnumerator IWhiteBordHoleAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);

        whitebord_hole.IsActive = false;


        GetItem.ItemGet("item_common_key_4", "鍵");
        GetUpScreen.Show("鍵");

        yield return TextWindowEventShow_Stage("磁石付き糸使用後");

        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// 双眼鏡ゲット
    /// </summary>
    public void OnGetBinoculars()
    {
        // Hiding the pickup also marks it as taken for OnUseBinoculars.
        item.binoculars.IsActive = false;

        GetItem.ItemGet("item_6_binoculars", "双眼鏡");
        GetUpScreen.Show("双眼鏡");
        TextWindowShow_Stage("双眼鏡ゲット");
    }


    /// <summary>
    /// 双眼鏡使用
    /// </summary>
    public void OnUseBinoculars()
    {
        // Without the binoculars selected, the hint depends on whether the pickup is still active,
        // which means it has not yet been found.
        if (GetItem.SelectedItem != "双眼鏡")
        {
            if (item.binoculars.IsActive)
            {
                TextWindowShow_Stage("双眼鏡がない");
                return;
            }
            else
            {
                TextWindowShow_Stage("双眼鏡ゲット後");
                return;
            }
        }

        stagebehavior.OnBgUpShow("書斎の窓拡大");

        stagebehavior.OnceStageSerif("st8_window_zoom", "双眼鏡使用後");
    }


    /// <summary>
    /// おもちゃの剣ゲット
    /// </summary>
    public void OnGetSword()
    {
        // Every sword sprite is hidden, and OnUseSword reads swords[0] to tell whether the sword
        // was taken.
        for (int i = 0; i < item.swords.Count; i++)
            item.swords[i].IsActive = false;
        
        GetItem.ItemGet("item_8_sword", "おもちゃの剣");
        GetUpScreen.Show("おもちゃの剣");
        TextWindowShow_Stage("おもちゃの剣ゲット");
    }


    /// <summary>
    /// おもちゃの剣使用
    /// </summary>
    public void OnUseSword()
    {
        if (GetItem.SelectedItem != "おもちゃの剣")
        {
            if (item.swords[0].IsActive)
            {
                TextWindowShow_Stage("おもちゃの剣がない");
                return;
            }
            else
            {
                TextWindowShow_Stage("おもちゃの剣ゲット後");
                return;
            }
        }

        // The sword is consumed before the open animation plays on kusudama_anima, and
        // KusudamaAnimaFinish continues from there.
        GetItem.ItemUsed("おもちゃの剣");
        GetUpScreen.RemoveUpObj("おもちゃの剣");

        EventLock(true, true);
        AudioController.Play("st_8_kusudama");
        kusudama_anima.Play("open");

    }

    public void KusudamaAnimaFinish()
    {
        for (int j = 0; j < bg_candys.Count; j++)
            bg_candys[j].IsActive = true;

        // Disabling the animator stops it driving the sprites once the scattered candies are
        // shown.
        kusudama_anima.enabled = false;

        // アニメ終了
        StartCoroutine(IKusudamaAnimaFinish());
    }

    IEnumerator IKusudamaAnimaFinish()
    {
        yield return TextWindowEventShow_Stage("くす玉割れる");

        EventLock(true, true);
        // The intact object is swapped for the broken one only after the dialogue.
        kusudamas[0].IsActive = false;
        kusudamas[1].IsActive = true;

        yield return null;
        EventLock(false, true);
    }
    #region OnCandy()出てきたキャンディ～
    /// <summary>
    /// 出てきたキャンディ
    /// </summary>
    /// <param name="index"></param>
    public void OnCandy(int index)
    {
        // A candy that is already active returns at once, so each candy moves only once. For
        // example, OnCandy(2) hides the parent renderer of candys[2] and copies its sprite into
        // bg_snalldesks[2]. Both lists need an entry at that index.
        if(candys[index].IsActive)  return;
        
        candys[index].Parent.GetComponent<SpriteRenderer>().enabled = false;

        bg_snalldesks[index].sprite = candys[index].GetSpriteRenderer.sprite;
        candys[index].IsActive = true;
    }
    #endregion


    public void OnDoor()
    {
    }


    /// <summary>
    /// 鍵使用
    /// </summary>
    public void OnUseKey()
    {
        // Any other selection plays a closed-door sound and a hint.
        if (GetItem.SelectedItem != "鍵")
        {
            AudioController.Play("door_close");
            TextWindowShow_Common("開かない");
            return;
        }

        // 金庫の扉開ける
        Session.SetBool("st8_dooropen", true);

        GetItem.ItemUsed("鍵");
        GetUpScreen.RemoveUpObj("鍵");

        EventLock(true, true);

        StartCoroutine(IDoorOpen());
    }

    /// <summary>
    /// Waits out the whole unlock sound using its clipLength, then the input dialogue, then opens
    /// the door. DoorOpenAnimaFinish moves on to the 書斎 background.
    /// </summary>
    IEnumerator IDoorOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);

        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);

        yield return stagebehavior.IInputSerif();

        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        AudioController.Play("door");
        door_anima.Play("open");
    }


    public void DoorOpenAnimaFinish()
    {
        StartCoroutine(IDoorOpenAnimaFinish());
    }

    IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("書斎", "書斎");

        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    private void DeskLockCheck(string value)
    {
        // Only an exact string match with desklock_answer counts, and wrong codes do nothing here.
        // IsAnswer is set on the lock before the coroutine starts.
        if (value == desklock_answer)
        {
            EventLock(true, true);
            desk_lock.IsAnswer = true;
            StartCoroutine(IOpenShelf());
        }
    }

    IEnumerator IOpenShelf()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();

        OnBgUpClose();

        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        AudioController.Play("drawer");
        // desks[1] replaces desks[0] as the drawer sound plays.
        desks[0].IsActive   = false;
        desks[1].IsActive   = true;

        yield return CoroutineCommon.Wait(1f);

        OnBgUpClose();

        EventLock(UI.ToolBarType.All, true);
        // The handler is subscribed before Sparkle.Play so it catches the effect's end. It sets
        // IsCleared, hides the banner if an ad manager exists, and moves on to ISparkleEnd.
        Sparkle.OnEffectEnd += () =>
        {
            IsCleared = true;

            if (AdManager.Instance != null) AdManager.Instance.BannerHide();

            StartCoroutine(ISparkleEnd());
        };

        Sparkle.Play();
    }

    IEnumerator ISparkleEnd()
    {
        // OnClear checks st8_clear to decide whether the exit opens. After the dialogue, the
        // bottom toolbar and input events return, and cleardoor moves to the Event2D layer.
        Session.SetBool("st8_clear", true);

        EventLock(UI.ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);

        Sparkle.IsActive = false;
        yield return TextWindowEventShow_Stage("クリア");

        GetToolBar.IsToolBarActive(UI.ToolBarType.Bottom, true);
        GetToolBar.IsToolBarCollActive(UI.ToolBarType.Bottom, true);
        InputEventTrigger.IsEvent = true;

        cleardoor.CacheGameObject.layer = LayerMask.NameToLayer("Event2D");
    }

    public void OnClear()
    {
        // Before st8_clear is set, only a hint shows. Otherwise it activates the ending animator,
        // prepares the clear data, locks input and turns the door's collider off before the door
        // animation plays.
        if (Session.GetBool("st8_clear"))
        {
            ed_anima.gameObject.SetActive(true);
            GetClear.SetData();

            EventLock(UI.ToolBarType.All, true);
            cleardoor.IsColl = false;
            AudioController.Play("door");
            cleardoor.AnimaPlay("1_0");
        }
        else
        {
            TextWindowShow_Common("出れない");
        }
    }

    public void ClearDoorAnimaFinish()
    {
        cleardoor.IsRender = false;
        StartCoroutine(IClearDoorAnimaFinish());
    }

    /// <summary>
    /// Ending chain: after a fade, the callback shows the result image and plays the ed sound. The
    /// ed dialogue follows, and three seconds later ed_anima plays 0_1, which leads on to
    /// EDAnimaFinish.
    /// </summary>
    IEnumerator IClearDoorAnimaFinish()
    {
        yield return CoroutineCommon.Wait(1f);

        yield return CameraFade.Trans(2f,1f, () =>
        {
            result.enabled = true;
            AudioController.Play("ed");
        });

        yield return CoroutineCommon.Wait(1f);

        yield return TextWindowEventShow("ed", "ステージ開始時");

        GetTextWindow.IsActive = false;
        EventLock(UI.ToolBarType.All, true);

        yield return CoroutineCommon.Wait(3f);
        ed_anima.Play("0_1");
    }

    public void EDAnimaFinish()
    {
        StartCoroutine(IEDAnimaFinish());
    }

    /// <summary>
    /// Fades out the music and the ed sound over one second, shows the second ed dialogue, then
    /// starts the text animation that leads on to EDMojiAnimaFinish.
    /// </summary>
    IEnumerator IEDAnimaFinish()
    {
        AudioController.StopMusic(1f);
        AudioController.Stop("ed",1f);

        yield return CoroutineCommon.Wait(1f);

        yield return TextWindowEventShow("ed", "ステージ開始時2");

        GetTextWindow.IsActive = false;
        EventLock(UI.ToolBarType.All, true);

        yield return CoroutineCommon.Wait(1f);
        edmoji_anima.Play("0_1");
    }

    public void EDMojiAnimaFinish(bool isfirst)
    {
        StartCoroutine(IEDMojiAnimaFinish(isfirst));
    }

    /// <summary>
    /// When isfirst is true, it waits 2 s and plays 1_0 on the text animator. When false, it waits
    /// one frame and fades to the Result scene.
    /// </summary>
    IEnumerator IEDMojiAnimaFinish(bool isfirst)
    {
        if (isfirst)
        {
            yield return CoroutineCommon.Wait(2f);
            edmoji_anima.Play("1_0");
        }
        else
        {
            yield return null;
            CameraFade.Trans(1f, "Result", 1f);
        }
    }
}
