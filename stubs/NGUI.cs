// Stand-in for NGUI, the UI plug-in (global namespace): widgets keep their alpha, colour and
// text (a label prints its new text while it is on screen), the grid lays its active children out
// in a row, the position tween moves its transform over its duration, and a drag-drop item turns
// the host's press and drag into its OnDragDrop calls.
using UnityEngine;

public class UIWidget : MonoBehaviour
{
    public float alpha { get; set; } = 1f;
    public Color color { get; set; } = Color.white;
    public GameObject cachedGameObject { get { return gameObject; } }

    public void SetActive(bool state)
    {
        gameObject.SetActive(state);
    }
}

public class UI2DSprite : UIWidget { }

public class UILabel : UIWidget
{
    string value = "";

    public string text
    {
        get { return value; }
        set
        {
            this.value = value;
            if (enabled && gameObject.activeInHierarchy) Engine.Log($"[{name}] {value}");
        }
    }
}

public class UIScrollView : MonoBehaviour
{
    /// <summary>Keeps the scroll bars in step with the content; there are no bars to move here.</summary>
    public void UpdatePosition() { }
}

public class UIGrid : MonoBehaviour
{
    public float cellWidth { get; set; } = 1f;

    /// <summary>Places the active children in a row, one cell apart.</summary>
    public void Reposition()
    {
        var x = 0f;
        for (var i = 0; i < transform.childCount; i++)
        {
            var child = transform.GetChild(i);
            if (!child.gameObject.activeSelf) continue;
            child.localPosition = new Vector3(x, 0f, 0f);
            x += cellWidth;
        }
    }
}

public class TweenPosition : MonoBehaviour
{
    public Vector3 from, to;
    public float duration = 1f;
    float factor;
    bool forward = true;

    public Transform cachedTransform { get { return transform; } }

    public void Play(bool forward)
    {
        this.forward = forward;
        enabled = true;
    }

    public void ResetToBeginning()
    {
        factor = forward ? 0f : 1f;
        cachedTransform.localPosition = Vector3.Lerp(from, to, factor);
    }

    void Update()
    {
        factor = System.Math.Clamp(factor + (forward ? 1f : -1f) * Time.deltaTime / duration, 0f, 1f);
        cachedTransform.localPosition = Vector3.Lerp(from, to, factor);
        if (factor == (forward ? 1f : 0f)) enabled = false;
    }
}

public class UIDragDropItem : MonoBehaviour
{
    bool dragging;

    protected Transform mTrans { get { return transform; } }

    protected virtual void OnDragDropStart() { dragging = true; }

    protected virtual void OnDragDropMove(Vector2 delta)
    {
        mTrans.localPosition += delta;
    }

    protected virtual void OnDragDropRelease(GameObject surface) { dragging = false; }

    /// <summary>Touch input: the finger moved by delta; the first move starts the drag.</summary>
    public void OnDrag(Vector2 delta)
    {
        if (!dragging) OnDragDropStart();
        if (dragging) OnDragDropMove(delta);
    }

    /// <summary>Touch input: the finger went down (true) or up (false); up ends a drag.</summary>
    public void OnPress(bool isPressed)
    {
        if (!isPressed && dragging) OnDragDropRelease(null);
    }
}
