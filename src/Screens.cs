using System;
using System.Collections;
using UnityEngine;
using GoogleMobileAds.Api;

/// <summary>
/// The stage clear screen. Before it shows, every OnShow handler runs with the screen's own
/// continuation as its action; the continuation records the clear and shows the screen.
/// </summary>
public class ClearScreen : MonoBehaviour
{
    public event Func<Action, IEnumerator> OnShow;

    private float fadetime;
    private Action fadeaction;

    public void FadeInit(float time, Action action)
    {
        fadetime = time;
        fadeaction = action;
    }

    /// <summary>
    /// Fades the screen out and runs the action given to FadeInit while it is covered.
    /// </summary>
    public void FadeStart()
    {
        CoroutineCommon.Start(CameraFade.Trans(fadetime, 0f, fadeaction));
    }

    public void EventStart()
    {
        if (OnShow != null) CoroutineCommon.Start(OnShow(Show));
        else Show();
    }

    /// <summary>
    /// Records the active stage as cleared.
    /// </summary>
    public void SetData()
    {
        PlayerPrefs.SetInt(SceneMerge.GetActiveSceneID("stage_") + "_clear", 1);
    }

    private void Show()
    {
        SetData();
        AudioController.Play("clear");
        gameObject.SetActive(true);
    }
}

/// <summary>
/// The sparkle over a found clear item; OnEffectEnd is raised when it has played.
/// </summary>
public class SparkleEffect : MonoBehaviour
{
    [SerializeField]
    private float time = 1f;//再生時間

    public event Action OnEffectEnd;

    public bool IsActive
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    public void Play()
    {
        IsActive = true;
        AudioController.Play("sparkle");
        StartCoroutine(IPlay());
    }

    private IEnumerator IPlay()
    {
        yield return CoroutineCommon.Wait(time);
        if (OnEffectEnd != null) OnEffectEnd();
    }
}

/// <summary>
/// The hint window, opened and closed by the player.
/// </summary>
public class Hint : MonoBehaviour
{
    [SerializeField]
    private GameObject body;

    public event Action OnClose;

    public void Open()
    {
        AudioController.Play("btn");
        body.SetActive(true);
    }

    public void Close()
    {
        AudioController.Play("btn_close");
        body.SetActive(false);
        if (OnClose != null) OnClose();
    }
}

public class CameraController : MonoBehaviour
{
    [SerializeField]
    private BgCamera bgcamera;

    public BgCamera GetBgCamera { get { return bgcamera; } }
}

/// <summary>
/// The camera that shows the rooms.
/// </summary>
public class BgCamera : MonoBehaviour
{
    [SerializeField]
    private Camera bgcamera;

    public Camera GetCamera { get { return bgcamera; } }
}

/// <summary>
/// Keeps the ad banner; Instance is null until an ad manager has woken in a scene.
/// </summary>
public class AdManager : MonoBehaviour
{
    public static AdManager Instance { get; private set; }

    private BannerView banner;

    void Awake()
    {
        Instance = this;
        banner = new BannerView();
    }

    public void BannerHide()
    {
        banner.Hide();
    }
}
