/*
 * Runs stage seven as a Unity escape-room scene, from the opening key hand-out to the clear
 * screen. IInit moves to the starting background and subscribes handlers to the clear screen,
 * background show/close, smartphone, shelf lock and hint events. Progress then runs as a chain:
 * the key opens the door, plug and cable power the phone, pumpkins are reordered and checked when
 * mail is sent, and a four-value shelf lock opens the shelf, plays a sparkle and starts IClear.
 * Progress is shared through Session flags prefixed st7_, the pumpkin order list and the two-tap
 * selection fields, while EventLock brackets each coroutine to block input.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using EscapeSystem;

public class Stage07 : BaseGameManager {

	/// <summary>
	/// 充電プラグ、ケーブルゲット
	/// </summary>
	[System.Serializable]
	public class Item
	{
		[Malee.Reorderable]
		public StageExtension.BgObjEventList chargeplugs;
		public BgObjEvent pumpkins;
		public BgObjEvent chargecable;
	}
	[SerializeField]
	private Item item;
	[System.Serializable]
	public class SubList {
		public List<BgObjEvent> list;
		public BgObjEvent this[int index]{
			get{
				return  list[index] ;
			}
			set {
				list[index] =  value ;
			}
		}
	}
	StageBehavior stagebehavior;
	[SerializeField]
	private Animator door_anima;
	[SerializeField]
	private SmartPhone smartphone;
	[SerializeField]
	private BgObjEvent smartphone_bg;
	[SerializeField]
	private BgObjEvent chargecable;
	/// <summary>
	/// Row 0 holds the pumpkins that rise when selected; every later row only swaps positions in
	/// step with row 0, so each row needs an entry for every index OnPumpkin can receive.
	/// </summary>
	[SerializeField]
	private List<SubList> pumpkins;
		// かぼちゃ　座標
	[SerializeField][Malee.Reorderable]
	private StageExtension.BgObjEventList bg_pumpkins;
	/// <summary>
	/// Records which original pumpkin sits in each slot; it starts as the identity order and is
	/// swapped with the positions, so swapping slots 0 and 1 gives {0,1,2,3,4} -&gt; {1,0,2,3,4}.
	/// </summary>
	private List<int> pumpkin_points = new List<int>{0,1,2,3,4}; 
	/// <summary>
	/// Target order compared against pumpkin_points through ListEqual when mail is sent.
	/// </summary>
	private List<int> pumpkin_answer = new List<int>{1,2,4,3,0};
	/// <summary>
	/// True while one pumpkin is raised and waiting for a second tap; pumpkin_index holds that
	/// first slot.
	/// </summary>
	private bool ispumpkin_tap;
	private int pumpkin_index;
	[SerializeField]
	private CountLock shelf_lock;
	/// <summary>
	/// Four values, so ShelfLockCheck ignores input until it has at least four entries.
	/// </summary>
	private List<int> shelflock_answer = new List<int>(){3,1,6,6};
	[SerializeField]
	private BgObjEvent towel;
	[SerializeField]
	private BgObjEvent charge_plug;

	/// <summary>
	/// The base init runs first, and each handler is subscribed here once per scene start.
	/// </summary>
	protected override IEnumerator IInit()
	{
		yield return base.IInit();

		BgMove("化粧室","化粧室");
		GetToolBar.SetLocation();

		stagebehavior = gameObject.GetComponentInChildren<StageBehavior>();
		stagebehavior.Init(this);

		// Uses the same fadetime and clearanima test as IClear, so the clear screen is only
		// prepared for a fade when IClear will take the fade path.
		if(fadetime > 0 && clearanima)
		{
			GetClear.FadeInit(fadetime,GetClear.EventStart);
		}
		GetClear.OnShow += IClean;
		OnBgShowEvent += (string bgtag) => { OnBgShow(bgtag) ; };
	 	OnBgCloseEvent += (string bgtag) => { OnBgClose(bgtag); };
	 	smartphone.OnShow += DialogShow;
		smartphone.OnClose += DialogClose;
		smartphone.OnMailSend += OnMailSend;
		smartphone.OnOK += OnOK;
		shelf_lock.OnCheck += ShelfLockCheck;
		GetHint.OnClose += DialogClose;
	}

	/// <summary>
	/// The lock is set again after every awaited step, which keeps toolbar input blocked through
	/// the whole intro until the release at the end.
	/// </summary>
	protected override IEnumerator IFadeEnd()
	{
		EventLock(UI.ToolBarType.All, true);
		yield return base.IFadeEnd();
		AudioController.PlayMusic("bgm");
		yield return CoroutineCommon.Wait(2.0f);
		stagebehavior.OnBg06_ShelfSwitch();
		stagebehavior.OnBgUpShow("化粧室の棚", false);

		EventLock(UI.ToolBarType.All, true);
		yield return TextWindowEventShow_Stage("ステージ開始時");
		EventLock(UI.ToolBarType.All, true);

		OnBgUpClose();
		GetItem.ItemGet("item_common_key_7", "鍵", true);
		GetUpScreen.Show("鍵");
		EventLock(UI.ToolBarType.All, true);
		yield return TextWindowEventShow_Stage("鍵ゲット");
		EventLock(UI.ToolBarType.All, true);

		yield return null;
		EventLock(UI.ToolBarType.All, false);
	}

	/// <summary>
	/// Runs the base dust clean on the clear screen's OnShow, waits one frame, then calls the
	/// optional callback.
	/// </summary>
	IEnumerator IClean(System.Action action = null)
	{ 
		yield return base.IDustClean();
		yield return null;
		if (action != null) { action(); }
	}

	/// <summary>
	/// The ad banner is hidden only when an AdManager instance exists.
	/// </summary>
	IEnumerator IClear()
	{
		yield return CoroutineCommon.Wait(0.5f);
		AllBgUpClose();
		GetUpScreen.AllClose(false);
		EventLock(UI.ToolBarType.All, true);
		yield return TextWindowEventShow_Stage("クリア");
		EventLock(UI.ToolBarType.All, true);
		if(AdManager.Instance != null)
		{
			AdManager.Instance.BannerHide();
		}
		stagebehavior.BGMStop();
		yield return null;
		if(fadetime > 0 && clearanima)
		{
			GetClear.FadeStart();
		}
		else
		{
			GetClear.EventStart();
		}
	}

	/***********************************************
		Background common event
	***********************************************/
	void OnBgShow(string bgtag)
	{
		switch (bgtag)
		{
			default :break;
		}
	}

	void OnBgClose(string bgtag)
	{
		// Closing the shelf lock close-up resets its input, so a partly entered code never carries
		// over to the next visit.
		switch (bgtag)
		{
			case "バスルームの棚ロック":
				shelf_lock.Init();
				break;
			default:break;
		}
	}

	#region ItemClick
	void SetItemUpSerif()
	{
		
	}
	#endregion
	
	#region Background

	protected override void MoveButtonSwitch()
	{
		stagebehavior.ArrowButtonCheck();
	}

	#endregion

	#region common
	// 01
	public void OnDoor()
	{
		// Once the key has set st7_dooropen, tapping the door moves straight to the next room
		// instead of showing the close-up.
		if(!Session.GetBool("st7_dooropen"))
		{
			stagebehavior.OnBgUpShow("化粧台のドア");
		}
		else
		{
			StartCoroutine(stagebehavior.IMoveBg("バスルーム","バスルーム"));
		}
	}

	/// <summary>
	/// The flag is set and the key consumed before the coroutine runs, so the door counts as open
	/// even while its animation plays; any other selection only plays the locked sound.
	/// </summary>
	public void OnUseKey()
	{
		if(GetItem.SelectedItem == "鍵")
		{
			Session.SetBool("st7_dooropen",true);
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
	/// Waits for the unlock sound's clip length so the following line starts after it. The input
	/// lock is only released later, in IDoorOpenAnimaFinish.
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

	// animation 
	public void DoorOpenAnimaFinish()
	{
		StartCoroutine(IDoorOpenAnimaFinish());
	}
	/// <summary>
	/// After moving rooms, input is released one frame later.
	/// </summary>
	IEnumerator IDoorOpenAnimaFinish()
	{
		yield return CoroutineCommon.Wait(0.5f);
		yield return stagebehavior.IMoveBg("バスルーム","バスルーム");
		EventLock(true, true);

		yield return null;
		EventLock(false, true);
	}
	#endregion

	#region chargeitem

	// ゲット
	public void OnGetCharger()
	{
		// Every plug object is hidden, since picking up any of them gives the single plug item.
		for (int i = 0; i < item.chargeplugs.Count; i++)
		{
			item.chargeplugs[i].IsActive = false;
		}
		GetItem.ItemGet("item_7_charger_1_a","充電プラグ",true);
		GetUpScreen.Show("充電プラグ");
		TextWindowShow_Stage("充電プラグゲット");
	}
	public void OnTowel()
	{
		EventLock(true, true);
		towel.AnimaPlay("move");
	}
	public void TowelAnimaFinish()
	{
		towel.IsActive = false;
		StartCoroutine(ITowelAnimaFinish());
	}
	IEnumerator ITowelAnimaFinish()
	{
		yield return null;
		EventLock(false, true);
	}

	public void OnGetCable()
	{
		item.chargecable.IsActive = false;
		GetItem.ItemGet("item_7_charger_2_a","充電ケーブル",true);
		GetUpScreen.Show("充電ケーブル");
		TextWindowShow_Stage("充電ケーブルゲット");
	}
	/// <summary>
	/// &amp;&amp; binds tighter than ||, so this accepts either pairing: plug shown with cable
	/// selected, or cable shown with plug selected.
	/// </summary>
	public void OnPlugtoCable()
	{
		if(GetUpScreen.GetUpObjTag =="充電プラグ" 
			&& GetItem.SelectedItem == "充電ケーブル"
			||
			GetUpScreen.GetUpObjTag =="充電ケーブル" 
			&& GetItem.SelectedItem =="充電プラグ"
			)
		{
			Session.SetBool("st7_charger_get", true);
			GetItem.ItemUsed("充電プラグ","充電ケーブル");
			GetItem.ItemGet("item_7_charger_3_a","充電器",true);
			GetUpScreen.Show("充電器");
			GetUpScreen.RemoveUpObj("充電プラグ","充電ケーブル");
			TextWindowShow_Stage("充電器ゲット");
		}
	}

	// 充電器使用
	public void OnUseCharger()
	{
		if(smartphone.IsSuccess)
		{
			stagebehavior.OnBgUpShow("寝室のスマホアップ_正解");
			return;
		}
		if(smartphone_bg.IsActive)
		{
			stagebehavior.OnBgUpShow("寝室のスマホ");
			return;
		}
		if(GetItem.SelectedItem == "充電プラグ" )
		{
			charge_plug.IsActive = true;
			Session.SetBool("st7_plug_set", true);
			GetItem.ItemUsed("充電プラグ");
			GetUpScreen.RemoveUpObj("充電プラグ");
			if(Session.GetBool("st7_cable_set"))
			{
				EventLock(true, true);
				StartCoroutine(IUseCharger());
			}
		}
		else if(GetItem.SelectedItem == "充電ケーブル")
		{
			 chargecable.IsActive = true;
			Session.SetBool("st7_cable_set", true);
			GetItem.ItemUsed("充電ケーブル");
			GetUpScreen.RemoveUpObj("充電ケーブル");
			if(Session.GetBool("st7_plug_set"))
			{
				EventLock(true, true);
				StartCoroutine(IUseCharger());
			}
		}


		else if(GetItem.SelectedItem == "充電器")
		{
			chargecable.IsActive = true;
			charge_plug.IsActive = true;
			
			GetItem.ItemUsed("充電器");
			GetUpScreen.RemoveUpObj("充電器");
			EventLock(true, true);
			StartCoroutine(IUseCharger());
		}
		else
		{
			// With no usable item, the message depends on whether the pumpkin pickup is still in
			// the scene.
			if(item.pumpkins.IsActive)
			{
				TextWindowShow_Common("電源なしスマホ");
			}
			else
			{
				TextWindowShow_Stage("充電器ゲット後");
			}	
		}
	}
	IEnumerator IUseCharger()
	{
		yield return CoroutineCommon.Wait(0.5f);
		// Activating smartphone_bg is what routes later taps in OnUseCharger to the phone
		// close-up.
		smartphone_bg.IsActive = true;
		yield return TextWindowEventShow_Stage("スマホ使える");
		EventLock(true, true);

		yield return null;
		EventLock(false, true);
	}

	#endregion

	#region pumpkins

	public void OngetPumpkins()
	{
		item.pumpkins.IsActive = false;
		GetItem.ItemGet("item_7_pumpkin", "かぼちゃ",true);
		GetUpScreen.Show("かぼちゃ");
		TextWindowShow_Stage("かぼちゃゲット");
	}
	// かぼちゃの入れ替え
	public void OnUsePumpkins(BgObjEvent obj)
	{ 
		if(GetItem.SelectedItem !="かぼちゃ")
		{
			if(item.pumpkins.IsActive)
			{
				TextWindowShow_Common("何これ");
			}
			else
			{
				TextWindowShow_Stage("かぼちゃゲット後");
			}
		}
		else
		{
			obj.IsActive = false;
			GetItem.ItemUsed("かぼちゃ");
			GetUpScreen.RemoveUpObj("かぼちゃ");
			for (int i = 0; i < bg_pumpkins.Count; i++)
			{
				bg_pumpkins[i].IsActive = true;
			}
		}
	}
	/// <summary>
	/// A two-tap swap: the first tap lifts the row-0 pumpkin by 0.2 units, and tapping the same one
	/// again lowers it and cancels. Tapping another pumpkin swaps the two. For example, tapping 2
	/// then 4 swaps their positions in every row and turns the order into {0,1,4,3,2}. The method
	/// does nothing once the phone is solved.
	/// </summary>
	public void OnPumpkin(int index)
	{
		// それぞれBgObjEventを持たせて一つずつ上に動かしてあげる
		if(smartphone.IsSuccess)
		{
			return;
		}
		if(ispumpkin_tap == false)
		{
			pumpkin_index = index;
			ispumpkin_tap = true;
			pumpkins[0][index].LocalPosition += Vector3.up *0.2f;
		}
		else
		{
			ispumpkin_tap = false;
			if(pumpkin_index == index)
			{
				pumpkins[0][index].LocalPosition -= Vector3.up *0.2f;
			}
			else
			{
				// The selected pumpkin is lowered first, so both end on the row.
				pumpkins[0][pumpkin_index].LocalPosition -= Vector3.up *0.2f;
				// 位置入れ替え
				Vector3 pos = pumpkins[0][pumpkin_index].LocalPosition;
				pumpkins[0][pumpkin_index].LocalPosition = pumpkins[0][index].LocalPosition;
				pumpkins[0][index].LocalPosition = pos;

				// 数値入れ替え
				int num = pumpkin_points[pumpkin_index];
				pumpkin_points[pumpkin_index] = pumpkin_points[index];
				pumpkin_points[index] = num;

				// Starts at 1 because row 0, including its lift, is handled above.
				for (int i = 1; i < pumpkins.Count; i++)
				{
					// 位置入れ替え
					Vector3 pos1 = pumpkins[i][pumpkin_index].LocalPosition;
					pumpkins[i][pumpkin_index].LocalPosition = pumpkins[i][index].LocalPosition;
					pumpkins[i][index].LocalPosition = pos1;	
				}
			}
		}
	}
	#endregion
	#region Smart Phone
	/// <summary>
	/// Routes smartphone dialogs. "shooting" opens the mail view and hides the bottom toolbar,
	/// while "success" plays the solved sequence. Any other value releases the lock through
	/// IEventLockRelease.
	/// </summary>
	void DialogShow(string value)
	{
		if(value == "shooting")
		{
			smartphone.MailShow();
			GetToolBar.IsToolBarActive(UI.ToolBarType.Bottom,false);
		}
		else if(value == "success")
		{
			EventLock(true, true);
			StartCoroutine(IPumpkinSuccess());
		}
		else
		{
			StartCoroutine(IEventLockRelease());
		}
	}
	void DialogClose()
	{
		smartphone.Init();
		EventLock(false, true);
		GetToolBar.IsToolBarActive(UI.ToolBarType.Bottom,true);
	}

	/// <summary>
	/// Input is locked whatever the result. IsSuccess is set only when the current pumpkin order
	/// matches the answer.
	/// </summary>
	void OnMailSend()
	{
		EventLock(true, true);
		if(MyExtention.MyExtention.ListEqual(pumpkin_points,pumpkin_answer))
		{
			smartphone.IsSuccess = true;
		}
	}
	void OnOK()
	{
		StartCoroutine(IPumpkinSuccess());
	}
	/// <summary>
	/// Both the "success" dialog and the OK button lead here. The sequence resets the phone, shows
	/// the solved close-up and restores the bottom toolbar.
	/// </summary>
	IEnumerator IPumpkinSuccess()
	{
		yield return CoroutineCommon.Wait(0.5f);
		smartphone.Init();
		OnBgUpClose();
		stagebehavior.OnBgUpShow("寝室のスマホアップ_正解");
		EventLock(true, true);
		yield return TextWindowEventShow_Stage("スマホ正解した");
		EventLock(true, true);

		yield return null;
		EventLock(false,true);
		GetToolBar.IsToolBarActive(UI.ToolBarType.Bottom,true);
	}
	#endregion

	#region shelf
	/// <summary>
	/// Closes any open text window first. A full-length wrong entry clears the lock and plays the
	/// failure response, while a match marks the lock answered and opens the shelf.
	/// </summary>
	void ShelfLockCheck(List<int> values)
	{
		if(GetTextWindow.IsActive)
		{
			GetTextWindow.OnClose_NoSound();
		}
		if(values.Count < shelflock_answer.Count)
		{
			return;
		}
		if(MyExtention.MyExtention.ListEqual(values,shelflock_answer))
		{
			EventLock(true, true);
			shelf_lock.IsAnswer = true;
			StartCoroutine(IOpenShelf());
		}
		else
		{
			shelf_lock.Clear();
			stagebehavior.InputFailed();
		}
	}

	/// <summary>
	/// The close-up is closed twice, once before and once after the shelf switch. Each call adds
	/// another OnEffectEnd handler to Sparkle, and the sparkle's end leads to ISparkleEnd.
	/// </summary>
	IEnumerator IOpenShelf()
	{
		yield return CoroutineCommon.Wait(0.5f);
		AudioObject audio = AudioController.Play("lock_open");
		yield return CoroutineCommon.Wait(audio.clipLength); 
		yield return stagebehavior.IInputSerif();
		OnBgUpClose();
		EventLock(true, true);
		yield return CoroutineCommon.Wait(0.5f);
		stagebehavior.OnBg07_ShelfSwitch();
		yield return CoroutineCommon.Wait(1f);
		OnBgUpClose();
		EventLock(UI.ToolBarType.All, true);
		Sparkle.OnEffectEnd += () =>{	StartCoroutine(ISparkleEnd()); }; 
		Sparkle.Play();
	}
	/// <summary>
	/// Hides the sparkle, then runs IClear to finish the stage.
	/// </summary>
	IEnumerator ISparkleEnd()
	{
		EventLock(UI.ToolBarType.All, true);
		yield return CoroutineCommon.Wait(0.5f);
		Sparkle.IsActive = false;
		yield return IClear();
	}
	#endregion

}
