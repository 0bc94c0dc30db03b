/*
 * Manages a scrolling panel of tool icons: which icons are shown, opening and closing the scroll
 * by animation, and mapping a dragged icon onto the background scene to find what lies under it.
 * Icons call OnItemPress, OnItemDragDropMove and OnItemDragDropRelease, which forward to the
 * OnPress, OnDragDropMove and OnDragDropRelease events. Init must run first, because it stores the
 * manager and background camera used by IGetNingu and the hit test. IsPlaying blocks OnScroll
 * until OpenFinish or CloseFinish clears it.
 */
using UnityEngine;
using System.Collections;
using System;
using Malee;

public class UINingu : MonoBehaviour ,UI.IUIObject
{
    [Serializable]
    public class DragDropNinguList : ReorderableArray<DragDropNingu> { }

    /// <summary>
    /// The values are positions in items, so IGetNingu and IsIndexCheck rely on the list order
    /// matching them.
    /// </summary>
    public enum Index 
    {
        口寄せ =0,
        木遁=1,
        火遁=2,
        風遁=3,
        水遁=4,
        手裏剣=5,
        忍者刀=6,
    }

    [SerializeField]
    UIWidget body;

    [SerializeField]
    Animator scroll_anima;

    [SerializeField]
    UIScrollView scroll;

    [SerializeField]
    UIGrid grid;


    [Reorderable]
    [SerializeField]
    DragDropNinguList items;

    /// <summary>
    /// Only full alpha reads as active, and setting it writes either 1 or 0.
    /// </summary>
    public bool IsActive
    {
        get { return body.alpha >= 1f; }
        set { body.alpha = (value == true ? 1f : 0f); }
    }

    /// <summary>
    /// An index at or past the count reads false and skips the write, but the layout is refreshed
    /// on every set.
    /// </summary>
    public bool this[int index]
    {
        get
        {
            bool ret = false;

            if (items.Count > index)
                ret = items[index].IsActive;

            return ret;
        }

        set
        {
            if (items.Count > index)
                items[index].IsActive = value;

            ScrollUpdate();
        }
    }

    public const string DefaultTag = "Untagged";

    BaseGameManager manager;
    
    [SerializeField]
    private UnityEngine.Camera uicamera;

    private UnityEngine.Camera bgcamera;
    
    public bool IsOpen { get; set; }

    public bool IsPlaying { get; private set; }

    public bool IsLock { get; set; }

    public void Init(BaseGameManager _manager)
    {
        IsOpen = false;
        manager = _manager;
        bgcamera = manager.GetCameraCon.GetBgCamera.GetCamera;
        
        // In scene ID 1 the panel starts hidden, and IGetNingu shows it when a tool is gained.
        if (SceneMerge.GetActiveSceneID() == 1)
            IsActive = false;
    }

    public void OnScroll()
    {
        if (IsPlaying || IsLock)
            return;

        ScrollSwitch();
    }

    /// <summary>
    /// IsOpen flips as the animation starts, so it holds the target state. The scroll sound is
    /// stopped before replaying, so it restarts instead of overlapping.
    /// </summary>
    public void ScrollSwitch()
    {
        IsPlaying = true;
        string anima = IsOpen == false ? "open" : "close";
        IsOpen = !IsOpen;

        if (AudioController.IsPlaying("scroll")) AudioController.Stop("scroll");
        AudioController.Play("scroll");

        scroll_anima.Play(anima);
    }




    void ScrollUpdate()
    {
        scroll.UpdatePosition();
        grid.Reposition();
    }



    void OpenFinish()
    {
        IsPlaying = false;
        ScrollUpdate();
    }

    void CloseFinish()
    {
        IsPlaying = false;
    }



    /// <summary>
    /// Locks input and shows the given dialogue, or waits half a second when calltag is null or
    /// empty. It then shows the tool's close-up and enables its icon. If the scroll is closed, it
    /// opens it and waits until IsPlaying clears before relaying the grid and unlocking.
    /// </summary>
    public IEnumerator IGetNingu(Index index,string calltag)
    {
        manager.EventLock(true, true);

        if (!string.IsNullOrEmpty(calltag))
            yield return manager.TextWindowEventShow_Stage(calltag);
        else
            yield return CoroutineCommon.Wait(0.5f);

        manager.EventLock(true, true);
        
        if (SceneMerge.GetActiveSceneID() == 1)
            IsActive = true;

        yield return CoroutineCommon.Wait(0.5f);

        string upname = string.Empty;

        if (index ==Index.口寄せ)   upname = "口寄せ(忍具)";
        else if (index == Index.忍者刀) upname = "忍者刀(忍具)";
        else if (index == Index.手裏剣) upname = "手裏剣(忍具)";
        else if (index == Index.木遁)   upname = "木遁(忍具)";
        else if (index == Index.水遁)   upname = "水遁(忍具)";
        else if (index == Index.火遁)   upname = "火遁(忍具)";
        else if (index == Index.風遁)   upname = "風遁(忍具)";

        manager.GetUpScreen.Show(false, upname);

        manager.EventLock(true, true);
        items[(int)index].IsActive = true;

        if (IsOpen == false)
        {
            ScrollSwitch();
            yield return new WaitWhile(() => IsPlaying);
        }

        grid.Reposition();

        yield return null;
        manager.EventLock(false, true);
    }

    

    /// <summary>
    /// Turns the icon's UI position into viewport coordinates, then into the background camera's
    /// world space with z set to 0. Returns the 2D collider at that point, or null.
    /// </summary>
    Collider2D IsItemHit(DragDropNingu item)
    {
        Vector3 v = uicamera.WorldToViewportPoint(item.transform.position);
        Vector3 point = bgcamera.ViewportToWorldPoint(v);
        point.z = 0f;
        return Physics2D.OverlapPoint(point);
    }

    /// <summary>
    /// For example, GetItems(0, 5) shows the icons at positions 0 and 5, then repositions the grid
    /// once.
    /// </summary>
    public void GetItems(params int[] indexs)
    {
        for (int i = 0; i < indexs.Length; i++)
            items[indexs[i]].IsActive = true;

        grid.Reposition();
    }

    private void OnEvent(ItemEvent onevent, GameObject hitobj, DragDropNingu item)
    {
        if (onevent != null)
            onevent(hitobj, item);
    }

    public void OnItemPress(DragDropNingu item)
    {
        if (OnPress != null)
            OnPress(item);
    }

    /// <summary>
    /// Hovering over a "ningu"-tagged collider marks the item usable and forwards the move event.
    /// Anywhere else marks it unusable, so a release there is ignored.
    /// </summary>
    public void OnItemDragDropMove(DragDropNingu item)
    {
        Collider2D hit_item = IsItemHit(item);

        if (hit_item)
        {
            GameObject hitobj = hit_item.gameObject;

            if (hitobj != null)
                if (hitobj.tag == "ningu")
                {
                    item.IsUse = true;
                    OnEvent(OnDragDropMove, hitobj, item);
                    return;
                }
        }

        item.IsUse = false;
    }



    public delegate void ItemEvent(GameObject hitobj, DragDropNingu item);

    public event System.Action<DragDropNingu> OnPress;

    public event ItemEvent OnDragDropMove;


    public void OnItemDragDropRelease(GameObject surface, DragDropNingu item)
    {
        // A drop counts only if the last move found a "ningu" collider, and an uncounted drop
        // returns before the layout refresh. The hit is tested again here, so no collider means no
        // event.
        if (item.IsUse == false)    return;

        Collider2D hit_item = IsItemHit(item);

        if (hit_item)
        {
            GameObject hitobj = hit_item.gameObject;

            if (item.IsUse == true)
                OnEvent(OnDragDropRelease, hitobj, item);
        }
    
        ScrollUpdate();
    }
    
    public event ItemEvent OnDragDropRelease;
}
