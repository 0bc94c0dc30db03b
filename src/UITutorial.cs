/*
 * Shows and hides a tutorial canvas. A PlayerPrefs flag makes the first Show open the text panel
 * scrolled to the top.
 */
using UnityEngine;
using UnityEngine.UI;

public class UITutorial : MonoBehaviour
{
    [SerializeField]
    Canvas body;

    [SerializeField]
    UnityEngine.UI.ScrollRect scroll;

    [SerializeField]
    GameObject text;

    public event System.Action OnCloseEvent;

    public void Show()
    {
        body.enabled = true;

        // An unset key reads 0. Writing 1 stops later Show calls from reopening the text, and Hide
        // then closes it.
        if(PlayerPrefs.GetInt("tutorial",0) == 0)
        {
            PlayerPrefs.SetInt("tutorial", 1);
            text.SetActive(true);
            scroll.verticalNormalizedPosition = 1f;
        }
    }

    public void Hide()
    {
        AudioController.Play("btn_close");

        body.enabled = false;

        if(PlayerPrefs.GetInt("tutorial") == 1)
        {
            text.SetActive(false);
        }

        if(OnCloseEvent != null)
            OnCloseEvent();
    }
}
