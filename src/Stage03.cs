/*
 * Runs the next escape stage, which starts in the bedroom with the right shelf already open.
 * IFadeEnd hands over a new key, which opens the bedroom door and leads to the closet. The broom
 * serves two puzzles, the spider web and the box. Two Session flags record which of the two came
 * first, so the broom is used up only on its second use. Clearing the web gives the butterfly,
 * which opens the center shelf, and the spoon eats the pudding. Entering the six-value box code
 * swaps the box images and starts the sparkle effect and then IClear, as in the previous stage.
 */
using UnityEngine;
using EscapeSystem;
using StageExtension;
using UI;
using System.Collections;
using System;
using System.Collections.Generic;
using MyExtention;
using Malee;

/// <summary>
/// Supplies the stage-specific init, the opening, the arrow-button check and the handlers for each
/// puzzle.
/// </summary>
public class Stage03 : BaseGameManager
{
    [System.Serializable]
    public class Item
    {
        public BgObjEvent key;
        public BgObjEvent broom;
        public BgObjEvent spoon;
        public BgObjEvent box;
    }

    [SerializeField]
    Item item;//アイテム

    StageBehavior stagebehavior;//ステージで共通の処理は親メソッドに

    //ステージ独自の処理はここから

    //箒で蜘蛛の巣を取るギミック
    [SerializeField]
    GameObject bgspiderweb;//蜘蛛の巣の背景

    [SerializeField]
    BgObjEvent spiderweb;//蜘蛛の巣のアニメーション以外のオブジェクト

    /// <summary>
    /// This Animator is not serialized. IInit fetches it from the spider web's GameObject, so
    /// OnSpiderweb depends on IInit having run.
    /// </summary>
    Animator spiderweb_anima;//蜘蛛の巣のアニメーション




    [SerializeField]
    Animator door_anima;//寝室の扉アニメ

    [SerializeField]
    BgObjEvent door;//寝室の扉非アクティブ用

    [SerializeField]
    BgObjEvent butterfly;//蜘蛛の巣にくっついてる蝶の絵

    [SerializeField]
    CountLock box_lock;//箱のロック
    /// <summary>
    /// BoxLockCheck compares the box lock's input to this list once the input has six or more
    /// values.
    /// </summary>
    List<int> boxlock_answer;//箱のロック答え

    [Reorderable]
    [SerializeField]
    UpObjEventList boxs;//箱の画像とかそういうの

    [SerializeField]
    SpriteRenderer bgup_pudding;//プリンの背景(開かれてないときのプリンの画像)

    [SerializeField]
    BgObjEvent pudding;//プリンのオブジェクト

    [Reorderable]
    [SerializeField]
    private GameObjectList pudding_masks;//見えなくしたいEtiMaskUI

    [SerializeField]
    SpriteRenderer bg_butterfly;//蝶の背景(床に置くやつ)

    public Stage03()
    {
        boxlock_answer = new List<int> { 5, 0, 4, 1, 3, 2 };
    }

    /// <summary>
    /// Base init runs first, then the view moves to the bedroom and StageBehavior is set up for
    /// this manager. The fade and clear hookup works the same way as in the previous stage.
    /// </summary>
    protected override IEnumerator IInit()
    {
        yield return base.IInit();
        BgMove("寝室", "寝室");
        GetToolBar.SetLocation();//カーソルの当たり判定を動かす

        //それぞれの機能を初期化
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
        stagebehavior.Init(this);


        //フェードを使うならフェード初期化
        if (fadetime > 0 && clearanima)
        {
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }
        GetClear.OnShow += IClean;

        //背景関係のスクリプトは親メソッドからも使えるように共通化
        OnBgShowEvent += (bgtag) => OnBgShow(bgtag);
        OnBgCloseEvent += (bgtag) => OnBgClose(bgtag);

        spiderweb_anima = spiderweb.GetComponent<Animator>();

        box_lock.OnCheck += BoxLockCheck;
        // Here the box lock calls Init through the close event of its own close-up, not through a
        // tag in OnBgClose, which is why OnBgClose has no lock case.
        box_lock.GetComponent<UpObj>().SetCloseEvent(() => {
            box_lock.Init();
        });//ステージのみ別途処理
    }

    /// <summary>
    /// Opening: the right bedroom shelf is shown open without animation, the new key is handed
    /// over, and the event lock is released one frame after the last text.
    /// </summary>
    protected override IEnumerator IFadeEnd()
    {
        EventLock(ToolBarType.All, true);
        yield return base.IFadeEnd();
        AudioController.PlayMusic("bgm");
        yield return CoroutineCommon.Wait(2);

        stagebehavior.OnBg2_RightShelfSwitch(false);
        stagebehavior.OnBgUpShow("寝室の右棚", false);
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("ステージ開始時");

        EventLock(ToolBarType.All, true);
        // The key object is hidden in the room when the key is added to the inventory.
        item.key.IsActive = false;
        GetItem.ItemGet("item_common_key_2", "鍵");
        GetUpScreen.Show("鍵");
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("鍵ゲット後");

        EventLock(ToolBarType.All, true);
        yield return null;
        EventLock(ToolBarType.All, false);
    }

    IEnumerator IClean(Action action)
    {
        yield return IDustClean();

        yield return null;
        if (action != null) { action(); }
    }

    /// <summary>
    /// Ending sequence, identical to the previous stage: close all views, show the clear text, hide
    /// the banner if present, stop the BGM, then start the clear screen with or without a fade.
    /// </summary>
    IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("クリア");
        EventLock(ToolBarType.All, true);
        if (AdManager.Instance != null)
        {
            AdManager.Instance.BannerHide();
        }
        stagebehavior.BGMStop();
        yield return null;
        if (fadetime > 0 && clearanima)
        {
            GetClear.FadeStart();
        }
        else
        {
            GetClear.EventStart();
        }
    }

    void OnBgShow(string bgtag)//背景が開いたらやりたいこと
    {
        switch(bgtag)
        {
            default:
                break;
        }
    }

    void OnBgClose(string bgtag)//背景が閉じたらやりたいこと
    {
        switch (bgtag)
        {

            default:
                break;
        }
    }

    void SetItemUpSerif()//検索に引っかかるように取得したアイテム名とそのアイテムでできる操作をまとめる
    {
    }

    protected override void MoveButtonSwitch()
    {
        stagebehavior.ArrowButtonCheck();//左右ボタンの操作

    }

    #region ドア

    /// <summary>
    /// Until "st3_dooropen" is set, the door opens its close-up. After that, StageBehavior handles
    /// the open door.
    /// </summary>
    public void OnDoor()
    {
        if (!Session.GetBool("st3_dooropen"))
        {
            stagebehavior.OnBgUpShow("寝室のドア");
        }
        else
        {
            stagebehavior.OnBg02_Door();
        }
    }

    /// <summary>
    /// There are three cases: the key is held and gets used, no key and the door is still locked,
    /// or the door is already open and the tap acts as a normal door tap.
    /// </summary>
    public void OnUseKey()//寝室の扉に鍵を使う
    {
        if (Session.GetBool("鍵"))
        {
            Session.SetBool("st3_dooropen", true);
            GetItem.ItemUsed("鍵");
            GetUpScreen.RemoveUpObj("鍵");
            EventLock(true, true);
            StartCoroutine(IDoorOpen());
        }
        else if (!Session.GetBool("st3_dooropen"))
        {
            AudioController.Play("door_close");
            TextWindowShow_Common("開かない");
        }
        else
        {
            stagebehavior.OnBg02_Door();
        }
    }

    /// <summary>
    /// Ends with the "open" animation playing and input still locked. DoorOpenAnimaFinish continues
    /// from there.
    /// </summary>
    IEnumerator IDoorOpen()//寝室の扉が開く
    {
        yield return CoroutineCommon.Wait(0.5f);
        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();//入力音が開け終わるまで待機
        EventLock(true, true);
        AudioController.Play("door");
        door_anima.Play("open");
    }

    public void DoorOpenAnimaFinish()
    {
        // The door object is hidden before the move, so the opened doorway is no longer drawn as a
        // closed door.
        door.IsRender = false;
        StartCoroutine(IDoorOpenAnimaFinish());
    }

    /// <summary>
    /// Moves to the closet and releases the event lock one frame later.
    /// </summary>
    IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("クローゼット", "クローゼット");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    #endregion

    #region 空いた穴

    public void OnGetBroom()//箒ゲット
    {
        item.broom.IsActive = false;
        GetItem.ItemGet("item_3_broom", "箒");
        GetUpScreen.Show("箒");
        TextWindowShow_Stage("箒ゲット");
    }

    public void OnSpiderweb()//空いた穴使ったら
    {
        // Once the web is gone, its object is inactive and taps are ignored.
        if (!spiderweb.IsActive)
        {
            return;
        }

        if (GetItem.SelectedItem != "箒")
        {
            TextWindowShow_Stage("蜘蛛の巣");
        }
        else
        {
            // Broom rule: if the box was done first ("st3_broom2" set), this second use consumes
            // the broom. Otherwise "st3_broom1" is recorded and the broom stays. Example: web then
            // box sets broom1 here, and then OnBox consumes the broom.
            if (Session.GetBool("st3_broom2"))
            {
                GetItem.ItemUsed("箒");
                GetUpScreen.RemoveUpObj("箒");
            }
            else
            {
                Session.SetBool("st3_broom1", true);
            }
            EventLock(true, true);
            spiderweb_anima.Play("1_0");
        }
    }

    #endregion 

    //蜘蛛の巣をとるアニメーションおわったら
    public void SpriderwebFinish()
    {
        // Disabling the web makes OnSpiderweb ignore taps, and the web background is hidden along
        // with it.
        spiderweb.IsActive = false;
        bgspiderweb.SetActive(false);
        StartCoroutine(ISpriderwebFinish());

    }

    /// <summary>
    /// After the broom text, the butterfly from the web goes into the inventory, and the event lock
    /// is released one frame after the last text.
    /// </summary>
    IEnumerator ISpriderwebFinish()
    {
        yield return TextWindowShow_Stage("箒使用後");
        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        GetItem.ItemGet("item_3_butterfly", "蝶");
        GetUpScreen.Show("蝶");
        EventLock(true, true);
        yield return TextWindowShow_Stage("蝶ゲット");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    #region 蝶

    public void OnUseButterfly()//蝶使ったら
    {
        // An active butterfly means the painting is already complete, so taps only toggle the
        // center shelf.
        if (butterfly.IsActive)//切り替え
        {
            stagebehavior.OnBg03_CenterShelfSwitch();
            return;
        }
        else if (GetItem.SelectedItem != "蝶")
        {
            AudioController.Play("door_close");
            TextWindowShow_Common("開かない");
        }
        else
        {
            GetItem.ItemUsed("蝶");
            GetUpScreen.RemoveUpObj("蝶");
            EventLock(true, true);
            StartCoroutine(IUseButterfly());
        }
    }

    /// <summary>
    /// Shows the floor butterfly, marks the painting complete, plays the unlock sound and waits for
    /// it, then opens the center shelf before releasing the lock.
    /// </summary>
    IEnumerator IUseButterfly()
    {
        yield return CoroutineCommon.Wait(0.5f);
        bg_butterfly.enabled = true;
        butterfly.IsActive = true;
        yield return CoroutineCommon.Wait(0.5f);
        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();//入力音が開け終わるまで待機
        EventLock(true, true);
        stagebehavior.OnBg03_CenterShelfSwitch();
        yield return null;
        EventLock(false, true);
    }

    #endregion 

    #region クローゼット

    public void OnGetSpoon()//スプーン取得
    {
        // The hidden spoon marks it as taken, which is the first check in OnPudding.
        item.spoon.IsActive = false;
        GetItem.ItemGet("item_3_spoon", "スプーン");
        GetUpScreen.Show("スプーン");
        TextWindowShow_Stage("スプーンゲット");
    }
    
    //プリンを食べる演出
    public void OnPudding()
    {
        // Without the spoon selected, the text follows progress: spoon still in the room gives the
        // common pudding text, spoon taken with the pudding still shown gives the stage hint, and
        // an eaten pudding gives the closet writing text.
        if (GetItem.SelectedItem != "スプーン")
        {
            if (item.spoon.IsActive)
            {
                TextWindowShow_Common("プリン");
            }
            else if (pudding.IsRender)
            {
                TextWindowShow_Stage("プリン");
            }
            else
            {
                TextWindowShow_Common("クローゼットの文字");
            }
        }
        else
        {
            GetItem.ItemUsed("スプーン");
            GetUpScreen.RemoveUpObj("スプーン");
            EventLock(true, true);
            StartCoroutine(IEatPudding());
        }
    }

    //プリンを食べる一連の演出
    IEnumerator IEatPudding()
    {
        // Hides the pudding sprite, the pudding object and every mask in pudding_masks between the
        // two texts, so the pudding stays gone afterwards.
        yield return TextWindowEventShow_Stage("プリン食べる");
        EventLock(true, true);
        bgup_pudding.enabled = false;
        pudding.IsRender = false;
        for (int i = 0; i < pudding_masks.Count; i++)
        {
            pudding_masks[i].SetActive(false);
        }
        yield return CoroutineCommon.Wait(0.5f);
        yield return TextWindowEventShow_Stage("プリン食べた後");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    /// <summary>
    /// The box can only be taken with the broom selected. This mirrors OnSpiderweb: if the web was
    /// cleared first ("st3_broom1" set), the broom is used up here. Otherwise "st3_broom2" is
    /// recorded.
    /// </summary>
    public void OnBox()//箱
    {
        if (GetItem.SelectedItem != "箒")
        {
            TextWindowShow_Common("取れない");
        }
        else
        {
            if (Session.GetBool("st3_broom1"))
            {
                GetItem.ItemUsed("箒");
                GetUpScreen.RemoveUpObj("箒");
            }
            else
            {
                Session.SetBool("st3_broom2", true);
            }
            item.box.IsActive = false;
            GetItem.ItemGet("item_3_box", "箱");
            GetUpScreen.Show("箱");
            TextWindowShow_Stage("箱ゲット");
        }
    }

    void BoxLockCheck(List<int> values)
    {
        if (GetTextWindow.IsActive)
        {
            GetTextWindow.OnClose_NoSound();
        }
        // Example: the input 5,0,4,1,3,2 matches and opens the box. Any other six values clear the
        // lock and trigger the failure response. Shorter input waits for more values.
        if (values.Count >= boxlock_answer.Count)
        {
            if (MyExtention.MyExtention.ListEqual(values, boxlock_answer))
            {
                EventLock(true, true);
                // Setting IsAnswer marks the box lock as solved once the correct code is entered.
                box_lock.IsAnswer = true;
                StartCoroutine(IBoxOpen());
            }
            else
            {
                box_lock.Clear();
                stagebehavior.InputFailed();
            }
        }
    }

    /// <summary>
    /// Waits for the unlock sound and IInputSerif, closes the close-up, swaps the closed box image
    /// for the open one, then after one second closes all views and starts the sparkle.
    /// </summary>
    IEnumerator IBoxOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();//入力音が開け終わるまで待機
        EventLock(true, true);
        GetUpScreen.Close();
        EventLock(ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);
        AudioController.Play("box");
        boxs[0].IsActive = false;
        boxs[1].IsActive = true;
        yield return CoroutineCommon.Wait(1f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);
        EventLock(ToolBarType.All, true);
        // The end handler is attached before Play is called, so ISparkleEnd runs when the effect
        // ends.
        Sparkle.OnEffectEnd += () => 
        {
            StartCoroutine(ISparkleEnd());
        };
        Sparkle.Play();
    }

    /// <summary>
    /// Hides the sparkle and then runs the ending in IClear.
    /// </summary>
    IEnumerator ISparkleEnd()
    {
        EventLock(ToolBarType.All, true);
        yield return CoroutineCommon.Wait(0.5f);
        Sparkle.IsActive = false;
        yield return IClear();
    }

    #endregion
}
