using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A tappable object of a room, with its sprite, collider and animator on the same object.
/// </summary>
public class BgObjEvent : MonoBehaviour, IStageObject
{
    public bool IsActive
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    public bool IsRender
    {
        get { return GetSpriteRenderer.enabled; }
        set { GetSpriteRenderer.enabled = value; }
    }

    public bool IsColl
    {
        get { return GetComponent<Collider2D>().enabled; }
        set { GetComponent<Collider2D>().enabled = value; }
    }

    public Vector3 LocalPosition
    {
        get { return transform.localPosition; }
        set { transform.localPosition = value; }
    }

    public SpriteRenderer GetSpriteRenderer { get { return GetComponent<SpriteRenderer>(); } }
    public Transform Parent { get { return transform.parent; } }
    public GameObject CacheGameObject { get { return gameObject; } }

    public void AnimaPlay(string state)
    {
        GetComponent<Animator>().Play(state);
    }

    public void AnimaPlay(string state, int layer)
    {
        GetComponent<Animator>().Play(state, layer);
    }

    /// <summary>
    /// Joins the room's objects, whose colliders BgObjManager.IsCollLock switches.
    /// </summary>
    public void Init(BaseGameManager manager)
    {
        manager.GetBgObj.Add(this);
    }
}

/// <summary>
/// A tappable object inside a close-up.
/// </summary>
public class UpObjEvent : BgObjEvent
{
}

/// <summary>
/// One view of the item close-up screen, shown for the item named by uptag.
/// </summary>
public class UpObj : MonoBehaviour
{
    [SerializeField]
    private string uptag;

    private Action closeevent;

    public string GetUpTag { get { return uptag; } }

    public void SetCloseEvent(Action action)
    {
        closeevent = action;
    }

    public void Show()
    {
        gameObject.SetActive(true);
    }

    public void Close()
    {
        gameObject.SetActive(false);
        if (closeevent != null) closeevent();
    }
}

/// <summary>
/// Which room is shown: GetBgTag names it, GetBgName is the name the location bar shows.
/// </summary>
public class BgObjManager : MonoBehaviour
{
    private string bgtag = string.Empty;
    private string bgname = string.Empty;
    private bool iscolllock;
    private readonly List<BgObjEvent> objs = new List<BgObjEvent>();

    public string GetBgTag { get { return bgtag; } }
    public string GetBgName { get { return bgname; } }

    public void Move(string leveltag, string stagetag)
    {
        bgname = leveltag;
        bgtag = stagetag;
    }

    public void Add(BgObjEvent obj)
    {
        objs.Add(obj);
    }

    /// <summary>
    /// While locked, only objects on the Event2D layer keep their colliders.
    /// </summary>
    public bool IsCollLock
    {
        get { return iscolllock; }
        set
        {
            iscolllock = value;
            int layer = LayerMask.NameToLayer("Event2D");
            foreach (var obj in objs)
            {
                if (obj.CacheGameObject.layer != layer) obj.IsColl = !value;
            }
        }
    }
}
