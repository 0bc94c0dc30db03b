/*
 * Shows the current background's name in a label on Init.
 */
using UnityEngine;

public class LocationBar : MonoBehaviour ,UI.IUIObject
{
    [SerializeField]
    UILabel label;

    public void Init(BaseGameManager _manager)
    {
        label.text = _manager.GetBgObj.GetBgName;
    }
}
