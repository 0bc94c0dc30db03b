using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using EscapeSystem;

/// <summary>
/// The inventory bar. Each item holds a frame in the order it was got; getting an item sets the
/// Session flag of its name and using it up clears the flag.
/// </summary>
public class ItemManager : MonoBehaviour
{
    private class Frame
    {
        public string name;
        public bool isused;
    }

    private readonly List<Frame> frames = new List<Frame>();
    private BaseGameManager manager;

    /// <summary>
    /// Name of the selected item; empty when none is selected.
    /// </summary>
    public string SelectedItem { get; private set; } = string.Empty;

    public void Init(BaseGameManager _manager)
    {
        manager = _manager;
    }

    public void ItemGet(string id, string name)
    {
        ItemGet(id, name, true);
    }

    /// <summary>
    /// id names the item's picture, which has no art here; iseffect false gets the item without
    /// the get sound. An item that is still in its frame
    /// (used to frame) is made whole again rather than given a second frame.
    /// </summary>
    public void ItemGet(string id, string name, bool iseffect)
    {
        Frame frame = frames.Find(f => f.name == name);
        if (frame == null)
        {
            frame = new Frame { name = name };
            frames.Add(frame);
        }
        frame.isused = false;
        Session.SetBool(name, true);
        if (iseffect) AudioController.Play("item_get");
    }

    public void ItemUsed(params string[] names)
    {
        frames.RemoveAll(f => names.Contains(f.name));
        foreach (string name in names) Session.SetBool(name, false);
        if (names.Contains(SelectedItem)) SelectedItem = string.Empty;
    }

    /// <summary>
    /// Marks the item used but keeps it in its frame, where it can still be selected.
    /// </summary>
    public void ItemUsedToFrame(string name)
    {
        Frame frame = frames.Find(f => f.name == name);
        if (frame != null) frame.isused = true;
    }

    public bool IsItem(string name)
    {
        return frames.Exists(f => f.name == name);
    }

    /// <summary>
    /// The player's tap on an item frame: selects that item, or opens its close-up when it is
    /// already selected.
    /// </summary>
    public void OnItemClick(int index)
    {
        if (index >= frames.Count) return;
        string name = frames[index].name;
        if (SelectedItem == name)
        {
            manager.GetUpScreen.Show(name);
            return;
        }
        AudioController.Play("btn");
        SelectedItem = name;
    }

    /// <summary>
    /// The bar as the player sees it: frame number, name, and whether it is used.
    /// </summary>
    public override string ToString()
    {
        return string.Join(" ", frames.Select((f, i) => PublicMethod.StringBuild(i, ":", f.name, f.isused ? "(使用済)" : "", f.name == SelectedItem ? "*" : "")));
    }
}

/// <summary>
/// The item close-up screen: shows one item at a time, with its view when the scene has one.
/// </summary>
public class UpScreenManager : MonoBehaviour
{
    private string uptag = string.Empty;

    public string GetUpObjTag { get { return uptag; } }

    public void Show(string tag)
    {
        Show(true, tag);
    }

    public void Show(bool issound, string tag)
    {
        Close(false);
        if (issound) AudioController.Play("up");
        uptag = tag;
        UpObj view = FindView(tag);
        if (view != null) view.Show();
    }

    /// <summary>
    /// The close button's handler.
    /// </summary>
    public void Close()
    {
        Close(true);
    }

    public void AllClose(bool issound)
    {
        Close(issound);
    }

    /// <summary>
    /// The items are gone: a view of one of them that is open closes.
    /// </summary>
    public void RemoveUpObj(params string[] tags)
    {
        if (tags.Contains(uptag)) Close(false);
    }

    private void Close(bool issound)
    {
        if (uptag.Length == 0) return;
        if (issound) AudioController.Play("btn_close");
        UpObj view = FindView(uptag);
        uptag = string.Empty;
        if (view != null) view.Close();
    }

    private static UpObj FindView(string tag)
    {
        return Object.FindObjectsOfType<UpObj>(true).FirstOrDefault(v => v.GetUpTag == tag);
    }
}
