using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using FileProcess;

/// <summary>
/// Shows the pages of one dialogue entry, one page per tap of the player, then closes. The
/// speaker's picture and name show only while the character setting is on.
/// </summary>
public class TextWindow : MonoBehaviour
{
    [SerializeField]
    private UILabel text;//本文
    [SerializeField]
    private UI2DSprite chara;//話す人の絵
    [SerializeField]
    private UILabel charaname;//話す人の名前

    private List<TextData.Page> pages;
    private int page;
    private int serial;

    public bool IsActive
    {
        get { return gameObject.activeSelf; }
        set { gameObject.SetActive(value); }
    }

    /// <summary>
    /// Opens the entry and runs until the player has read it or another window takes its place.
    /// </summary>
    public IEnumerator Show(string sheet, string calltag)
    {
        int mine = ++serial;
        pages = TextData.Get(sheet, calltag);
        page = 0;
        IsActive = pages.Count > 0;
        if (IsActive) PageShow();
        while (IsActive && serial == mine) yield return null;
    }

    /// <summary>
    /// The player's tap on the window: the next page, or closing after the last.
    /// </summary>
    public void OnNext()
    {
        if (page + 1 < pages.Count)
        {
            page++;
            PageShow();
            return;
        }
        AudioController.Play("btn_close");
        OnClose_NoSound();
    }

    public void OnClose_NoSound()
    {
        IsActive = false;
    }

    private void PageShow()
    {
        chara.enabled = UI.CharaSwitch.IsChara;
        charaname.enabled = UI.CharaSwitch.IsChara;
        charaname.text = pages[page].speaker;
        text.text = pages[page].text;
    }
}

namespace FileProcess
{
    /// <summary>
    /// Reads the dialogue data (Resources "dialogue"): one page a row, sheet, calltag, speaker
    /// and text split by tabs; the rows of one key are its pages in order.
    /// </summary>
    public static class TextData
    {
        public class Page
        {
            public string speaker;
            public string text;
        }

        private static Dictionary<string, List<Page>> data;

        public static List<Page> Get(string sheet, string calltag)
        {
            if (data == null) Load();
            List<Page> pages;
            if (!data.TryGetValue(sheet + "\t" + calltag, out pages))
            {
                Debug.Log("no dialogue for " + sheet + " " + calltag);
                return new List<Page>();
            }
            return pages;
        }

        private static void Load()
        {
            data = new Dictionary<string, List<Page>>();
            foreach (string line in Resources.Load<TextAsset>("dialogue").text.Split('\n'))
            {
                string[] cells = line.TrimEnd('\r').Split('\t');
                if (line.StartsWith("#") || cells.Length < 4) continue;
                string key = cells[0] + "\t" + cells[1];
                if (!data.ContainsKey(key)) data[key] = new List<Page>();
                data[key].Add(new Page { speaker = cells[2], text = cells[3] });
            }
        }
    }
}
