/*
 * Drives a phone overlay: it toggles a camera object, plays button sounds and raises events that a
 * listener handles. Init resets the panels, leaving only the mail popup enabled under the hidden
 * outer popup. OnMail raises OnMailSend first and then reads IsSuccess, so a handler can set
 * IsSuccess before the check. After a one-second Invoke delay, either the success panel or the
 * failure panel is shown and reported through OnShow.
 */
using UnityEngine;

public class SmartPhone : MonoBehaviour
{
    [SerializeField]
    private GameObject cameraobj;
    [SerializeField]
    private GameObject popupobj;
    [SerializeField]
    private GameObject mailpopobj;
    [SerializeField]
    private GameObject successobj;
    [SerializeField]
    private GameObject faildobj;

    /// <summary>
    /// Starts true, so OnCameraApp does nothing until OnHome has cleared it; repeated taps on an
    /// already open camera play no sound.
    /// </summary>
    private bool iscameraapp = true;

    public event System.Action<string> OnShow;
    public event System.Action OnMailSend;
    public event System.Action OnClose;
    public event System.Action OnOK;

    /// <summary>
    /// 成功フラグ
    /// </summary>
    /// <value><c>true</c> if this instance is success; otherwise, <c>false</c>.</value>
    public bool IsSuccess { get; set; }

    #region 初期化
    /// <summary>
    /// Init this instance.
    /// </summary>
    public void Init()
    {
        popupobj.SetActive(false);
        mailpopobj.SetActive(true);
        successobj.SetActive(false);
        faildobj.SetActive(false);
    }
    #endregion

    #region カメラ切り替え
    /// <summary>
    /// カメラを切り替える
    /// </summary>
    public void OnCameraApp()
    {
        if(iscameraapp){
            return;
        }
        iscameraapp = true;
        cameraobj.SetActive(true);
        AudioController.Play("btn");
    }
    /// <summary>
    /// ホームボタン
    /// </summary>
    public void OnHome()
    {
        // Once IsSuccess is set, home and shooting taps are ignored, which keeps the camera open.
        if(IsSuccess){
            return;
        }
        iscameraapp = false;
        cameraobj.SetActive(false);
        AudioController.Play("btn");
    }
    #endregion

    #region 写真送る

    /// <summary>
    /// 写真を送る
    /// </summary>
    public void OnShooting(){
        if(IsSuccess){
            return;
        }
        AudioController.Play("st_7_camera");
        // OnShow carries a plain string key: "shooting" here, and "success" or "faild" from the
        // delayed methods below.
        if(OnShow != null)OnShow("shooting");
    }
    #endregion

    #region メール
    public void OnMail(bool issend)
    {
        if(issend){
            mailpopobj.SetActive(false);
            if(OnMailSend != null)OnMailSend();
            // IsSuccess is read only after OnMailSend has run, so the handler's result decides the
            // branch.
            if(IsSuccess){
                // Invoke finds the method by its name string after one second, so renaming
                // SuccessShow or FaildShow breaks this without a compile error.
                Invoke("SuccessShow",1);
            }else{
                Invoke("FaildShow", 1);
            }
            
        }else{

            // Declining the mail raises the same OnClose event as OnClosePush.
            if(OnClose != null)OnClose();
        }
    }

    #endregion

    #region OK
    /// <summary>
    /// 失敗へ
    /// </summary>
    public void OnOKPush(){
        if (OnOK != null) OnOK();
    }
    #endregion

    #region クローズ
    /// <summary>
    /// スマホを閉じる
    /// </summary>
    public void OnClosePush()
    {
        if (OnClose != null) OnClose();
    }
    #endregion

    /// <summary>
    /// メールポップ再表示
    /// </summary>
    public void MailShow()
    {
        // Shows the outer popup again, together with the mail popup that OnMail hid.
        popupobj.SetActive(true);
        mailpopobj.SetActive(true);
    }
    /// <summary>
    /// 成功へ
    /// </summary>
    private void SuccessShow()
    {
        successobj.SetActive(true);
        if (OnShow != null) OnShow("success");
    }
    private void FaildShow()
    {
        faildobj.SetActive(true);
        if (OnShow != null) OnShow("faild");
    }
}
