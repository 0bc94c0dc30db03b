using System;
using UnityEngine;

namespace UI
{
    /// <summary>
    /// A UI part that needs the manager; UIManager.Init hands it to every one under it.
    /// </summary>
    public interface IUIObject
    {
        void Init(BaseGameManager _manager);
    }

    public enum ToolBarType
    {
        All,
        Bottom,
    }

    public class UIManager : MonoBehaviour
    {
        [SerializeField]
        private UIToolBar toolbar;

        public UIToolBar ToolBar { get { return toolbar; } }

        public void Init(BaseGameManager _manager)
        {
            var objs = GetComponentsInChildren<IUIObject>(true);
            for (int i = 0; i < objs.Length; i++)
            {
                objs[i].Init(_manager);
            }
        }
    }

    /// <summary>
    /// The tool bars: the bottom bar (back and arrows) and the item bar, each shown or hidden and
    /// taking taps or not; and the location name.
    /// </summary>
    public class UIToolBar : MonoBehaviour
    {
        [SerializeField]
        private UIBottombar bottombar;
        [SerializeField]
        private ItemManager itembar;
        [SerializeField]
        private UILabel location;

        public UIBottombar Bottombar { get { return bottombar; } }

        /// <summary>
        /// カーソルの当たり判定: puts the bars' hit areas back under the cursor.
        /// </summary>
        public void SetLocation()
        {
            IsToolBarCollActive(ToolBarType.All, true);
        }

        public void SetLocation(string name)
        {
            location.text = name;
        }

        public void IsToolBarActive(ToolBarType type, bool isactive)
        {
            bottombar.gameObject.SetActive(isactive);
            if (type == ToolBarType.All) itembar.gameObject.SetActive(isactive);
        }

        public void IsToolBarCollActive(ToolBarType type, bool isactive)
        {
            bottombar.GetComponent<Collider2D>().enabled = isactive;
            if (type == ToolBarType.All) itembar.GetComponent<Collider2D>().enabled = isactive;
        }
    }

    /// <summary>
    /// The bottom bar: back and the two arrows, with the handlers of the player's taps on them.
    /// </summary>
    public class UIBottombar : MonoBehaviour
    {
        [Serializable]
        public class ArrowObj
        {
            [SerializeField]
            private UIButtonObj button;

            public UIButtonObj Button { get { return button; } }

            public bool IsActive
            {
                get { return button.IsActive; }
                set { button.IsActive = value; }
            }

            /// <summary>
            /// The action gets the arrow's name.
            /// </summary>
            public void SetEvent(Action<string> action)
            {
                button.OnEvent += () => action(button.name);
            }
        }

        public UIButtonObj back;
        [SerializeField]
        private ArrowObj leftarrow;
        [SerializeField]
        private ArrowObj rightarrow;

        public ArrowObj LeftArrow { get { return leftarrow; } }
        public ArrowObj RightArrow { get { return rightarrow; } }

        public void OnBack()
        {
            back.OnClick();
        }

        public void OnLeft()
        {
            leftarrow.Button.OnClick();
        }

        public void OnRight()
        {
            rightarrow.Button.OnClick();
        }
    }

    public class UIButtonObj : MonoBehaviour
    {
        public event Action OnEvent;

        public bool IsActive
        {
            get { return gameObject.activeSelf; }
            set { gameObject.SetActive(value); }
        }

        /// <summary>
        /// A hidden button takes no tap.
        /// </summary>
        public void OnClick()
        {
            if (IsActive && OnEvent != null) OnEvent();
        }
    }
}
