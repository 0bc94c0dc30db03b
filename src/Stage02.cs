/*
 * Runs one escape stage from the opening scene to the clear screen. IInit connects the shelf lock,
 * the close-up close handler and the clear fade, and IFadeEnd plays the opening and hands the
 * player the key. Each puzzle step then passes to the next one. The key opens the front door and
 * leads to the bedroom, the scissors uncover the cable, and plugging in the cable lights the
 * lantern. Entering the six-value code on the shelf lock starts the sparkle effect and then
 * IClear. Progress is tracked by Session flags and by the IsActive/IsRender state of scene
 * objects, which later handlers read to pick their text.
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
/// Fills in the stage-specific overrides of BaseGameManager: init, the opening after the fade, and
/// arrow-button checks.
/// </summary>
public class Stage02 : BaseGameManager
{
    [System.Serializable]
    public class Item
    {
        /// <summary>
        /// OnUseScissors and OnUseCable both read entry 1 of this list, so it needs at least two
        /// cable objects.
        /// </summary>
        [Reorderable]
        public BgObjEventList cables;
        public BgObjEvent scissors;
        public GameObject key;
    }

    [SerializeField]
    Item item;//アイテム

    StageBehavior stagebehavior;//ステージで共通の処理は親メソッドに

    [SerializeField]
    CountLock shelf_lock;//棚のロック

    /// <summary>
    /// ShelfLockCheck compares the lock's input to this list only once the input has at least as
    /// many values as this list has (six).
    /// </summary>
    List<int> shelflock_answer;//棚のロック答え

    //ステージ独自の処理はここから

    [SerializeField]
    Animator door_anima;//玄関扉のアニメーター

    [SerializeField]
    BgObjEvent cable;//コンセントにつないでるケーブル

    [SerializeField]
    BgObjEvent lantern_anima;//ランタンアニメーション用

    //以下ギミック要素

    [Reorderable]
    [SerializeField]
    private BgObjEventList dollmouths;//人形の口

    public Stage02()
    {
        //棚のロックの解除方法

        shelflock_answer = new List<int> { 3, 3, 1, 1, 0, 2 };
    }

    /// <summary>
    /// Base init runs before anything else. Then the view moves to the living room and
    /// StageBehavior receives this manager, because StageBehavior is needed by IFadeEnd and by
    /// every puzzle handler.
    /// </summary>
    protected override IEnumerator IInit()
    {
        yield return base.IInit();
        BgMove("リビング", "リビング");
        GetToolBar.SetLocation();//カーソルの当たり判定を動かす

        //それぞれの機能を初期化
        stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
        stagebehavior.Init(this);

        //フェードを使うならフェード初期化
        if (fadetime > 0 && clearanima)
        {
            // The fade is given EventStart as its finish callback, so IClear calls FadeStart in
            // this case and calls EventStart directly only when there is no fade.
            GetClear.FadeInit(fadetime, GetClear.EventStart);
        }
        // The clear screen awaits IClean, which finishes IDustClean before it invokes the callback
        // it was given.
        GetClear.OnShow += IClean;

        //背景関係のスクリプトは親メソッドからも使えるように共通化
        OnBgShowEvent += (bgtag) => OnBgShow(bgtag);
        OnBgCloseEvent += (bgtag) => OnBgClose(bgtag);

        // Each time the lock reports its entered values, ShelfLockCheck decides whether the lock
        // opens, resets or keeps waiting.
        shelf_lock.OnCheck += ShelfLockCheck;
    }

    /// <summary>
    /// Scripted opening. The event lock is set again before each step and released only one frame
    /// after the last text window, so the player cannot act during the sequence.
    /// </summary>
    protected override IEnumerator IFadeEnd()
    {
        EventLock(ToolBarType.All, true);
        yield return base.IFadeEnd();
        AudioController.PlayMusic("bgm");
        yield return CoroutineCommon.Wait(2);

        stagebehavior.OnBgUpShow("リビングの壁", false);
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("ステージ開始時");

        EventLock(ToolBarType.All, true);
        // The key prop in the room is hidden when the key enters the inventory, so it cannot be
        // taken twice.
        item.key.SetActive(false);
        GetItem.ItemGet("item_common_key_1", "鍵");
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
    /// Ending sequence: closes every close-up, shows the clear text, hides the ad banner if an
    /// AdManager exists, stops the BGM, and starts the clear screen with or without a fade to match
    /// IInit.
    /// </summary>
    IEnumerator IClear()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AllBgUpClose();
        GetUpScreen.AllClose(false);
        EventLock(ToolBarType.All, true);
        yield return TextWindowEventShow_Stage("クリア");
        EventLock(ToolBarType.All, true);
        if(AdManager.Instance != null)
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
            // Leaving the lock close-up calls Init on the lock.
            case "寝室の右棚ロック":
                {
                    shelf_lock.Init();
                    break;
                }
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

    /// <summary>
    /// With the "鍵" session flag set, the door is marked open, the key is used up and the door
    /// sequence starts. Without it, only the locked sound and text play.
    /// </summary>
    public void OnUseKey()//玄関の扉に鍵を使う
    {
        if (Session.GetBool("鍵"))
        {
            Session.SetBool("st2_dooropen", true);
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
    /// Plays the unlock sound, waits for its full clip length and for IInputSerif, then starts the
    /// "open" animation. The event lock stays set here and is released in IDoorOpenAnimaFinish.
    /// </summary>
    IEnumerator IDoorOpen()//玄関の扉が開く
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
        StartCoroutine(IDoorOpenAnimaFinish());
    }

    /// <summary>
    /// Moves to the bedroom, then holds the lock for one more frame before releasing it.
    /// </summary>
    IEnumerator IDoorOpenAnimaFinish()
    {
        yield return CoroutineCommon.Wait(0.5f);
        yield return stagebehavior.IMoveBg("寝室", "寝室");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    #region 寝室

    public void OnGetScissors()//ハサミ取得
    {
        // The hidden scissors object doubles as the "already taken" marker that OnUseScissors
        // checks.
        item.scissors.IsActive = false;
        GetItem.ItemGet("item_2_scissors", "ハサミ");
        GetUpScreen.Show("ハサミ");
        TextWindowShow_Stage("ハサミゲット");
    }

    /// <summary>
    /// Checks run in order. Once mouth 1 is hidden and cable 1 is still active, a tap picks up the
    /// cable. Without the scissors selected, the text follows progress: scissors still in the room
    /// gives the sewn-doll text, scissors taken with mouths still shown gives the hint, and
    /// anything else gives the plain doll text. With the scissors selected, every mouth is hidden,
    /// which makes the first check pass on the next tap.
    /// </summary>
    public void OnUseScissors()//人形にハサミを使う
    {
        if (!dollmouths[1].IsRender && item.cables[1].IsActive)
        {
            OnGetCable();
            return;
        }

        if (GetItem.SelectedItem != "ハサミ")
        {
            if (item.scissors.IsActive)
            {
                TextWindowShow_Common("寝室の人形(縫)");
            }
            else if (dollmouths[1].IsRender)
            {
                TextWindowShow_Stage("ハサミゲット後");
            }
            else
            {
                TextWindowShow_Common("寝室の人形");
            }
        }
        else
        {
            if (GetTextWindow.IsActive)
            {
                GetTextWindow.OnClose_NoSound();//アイテム使って反応したら出てるテキストウィンドウは閉じる
            }
            GetItem.ItemUsed("ハサミ");
            GetUpScreen.RemoveUpObj("ハサミ");
            AudioController.Play("st_2_scissors");
            for (int i = 0; i < dollmouths.Count; i++)
            {
                dollmouths[i].IsRender = false;
            }
        }
    }

    public void OnGetCable()//ケーブル取得
    {
        // Disabling every cable entry makes both the doll check and OnUseCable treat the cable as
        // taken.
        for(int i = 0; i < item.cables.Count; i++)
        {
            item.cables[i].IsActive = false;
        }
        GetItem.ItemGet("item_2_cable", "ケーブル");
        GetUpScreen.Show("ケーブル");
        TextWindowShow_Stage("ケーブルゲット");
    }

    public void OnUseCable()
    {
        // Once the plugged-in cable is shown, the outlet ignores further taps.
        if (cable.IsRender)
        {
            return;
        }

        if (GetItem.SelectedItem != "ケーブル")
        {
            // An inactive cable 1 means the cable is already in hand, so the hint text is shown
            // instead of the plain outlet text.
            if (!item.cables[1].IsActive)
            {
                TextWindowShow_Stage("ケーブルゲット後");
            }
            else
            {
                TextWindowShow_Common("コンセント");
            }
        }
        else
        {
            if (GetTextWindow.IsActive)
            {
                GetTextWindow.OnClose_NoSound();//アイテム使って反応したら出てるテキストウィンドウは閉じる
            }
            GetItem.ItemUsed("ケーブル");
            GetUpScreen.RemoveUpObj("ケーブル");
            cable.IsRender = true;
            EventLock(true, true);
            StartCoroutine(ILanternLightOn());
        }
    }

    /// <summary>
    /// The event lock set in OnUseCable is kept through animation "0_1" and released in
    /// ILanternAnimaFinish.
    /// </summary>
    IEnumerator ILanternLightOn()
    {
        yield return CoroutineCommon.Wait(0.5f);
        OnBgUpClose();
        EventLock(true, true);
        lantern_anima.AnimaPlay("0_1",0);
    }

    public void LanternAnimaFinish()
    {
        StartCoroutine(ILanternAnimaFinish());
    }

    IEnumerator ILanternAnimaFinish()
    {
        yield return TextWindowEventShow_Stage("ランタン光る");
        EventLock(true, true);
        yield return null;
        EventLock(false, true);
    }

    #endregion

    #region 右の棚

    /// <summary>
    /// A solved lock makes a tap toggle the shelf. Otherwise the tap opens the lock close-up.
    /// </summary>
    public void OnBg2_RightShelf()
    {
        if (shelf_lock.IsAnswer)
        {
            stagebehavior.OnBg2_RightShelfSwitch();
        }
        else
        {
            stagebehavior.OnBgUpShow("寝室の右棚ロック");
        }
    }

    void ShelfLockCheck(List<int> values)
    {
        if (GetTextWindow.IsActive)
        {
            GetTextWindow.OnClose_NoSound();
        }
        // Example: the input 3,3,1,1,0,2 matches and opens the shelf. Any other six values clear
        // the lock and trigger the failure response. Fewer than six values do nothing.
        if (values.Count >= shelflock_answer.Count)
        {
            if (MyExtention.MyExtention.ListEqual(values, shelflock_answer))
            {
                EventLock(true, true);
                // Setting IsAnswer switches OnBg2_RightShelf from showing the lock to toggling the
                // shelf.
                shelf_lock.IsAnswer = true;
                StartCoroutine(IShelfOpen());
            }
            else
            {
                shelf_lock.Clear();
                stagebehavior.InputFailed();
            }
        }
    }

    /// <summary>
    /// Waits for the unlock sound and IInputSerif, closes the close-up, opens the shelf, and after
    /// one second goes on to the clear item.
    /// </summary>
    IEnumerator IShelfOpen()
    {
        yield return CoroutineCommon.Wait(0.5f);
        AudioObject audio = AudioController.Play("lock_open");
        yield return CoroutineCommon.Wait(audio.clipLength);
        yield return stagebehavior.IInputSerif();//入力音が開け終わるまで待機
        EventLock(true, true);
        OnBgUpClose();
        EventLock(true, true);
        yield return CoroutineCommon.Wait(0.5f);
        stagebehavior.OnBg2_RightShelfSwitch();
        yield return CoroutineCommon.Wait(1f);
        OnGetClearItem();
    }

    public void OnGetClearItem()
    {
        AllBgUpClose();
        EventLock(ToolBarType.All, true);
        // ISparkleEnd is attached to the end of the effect before Play is called, so the clear
        // sequence starts when the sparkle finishes.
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
