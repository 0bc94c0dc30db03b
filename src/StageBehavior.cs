/*
 * Drives room navigation, close-up zooms, furniture open/close states and one-shot dialog for an
 * escape stage, on top of a BaseGameManager. Init must run first: it caches the manager's
 * sub-managers, hooks the toolbar back and arrow buttons, and subscribes OnBgClose to the
 * manager's close-up close event. Arrow and door handlers pick a destination from the current
 * background tag and call BgMove, which starts the IMoveBg coroutine. IMoveBg fades, swaps the
 * background through BgShow, refreshes the arrows, location label and BGM volume, then unlocks
 * input and raises OnBgMoveFinish. Progress gates read Session flags and the active scene ID, and
 * the nested Bg classes hold paired closed/open sprites for each piece of furniture.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using System.Linq;
using Malee;
using EscapeSystem;
using StageExtension;

public class StageBehavior : MonoBehaviour
{
	[SerializeField, MyRange(0.0f, 1.0f)]
	private float movetime;
    /// <summary>
    /// Color the screen fades to while IMoveBg swaps backgrounds.
    /// </summary>
    [SerializeField]
    private Color movecolor;

    private BaseGameManager manager;
    private BgObjManager GetBg;
    private UpScreenManager GetUpScreen;
    private ItemManager GetItem;
    private UI.UIManager GetUI;
    private UI.UIToolBar GetToolbar;
    /// <summary>
    /// Raised with the destination stage tag once IMoveBg has finished and input is unlocked again.
    /// </summary>
    public event Action<string> OnBgMoveFinish;
    /// <summary>
    /// Toolbar buttons fetched in Init; back is wired to MoveBgBack and the arrows to OnLeft and
    /// OnRight.
    /// </summary>
    public UI.UIButtonObj back { get; private set; }
    public UI.UIBottombar.ArrowObj leftarrow { get; private set; }
    public UI.UIBottombar.ArrowObj rightarrow { get; private set; }
    /// <summary>
    /// Level tag of the active scene, read with the stage_ prefix in Init; GetItemSeif uses it as
    /// the dialog group for stage-specific item lines.
    /// </summary>
    private string st_leveltag;
    /// <summary>
    /// Set by BgMove and cleared at the end of IMoveBg; while it is true, further BgMove requests
    /// are dropped, so a double tap cannot start two transitions.
    /// </summary>
    private bool ismove = false;
    private AudioObject bgm = null;
    [SerializeField]
    private Bg01 bg01;
    [SerializeField]
    private Bg02 bg02;
    [SerializeField]
    private Bg03 bg03;
    [SerializeField]
    private Bg05 bg05;
    /// <summary>
    /// Closed/open pair for the 化粧室 shelf: OnBgClose shows index 0 and hides index 1, and
    /// OnBg06_ShelfSwitch toggles between them; bg07_shelfs works the same way for バスルーム.
    /// </summary>
    [SerializeField, Reorderable]
    private BgObjEventList bg06_shelfs;
    [SerializeField, Reorderable]
    private BgObjEventList bg07_shelfs;
	
    /// <summary>
    /// Must run before any handler here, since the other methods read the references cached below.
    /// Order matters: back and both arrows are assigned before ArrowButtonCheck reads them. Stage
    /// objects are found with includeInactive set to true, so hidden ones are initialised too.
    /// </summary>
    public void Init(BaseGameManager _manager)
    {
        manager = _manager;
        GetBg = manager.GetBgObj;
        GetUpScreen = manager.GetUpScreen;
        GetItem = manager.GetItem;
        GetUI = manager.GetUIManager;
        GetToolbar = GetUI.ToolBar;
        back = GetUI.ToolBar.Bottombar.back;
        back.OnEvent += MoveBgBack;
        // Hidden at once; ArrowButtonCheck below recomputes it from the current background.
        back.IsActive = false;
        leftarrow = GetUI.ToolBar.Bottombar.LeftArrow;
        leftarrow.SetEvent(OnLeft);
        rightarrow = GetUI.ToolBar.Bottombar.RightArrow;
        rightarrow.SetEvent(OnRight);
        ArrowButtonCheck();
        st_leveltag = SceneMerge.GetActiveSceneID("stage_");
        // These handlers are added as lambdas and never removed, so calling Init a second time
        // would run OnBgClose twice for each close.
        manager.OnBgShowEvent += (bgtag) => OnBgShow(bgtag);
        manager.OnBgCloseEvent += (bgtag) => OnBgClose(bgtag);
        var objs = GetComponentsInChildren<IStageObject>(true);
        for (var i = 0; i < objs.Length; i++)
        {
            objs[i].Init(manager);
        }
        // The label shows the mapped location name for the starting background, not the raw tag.
        GetUI.ToolBar.SetLocation(GetLocationName(GetBg.GetBgTag));
        bg01.Init();
    }
    /// <summary>
    /// Each button is shown unless the manager reports it hidden for the current background tag;
    /// unlike BgMovedEvent, this needs Init to have assigned all three.
    /// </summary>
    public void ArrowButtonCheck()
    {
        back.IsActive = !manager.IsBackHide(GetBg.GetBgTag);
        leftarrow.IsActive = !manager.IsLeftArrowHide(GetBg.GetBgTag);
        rightarrow.IsActive = !manager.IsRightArrowHide(GetBg.GetBgTag);
    }
    /// <summary>
    /// Ignores bgtag and reads the current tag from GetBg, so it has to be called after the manager
    /// has switched backgrounds, as BgShow does.
    /// </summary>
    public void BgMovedEvent(string bgtag)
    {
        if(back != null) back.IsActive = !manager.IsBackHide(GetBg.GetBgTag);
        if(leftarrow != null) leftarrow.IsActive = !manager.IsLeftArrowHide(GetBg.GetBgTag);
        if(rightarrow != null) rightarrow.IsActive = !manager.IsRightArrowHide(GetBg.GetBgTag);
    }
    /// <summary>
    /// The bgtag argument is ignored; the destination depends only on the current background. The
    /// door from リビング opens when the active scene ID is above 4 or st4_dooropen is set: scene 3
    /// without the flag zooms into the door close-up instead. Tags not listed do nothing.
    /// </summary>
    void OnLeft(string bgtag)
    {
        if(GetBg.GetBgTag == "リビング")//リビング
        {
            if(SceneMerge.GetActiveSceneID() > 4 || Session.GetBool("st4_dooropen") == true)
            {
                BgMove("エントランス","エントランス");
            }
            else
            {
                OnBgUpShow("リビングの左ドア");
            }
        }
        else if(GetBg.GetBgTag == "寝室") //寝室
        {
            BgMove("リビング","リビング");
        }
        else if(GetBg.GetBgTag == "バスルーム")
        {
            BgMove("化粧室","化粧室");
        }
        else if(GetBg.GetBgTag == "化粧室")
        {
            BgMove("エントランス","エントランス");
        }
        else if(GetBg.GetBgTag == "書斎")
        {
            BgMove("寝室","寝室");
        }
    }
    /// <summary>
    /// Same scheme as OnLeft, with gates at scene IDs 2, 5 and 7 plus matching Session flags; the
    /// 寝室 door to 書斎 depends only on st8_dooropen.
    /// </summary>
    void OnRight(string bgtag)
    {
        if(GetBg.GetBgTag == "リビング") //リビング
        {
            if(SceneMerge.GetActiveSceneID() > 2 || Session.GetBool("st2_dooropen") == true)
            {
                BgMove("寝室","寝室");
            }
            else
            {
                OnBgUpShow("リビングの右ドア");
            }
        }
        if(GetBg.GetBgTag == "寝室") //寝室
        {
            if(Session.GetBool("st8_dooropen") == true)
            {
                BgMove("書斎","書斎");
            }
            else
            {
                OnBgUpShow("寝室の右ドア");
            }
        }
        else if(GetBg.GetBgTag == "キッチン")
        {
            if(SceneMerge.GetActiveSceneID() > 5 || Session.GetBool("st5_dooropen") == true)
            {
                BgMove("エントランス","エントランス");
            }
            else
            {
                OnBgUpShow("エントランスの左ドア");
            }
        }
        else if(GetBg.GetBgTag == "化粧室")
        {
            if(SceneMerge.GetActiveSceneID() > 7 || Session.GetBool("st7_dooropen") == true)
            {
                BgMove("バスルーム","バスルーム");
            }
            else
            {
                OnBgUpShow("化粧台のドア");
            }
        }
    }
    /// <summary>
    /// Back button handler: only クローゼット and エントランス have a return target, and other tags do nothing.
    /// </summary>
    void MoveBgBack()
    {
        if(GetBg.GetBgTag == "クローゼット")
        {
            BgMove("寝室","寝室");
        }
        else if(GetBg.GetBgTag == "エントランス")
        {
            BgMove("リビング","リビング");
        }
    }

    public void OnBgUpShow(string bgtag)
    {
        OnBgUpShow(bgtag,true);
    }
    /// <summary>
    /// Plays the up sound unless issound is false, then asks the manager to open the close-up named
    /// by bgtag.
    /// </summary>
    public void OnBgUpShow(string bgtag,bool issound)
    {
        if(issound) AudioController.Play("up");
        manager.BgUp(bgtag);
    }
	private void OnBgShow(string bgtag)
	{
    }
    /// <summary>
    /// When a close-up closes, its furniture is set back to the closed sprite, so reopening the
    /// close-up starts closed. Tags without furniture pass through with no effect.
    /// </summary>
    private void OnBgClose(string bgtag)
    {
        if(bgtag == "リビングの棚入力")
        {
            bg01.ShelfOpen(false);
        }
        else if(bgtag == "寝室の右棚")
        {
            bg02.shelf.Close();
        }
        else if(bgtag == "クローゼットの中央棚")
        {
            bg03.CenterShelfOpen(false);
        }
        else if(bgtag == "クローゼットの右棚")
        {
            bg03.RightShelfOpen(false);
        }
        else if(bgtag == "クローゼットのFIRE")
        {
            bg03.FreeDrawerOpen(false);
        }
        else if(bgtag == "キッチンの棚")
        {
            bg05.ShelfOpen(false);
        }
        else if(bgtag == "キッチンの冷蔵庫")
        {
            bg05.FreezerClose();
        }
        else if(bgtag == "バスルームの棚")
        {
            // Index 0 is the closed sprite and index 1 the open one.
            bg07_shelfs[0].IsActive = true;
            bg07_shelfs[1].IsActive = false;
        }
        else if(bgtag == "化粧室の棚")
        {
            bg06_shelfs[0].IsActive = true;
            bg06_shelfs[1].IsActive = false;
        }
    }
    public void OnItemUpShow(string uptag)
    {
        GetUpScreen.Show(uptag);
    }
	
	/// <summary>
	/// Random.Range with int bounds excludes the upper bound, so the line is 入手不可_1 or 入手不可_2 from
	/// the 共通 group.
	/// </summary>
	public void OnNoneGetItem()
    {
        string calltag = PublicMethod.StringBuild("入手不可_",UnityEngine.Random.Range(1,3));
        manager.TextWindowShow("共通",calltag);
    }
	
	/// <summary>
	/// The shorter overloads pass null for the callbacks they omit.
	/// </summary>
	public IEnumerator IMoveBg(string leveltag, string stagetag)
	{
		yield return IMoveBg(leveltag, stagetag, null, null);
	}

	public IEnumerator IMoveBg(string leveltag, string stagetag, Action fadeevent)
	{
		yield return IMoveBg(leveltag, stagetag, fadeevent, null);
	}

	/// <summary>
	/// Locks input, restarts the move sound and fades for a quarter of its clip length: a 0.8 s
	/// clip gives a 0.2 s fade, and with no clip it is 0.25 / 4 = 0.0625 s. BgShow and fadeevent
	/// run inside the fade callback. Calling this directly skips the ismove check in BgMove, but
	/// ismove is still cleared at the end.
	/// </summary>
	public IEnumerator IMoveBg(string leveltag, string stagetag, Action fadeevent, Action fadefinishevent)
    {
        // Closes any open dialog without sound so it does not stay over the new room.
        if(manager.GetTextWindow.IsActive) manager.GetTextWindow.OnClose_NoSound();
        manager.EventLock(true,true);

        // Stopping first restarts the sound rather than layering a second copy.
        if(AudioController.IsPlaying("btn_move")) AudioController.Stop("btn_move");
        var audioclip = AudioController.Play("btn_move");
        float cliplength = audioclip != null ? audioclip.clipLength : 0.25f;
		yield return CameraFade.Trans(cliplength / 4.0f, 0f, movecolor, () => 
		{
			BgShow(leveltag, stagetag);
			if (fadeevent != null) fadeevent();
		});

		// Input stays locked for one extra frame after the fade.
		yield return null;
		manager.EventLock(false, true);
        ismove = false;
        if (fadefinishevent != null) fadefinishevent();
        if (OnBgMoveFinish != null) OnBgMoveFinish(stagetag);
        // Once st8_clear is set, every completed move sets IsCollLock on the background manager.
        if(Session.GetBool("st8_clear") == true) GetBg.IsCollLock = true;
    }
    /// <summary>
    /// Maps room tags to the names shown in the toolbar; any other tag is shown unchanged, e.g.
    /// クローゼット becomes 一層 while 書斎 stays 書斎.
    /// </summary>
    private string GetLocationName(string stagetag)
    {
        string newtag = stagetag;
        if(newtag == "リビング") newtag = "牢屋";
        else if(newtag == "寝室") newtag = "地下";
        else if(newtag == "クローゼット") newtag = "一層";
        else if(newtag == "エントランス") newtag = "二層";
        else if(newtag == "キッチン") newtag = "倉庫";
        else if(newtag == "バスルーム") newtag = "大広間";
        else if(newtag == "化粧室") newtag = "隠し部屋";

        return newtag;
    }
    /// <summary>
    /// Switches the manager's background, then refreshes the label and arrows from the new tag. If
    /// a close-up was open, it is closed and the bottom toolbar hidden before the manager's own
    /// BgMovedEvent fires. The BGM volume is then reapplied for the new room.
    /// </summary>
    public void BgShow(string leveltag, string stagetag)
    {
        manager.BgMove(leveltag, stagetag);
        GetUI.ToolBar.SetLocation(GetLocationName(stagetag));
        BgMovedEvent(stagetag);

        if (manager.IsBgUp)
        {
            manager.AllBgUpClose();
            GetUI.ToolBar.IsToolBarActive(UI.ToolBarType.Bottom, false);
        }
        manager.BgMovedEvent(stagetag);
        BGMVolume();
    }
	/// <summary>
	/// Entry point for room changes from this class; at most one transition runs at a time because
	/// of ismove.
	/// </summary>
	private void BgMove(string leveltag, string bgtag)
    {
        if(ismove) return;

        ismove = true;
        CoroutineCommon.Start(IMoveBg(leveltag, bgtag));
    }
    
    /// <summary>
    /// Runs once per savetag: the flag is set before anything is shown, so repeated calls do
    /// nothing. It closes item and background close-ups. A null or empty calltag shows a random
    /// common item line (アイテム入手時_1 or _2); otherwise calltag is shown from this stage's level
    /// group.
    /// </summary>
    public void GetItemSeif(string savetag, string calltag)
	{
		if (Session.GetBool(savetag) == false)
		{
			Session.SetBool(savetag, true);
            GetUpScreen.AllClose(false);
            manager.AllBgUpClose();

            string tag = string.Empty;
            if(string.IsNullOrEmpty(calltag))
            {
                tag = "共通";
                calltag = PublicMethod.StringBuild("アイテム入手時_",UnityEngine.Random.Range(1,3));
            }
            else
            {
                tag = st_leveltag;
            }
			manager.TextWindowShow(tag, calltag);
		}
    }
    /// <summary>
    /// Same once-only rule keyed by savetag, but it always shows calltag from the stage dialog and
    /// leaves close-ups open.
    /// </summary>
    public void OnceStageSerif(string savetag, string calltag)
	{
		if (Session.GetBool(savetag) == false)
		{
			Session.SetBool(savetag, true);
            manager.TextWindowShow_Stage(calltag);
		}
    }
    /// <summary>
    /// Yields until the manager's dialog coroutine finishes, picking a correct or wrong line
    /// numbered 1 or 2 at random.
    /// </summary>
    public IEnumerator IInputSerif(bool issuccess)
    {
        string calltag = issuccess ? "入力_正解_" : "入力_間違う_";
        calltag = PublicMethod.StringBuild(calltag,UnityEngine.Random.Range(1,3));
        yield return manager.TextWindowEventShow("共通",calltag);
    }
    /// <summary>
    /// Always the correct-answer variant of the overload above.
    /// </summary>
    public IEnumerator IInputSerif()
    {
        string calltag = "入力_正解_";
        calltag = PublicMethod.StringBuild(calltag,UnityEngine.Random.Range(1,3));
        yield return manager.TextWindowEventShow("共通",calltag);
    }
    /// <summary>
    /// Unlike the input lines above, this one has no random suffix and is not waited on.
    /// </summary>
    public void InputFailed()
    {
        string calltag = "入力_失敗";
        calltag = PublicMethod.StringBuild(calltag);
        manager.TextWindowShow("共通",calltag);
    }
	public void OnSerif_Stage(string calltag)
	{
		manager.TextWindowShow_Stage(calltag);
    }
	public void OnSerif_Common(string calltag)
	{
		manager.TextWindowShow_Common(calltag);
	}
	public void SoundPlay(string audioid)
    {
        AudioController.Play(audioid);
    }
    /// <summary>
    /// Volume is 0.6 in 居間, 0.4 in トンネル and 1.0 elsewhere; it is applied only while a bgm object is
    /// held.
    /// </summary>
    private void BGMVolume()
    {
        string bgtag = GetBg.GetBgTag;
        float volume = 1.0f;
        if(bgtag == "居間") volume = 0.6f;
        else if(bgtag == "トンネル") volume = 0.4f;

        if(bgm != null) bgm.volume = volume;
    }
    /// <summary>
    /// Fades the BGM out over 0.2 s; in 居間 it also stops the bell sound over the same time.
    /// </summary>
    public void BGMStop()
    {
        if(bgm != null) bgm.Stop(0.2f);
        if(GetBg.GetBgTag == "居間") AudioController.Stop("bell",0.2f);
    }
    public IEnumerator IAudioLengthWait(string audiotag)
    {
        yield return IAudioLengthWait(audiotag,0.5f);
    }
    /// <summary>
    /// Plays audiotag and waits for its length plus waittime: a 1.2 s clip with the default 0.5
    /// waits 1.7 s. If nothing plays, only waittime is waited.
    /// </summary>
    public IEnumerator IAudioLengthWait(string audiotag, float waittime)
    {
        float cliplength = waittime;
        var audio = AudioController.Play(audiotag);
        if(audio != null) cliplength = audio.clipLength + waittime;
        
        yield return CoroutineCommon.Wait(cliplength);
    }
    /// <summary>
    /// Deletes all Session flags, which resets the once-only dialog and door gates that read them.
    /// </summary>
    public void Clear()
	{
		Session.AllDelete();
    }
    public void SetOnFlag(string flagtag)
	{
        Session.SetBool(flagtag,true);
    }
    public void SetOffFlag(string flagtag)
	{
        Session.SetBool(flagtag,false);
    }
    /// <summary>
    /// These write PlayerPrefs as 1 or 0, the form Bg01.Init reads for st1_pumpkinbandage.
    /// </summary>
    public void SetOnData(string flagtag)
	{
        PlayerPrefs.SetInt(flagtag,1);
    }
    public void SetOffData(string flagtag)
	{
        PlayerPrefs.SetInt(flagtag,0);
    }
    /// <summary>
    /// true plays the drawer sound, false the shelf sound.
    /// </summary>
    private void DrawerShelfOpenSound(bool isdrawer)
    {
        if(isdrawer) AudioController.Play("drawer");
        else AudioController.Play("shelf");
    }
	/// <summary>
	/// Living room furniture: a closed/open shelf pair and the pumpkin bandage objects, whose
	/// element 1 carries the Animator.
	/// </summary>
	[Serializable]
	public class Bg01
	{
		[Reorderable]
		public BgObjEventList shelfs;
		[Reorderable]
		public BgObjEventList pumkin_bandages;
		private Animator pumkin_bandage_anima;
		
        /// <summary>
        /// Scene 1 always starts with the bandage on by resetting the saved value to 0. For scene
        /// IDs up to 2, the bandage objects and animator are enabled only while the saved value is
        /// 0, so once OnPumpkinBandage saves 1 they stay hidden on later loads. The animator is
        /// cached only in this branch, so PumkinBandageAnimaStart needs Init to have run in such a
        /// scene.
        /// </summary>
        public void Init()
        {
            if(SceneMerge.GetActiveSceneID() == 1)
            {
                PlayerPrefs.SetInt("st1_pumpkinbandage",0);
            }
            if(SceneMerge.GetActiveSceneID() <= 2)
            {
                pumkin_bandage_anima = pumkin_bandages[1].GetComponent<Animator>();
                bool isbandage = PlayerPrefs.GetInt("st1_pumpkinbandage",0) == 0;
                pumkin_bandage_anima.enabled = isbandage;
                for(int i = 0; i < pumkin_bandages.Count; i++)
                {
                    pumkin_bandages[i].IsActive = isbandage;
                }
            }
        }
        public void PumkinBandageAnimaStart()
        {
            pumkin_bandage_anima.Play("1_0");
        }
        public void ShelfOpen(bool isopen)
        {
            shelfs[0].IsActive = !isopen;
            shelfs[1].IsActive = isopen;
        }
        /// <summary>
        /// Toggles element 0, then sets element 1 to the opposite of its new state, so exactly one
        /// of the pair ends up active even if both were active before.
        /// </summary>
        public void ShelfSwitch()
        {
            shelfs[0].IsActive = !shelfs[0].IsActive;
            shelfs[1].IsActive = !shelfs[0].IsActive;
        }
	}
	/// <summary>
	/// Bedroom: a three-drawer shelf, a light with its wall switch, and a bat sprite shown in the
	/// dark.
	/// </summary>
	[Serializable]
	public class Bg02
	{
        public Shelf shelf;
        public Light light;
        public SpriteRenderer bat;
        public BgObjEvent light_switch;
        /// <summary>
        /// Starts lit; only this field holds the value, so the light is on again whenever this
        /// object is recreated.
        /// </summary>
        private bool islight = true;
        public bool IsLight
        {
            get{return islight;}
            set{islight = value;}
        }

        [Serializable]
        public class Shelf
        {
            [Reorderable]
            public BgObjEventList tops;
            [Reorderable]
            public BgObjEventList centers;
            [Reorderable]
            public BgObjEventList bottoms;

            /// <summary>
            /// Shows element 0 when closed and element 1 when open.
            /// </summary>
            private void Open(BgObjEventList drawers, bool isopen)
            {
                drawers[0].IsActive = !isopen;
                drawers[1].IsActive = isopen;
            }

            public void TopOpen(bool isopen)
            {
                Open(tops,isopen);
            }
            public void CenterOpen(bool isopen)
            {
                Open(centers,isopen);
            }
            public void BottomOpen(bool isopen)
            {
                Open(bottoms,isopen);
            }

            private void Switch(BgObjEventList drawers)
            {
                drawers[0].IsActive = !drawers[0].IsActive;
                drawers[1].IsActive = !drawers[0].IsActive;
            }

            public void TopSwitch()
            {
                Switch(tops);
            }
            public void CenterSwitch()
            {
                Switch(centers);
            }
            public void BottomSwitch()
            {
                Switch(bottoms);
            }
            /// <summary>
            /// OnBgClose uses this to close all three drawers when the close-up is left.
            /// </summary>
            public void Close()
            {
                TopOpen(false);
                CenterOpen(false);
                BottomOpen(false);
            }
        }
        /// <summary>
        /// Works only in scene 6. Turning the light off flips the switch sprite vertically, shows
        /// the bat and disables the light; turning it on reverses all three.
        /// </summary>
        public void LightSwitch()
        {
            if(SceneMerge.GetActiveSceneID() != 6) return;
            AudioController.Play("lock_btn");
            IsLight = !IsLight;
            light_switch.GetSpriteRenderer.flipY = !IsLight;
            bat.enabled = !IsLight;
            light.enabled = IsLight;
        }
	}
	[Serializable]
	public class Bg03
	{
		[Reorderable]
		public BgObjEventList centershelfs;
		[Reorderable]
		public BgObjEventList rightshelfs;
		[Reorderable]
		public BgObjEventList freedrawers;

        public void CenterShelfOpen(bool isopen)
        {
            centershelfs[0].IsActive = !isopen;
            centershelfs[1].IsActive = isopen;
        }
        public void RightShelfOpen(bool isopen)
        {
            rightshelfs[0].IsActive = !isopen;
            rightshelfs[1].IsActive = isopen;
        }
        public void CenterShelfSwitch()
        {
            centershelfs[0].IsActive = !centershelfs[0].IsActive;
            centershelfs[1].IsActive = !centershelfs[0].IsActive;
        }
        public void RightShelfSwitch()
        {
            rightshelfs[0].IsActive = !rightshelfs[0].IsActive;
            rightshelfs[1].IsActive = !rightshelfs[0].IsActive;
        }
        /// <summary>
        /// A null or empty list is ignored and null elements are skipped.
        /// </summary>
        public void FreeDrawerOpen(bool isopen)
        {
            if(freedrawers == null) return;
            if(freedrawers.Count == 0) return;
            if(freedrawers[0] != null) freedrawers[0].IsActive = !isopen;
            if(freedrawers[1] != null) freedrawers[1].IsActive = isopen;
        }
        public void FreeDrawerSwitch()
        {
            if(freedrawers == null) return;
            if(freedrawers.Count == 0) return;
            if(freedrawers[0] != null) freedrawers[0].IsActive = !freedrawers[0].IsActive;
            if(freedrawers[1] != null) freedrawers[1].IsActive = !freedrawers[0].IsActive;
        }
	}
	/// <summary>
	/// Kitchen: a shelf pair and a freezer with separate top and bottom door pairs.
	/// </summary>
	[Serializable]
	public class Bg05
	{
        [Reorderable]
        public BgObjEventList shelfs;
        [SerializeField]
        private Freezer freezer = null;

        [Serializable]
        public class Freezer
        {
            [Reorderable]
            public BgObjEventList tops;
            [Reorderable]
            public BgObjEventList bottoms;
        }
        public void ShelfOpen(bool isopen)
        {
            shelfs[0].IsActive = !isopen;
            shelfs[1].IsActive = isopen;
        }
        public void ShelfSwitch()
        {
            shelfs[0].IsActive = !shelfs[0].IsActive;
            shelfs[1].IsActive = !shelfs[0].IsActive;
        }
        public void FreezerTopOpen(bool isopen)
        {
            freezer.tops[0].IsActive = !isopen;
            freezer.tops[1].IsActive = isopen;
        }
        public void FreezerBottomOpen(bool isopen)
        {
            freezer.bottoms[0].IsActive = !isopen;
            freezer.bottoms[1].IsActive = isopen;
        }
        /// <summary>
        /// OnBgClose uses this to shut both freezer doors together.
        /// </summary>
        public void FreezerClose()
        {
            FreezerTopOpen(false);
            FreezerBottomOpen(false);
        }
    }
    public bool IsBg02Light {
        get {
            return bg02.IsLight;
        }
    }
    /// <summary>
    /// Acts only while bandage element 1 is visible. It locks input, saves 1 so Bg01.Init hides the
    /// bandage on later loads, then runs the dialog and the animation; PumpkinBandageAnimaFinish
    /// completes the sequence.
    /// </summary>
    public void OnPumpkinBandage()
    {
        if(bg01.pumkin_bandages[1].IsActive)
        {
            manager.EventLock(true,true);
            PlayerPrefs.SetInt("st1_pumpkinbandage",1);
            StartCoroutine(IPumpkinBandage());
        }
    }
    private IEnumerator IPumpkinBandage()
    {
        yield return manager.TextWindowEventShow_Common("かぼちゃの包帯とる");
        // Re-locks input after the dialog so it stays blocked while the animation plays.
        manager.EventLock(true,true);
        bg01.PumkinBandageAnimaStart();
    }
    /// <summary>
    /// Hides every bandage object, shows the follow-up dialog, and releases the lock one frame
    /// after it ends.
    /// </summary>
    public void PumpkinBandageAnimaFinish()
    {
        for(var i = 0; i < bg01.pumkin_bandages.Count; i++)
        {
            bg01.pumkin_bandages[i].IsActive = false;
        }
        StartCoroutine(IPumpkinBandageAnimaFinish());
    }
    private IEnumerator IPumpkinBandageAnimaFinish()
    {
        yield return manager.TextWindowEventShow_Common("かぼちゃの包帯とった後");
        manager.EventLock(true,true);
        yield return null;
        manager.EventLock(false,true);
    }
    public void OnBg01_ShelfSwitch()
    {
        bg01.ShelfSwitch();
        DrawerShelfOpenSound(false);
    }
    public void OnBg2_RightShelfSwitch()
    {
        OnBg2_RightShelfSwitch(true);
    }
    /// <summary>
    /// Closes the centre and bottom drawers before toggling the top one, so at most one of the
    /// three shows open; the two methods below follow the same pattern for their own drawer.
    /// </summary>
    public void OnBg2_RightShelfSwitch(bool issound)
    {
        bg02.shelf.CenterOpen(false);
        bg02.shelf.BottomOpen(false);
        bg02.shelf.TopSwitch();
        if(issound) DrawerShelfOpenSound(true);
    }
    public void OnBg2_RightShelfCenterSwitch(bool issound)
    {
        bg02.shelf.TopOpen(false);
        bg02.shelf.BottomOpen(false);
        bg02.shelf.CenterSwitch();
        if(issound) DrawerShelfOpenSound(true);
    }
    public void OnBg2_RightShelfBottomSwitch(bool issound)
    {
        bg02.shelf.CenterOpen(false);
        bg02.shelf.TopOpen(false);
        bg02.shelf.BottomSwitch();
        if(issound) DrawerShelfOpenSound(true);
    }
    public void OnBg03_FreeDrawerSwitch()
    {
        OnBg03_FreeDrawerSwitch(true);
    }
    public void OnBg03_FreeDrawerSwitch(bool issound)
    {
        bg03.FreeDrawerSwitch();
        if(issound) DrawerShelfOpenSound(true);
    }
    public void OnBg03_FreeDrawerOpen(bool issound)
    {
        bg03.FreeDrawerOpen(true);
        if(issound) DrawerShelfOpenSound(true);
    }
    /// <summary>
    /// With a key selected, the message says the key does not fit; otherwise the door sound plays
    /// and the message says it will not open.
    /// </summary>
    public void OnDoorNotOpen()
    {
        if(GetItem.SelectedItem.Contains("鍵"))
        {
            manager.TextWindowShow_Common("鍵が合わない");
        }
        else
        {
            AudioController.Play("door_close");
            manager.TextWindowShow_Common("開かない");
        }
    }

    public void OnBg01_Door()
    {
        BgMove("寝室","寝室");
    }
    public void OnBg03_CenterShelfSwitch()
    {
        OnBg03_CenterShelfSwitch(true);
    }
    /// <summary>
    /// Sets the centre shelf to open rather than toggling it; OnBgClose puts it back to closed.
    /// </summary>
    public void OnBg03_CenterShelfSwitch(bool issound)
    {
        bg03.CenterShelfOpen(true);
        if(issound) DrawerShelfOpenSound(false);
    }
    public void OnBg03_RightShelfSwitch()
    {
        OnBg03_RightShelfSwitch(true);
    }
    /// <summary>
    /// Also opens rather than toggles; OnBgClose closes it again.
    /// </summary>
    public void OnBg03_RightShelfSwitch(bool issound)
    {
        bg03.RightShelfOpen(true);
        if(issound) DrawerShelfOpenSound(false);
    }
    public void OnBg05_ShelfSwitch()
    {
        OnBg05_ShelfSwitch(true);
    }
    public void OnBg05_ShelfSwitch(bool issound)
    {
        bg05.ShelfSwitch();
        if(issound) DrawerShelfOpenSound(false);
    }
    public void OnBg05_FreezerTopOpen()
    {
        OnBg05_FreezerTopOpen(true);
    }
    /// <summary>
    /// Opens the top door only; both doors close through FreezerClose when the close-up closes.
    /// </summary>
    public void OnBg05_FreezerTopOpen(bool issound)
    {
        bg05.FreezerTopOpen(true);
        if(issound) AudioController.Play("freezer");
    }
    public void OnBg05_FreezerBottomOpen()
    {
        OnBg05_FreezerBottomOpen(true);
    }
    public void OnBg05_FreezerBottomOpen(bool issound)
    {
        bg05.FreezerBottomOpen(true);
        if(issound) AudioController.Play("freezer");
    }
    public void OnBg02_Door()
    {
        BgMove("クローゼット","クローゼット");
    }
    public void OnBg01_LeftDoor()
    {
        BgMove("エントランス","エントランス");
    }
    public void OnBg04_LeftDoor()
    {
        BgMove("キッチン","キッチン");
    }
    public void OnBg04_RightDoor()
    {
        BgMove("化粧室","化粧室");
    }
    public void OnBg02_LightSwitch()
    {
        bg02.LightSwitch();
    }
    public void OnBg06_ShelfSwitch()
    {
        OnBg06_ShelfSwitch(true);
    }
    /// <summary>
    /// Same toggle rule as Bg01.ShelfSwitch: exactly one of the pair stays active.
    /// </summary>
    public void OnBg06_ShelfSwitch(bool issound)
    {
        bg06_shelfs[0].IsActive = !bg06_shelfs[0].IsActive;
        bg06_shelfs[1].IsActive = !bg06_shelfs[0].IsActive;
        if(issound) DrawerShelfOpenSound(false);
    }
    public void OnBg07_ShelfSwitch()
    {
        OnBg07_ShelfSwitch(true);
    }
    public void OnBg07_ShelfSwitch(bool issound)
    {
        bg07_shelfs[0].IsActive = !bg07_shelfs[0].IsActive;
        bg07_shelfs[1].IsActive = !bg07_shelfs[0].IsActive;
        if(issound) DrawerShelfOpenSound(false);
    }
}
