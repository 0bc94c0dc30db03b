/*
 * Stores a saved on/off character setting and drives the toggle button that flips it. CharaSwitch
 * loads the value from PlayerPrefs before the first scene, defaulting to on, and Change inverts
 * and saves it. UICharaSwitchButton.Init places its slider tween at the end matching the saved
 * value and tints the child sprites gray when the setting is off. OnSwitch plays the tween, flips
 * the setting, retints, closes any open dialog and raises buttonevent.
 */
using System;
using UnityEngine;
using EscapeSystem;

namespace UI
{
	public class CharaSwitch
    {
        public static bool IsChara { get; private set; }

        [RuntimeInitializeOnLoadMethod(RuntimeInitializeLoadType.BeforeSceneLoad)]
        private static void Init()
        {
            IsChara = PlayerPrefs.GetInt("ischara",1) == 1;
        }
        public static void Change()
        {
            IsChara = !IsChara;
            PlayerPrefs.SetInt("ischara",IsChara ? 1 : 0);
        }
    }
    public class UICharaSwitchButton : MonoBehaviour, IUIObject
    {
        [SerializeField]
        private TweenPosition sliderbutton = null;
        [SerializeField]
        private NGUIChildColor charaswitch = null;
        private bool isswitch = false;
        private BaseGameManager manager;
        private Vector3 from_point, to_point;
        private float duration;
        public event Action buttonevent;

        /// <summary>
        /// When the setting is off, the tween's endpoints are swapped and the slider is snapped to
        /// the original end point, so a forward play always moves away from the saved position.
        /// </summary>
        public void Init(BaseGameManager _manager)
        {
            manager = _manager;
            if(sliderbutton != null)
            {
                from_point = sliderbutton.from;
                to_point = sliderbutton.to;
                duration = sliderbutton.duration;
                if(!CharaSwitch.IsChara)
                {
                    sliderbutton.ResetToBeginning();
                    sliderbutton.from = to_point;
                    sliderbutton.to = from_point;
                    sliderbutton.duration = duration;
                    sliderbutton.enabled = false;
                    sliderbutton.cachedTransform.localPosition = to_point;
                }
            }
            if(charaswitch != null)
            {
                charaswitch.SetColor(!CharaSwitch.IsChara ? Color.gray : Color.white);
            }
        }
        public void OnSwitch()
        {
            AudioController.Play("btn");
            // isswitch starts false for each instance, so the first press plays forward; with the
            // endpoints arranged by Init, that moves the slider toward the other state.
            isswitch = !isswitch;
            if(sliderbutton != null)
            {
                sliderbutton.Play(isswitch);
            }
            
            CharaSwitch.Change();
            if(charaswitch != null)
            {
                charaswitch.SetColor(!CharaSwitch.IsChara ? Color.gray : Color.white);
            }

            if(manager.GetTextWindow != null && manager.GetTextWindow.IsActive)
            {
                manager.GetTextWindow.OnClose_NoSound();
            }
            if (buttonevent != null)
            {
                buttonevent();
            }
        }

        public void SliderTweenFinish()
        {
        }
    }
}
