/*
 * Tests UI parts on a started stage: UINingu and its tools with drag and drop, the character
 * switch, the tutorial, the location bar, the phone mail, and the AnimationPlay, EnableInChild and
 * NGUIChildColor parts. Parts outside a stage come from Empty and Made.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using Malee;
using TMPro;
using UI;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class UITests
{
    static ReorderableArray<DragDropNingu> Tools(UINingu ningu) => Look.F<ReorderableArray<DragDropNingu>>(ningu, "items");

    /// <summary>
    /// GetItems shows only the tools whose indexes it is given. With 1 and 3, the first five read
    /// false, true, false, true, false, and the indexer gives true for 3.
    /// </summary>
    [Fact]
    public void GetItemsRevealsOnlyThoseTools()
    {
        var host = Look.Start(4, out _);
        var ningu = host.Ui<UINingu>();
        ningu.GetItems(1, 3);
        Assert.Equal(new[] { false, true, false, true, false }, Tools(ningu).Take(5).Select(t => t.IsActive));
        Assert.True(ningu[3]);
    }

    /// <summary>
    /// The IGetNingu coroutine is started by hand, and one second of waiting lets it run. Input
    /// stays blocked until the scroll's open animation ends.
    /// </summary>
    [Fact]
    public void GetNinguRevealsTheToolAndOpensTheScroll()
    {
        var host = Look.Start(4, out _);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext");
        var ningu = host.Ui<UINingu>();
        ningu.StartCoroutine(ningu.IGetNingu(UINingu.Index.火遁, null));
        host.Do("wait 1");
        Assert.True(Tools(ningu)[(int)UINingu.Index.火遁].IsActive);
        Assert.True(ningu.IsOpen);
        Assert.Equal("火遁(忍具)", host.Manager.GetUpScreen.GetUpObjTag);
        Assert.False(InputEventTrigger.IsEvent);
        host.Do("anim UINingu.OpenFinish");
        Assert.True(InputEventTrigger.IsEvent);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// The second tap comes before OpenFinish and is dropped, so only one scroll_anima line prints.
    /// Once the animation ends, a tap closes the scroll.
    /// </summary>
    [Fact]
    public void ScrollIgnoresTapsUntilItsAnimationEnds()
    {
        var host = Look.Start(4, out var output);
        var ningu = host.Ui<UINingu>();
        host.Do("tap UINingu.OnScroll", "tap UINingu.OnScroll");
        Assert.True(ningu.IsOpen);
        Assert.Single(output.ToString().Split('\n'), l => l.StartsWith("[anim] scroll_anima"));
        host.Do("anim UINingu.OpenFinish", "tap UINingu.OnScroll");
        Assert.False(ningu.IsOpen);
        Assert.EndsWith("[anim] scroll_anima: close", output.ToString().TrimEnd());
        Assert.Contains("[anim] scroll_anima: open", output.ToString());
    }

    /// <summary>
    /// drop is 20 units right and up of the tool. It is mapped through the UI camera's viewport to
    /// a background camera world point, where the target goes, or to the mirrored point when over
    /// is false. The two (10, 10) drags match that offset, and either way the tool ends used at
    /// scale 1.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void DragReleasedOverNinguTargetRaisesRelease(bool over)
    {
        var host = Look.Start(4, out _);
        var ningu = host.Ui<UINingu>();
        ningu.GetItems(0);
        var tool = Tools(ningu)[0];
        var drop = tool.transform.position + new Vector3(20f, 20f, 0f);
        var at = host.Manager.GetCameraCon.GetBgCamera.GetCamera.ViewportToWorldPoint(Look.F<Camera>(ningu, "uicamera").WorldToViewportPoint(drop));
        var target = new GameObject("target") { tag = "ningu" };
        target.AddComponent<BoxCollider2D>();
        target.transform.position = over ? new Vector3(at.x, at.y, 0f) : new Vector3(-at.x, -at.y, 0f);
        GameObject hit = null;
        ningu.OnDragDropRelease += (obj, item) => hit = obj;
        tool.OnDrag(new Vector2(10f, 10f));
        tool.OnDrag(new Vector2(10f, 10f));
        tool.OnPress(false);
        Assert.Equal(over ? target : null, hit);
        Assert.True(tool.IsUse);
        Assert.Equal(1f, tool.LocalScale.x);
    }

    [Fact]
    public void CharaSwitchFlipsTheSettingAndSavesIt()
    {
        var host = Look.Start(4, out _);
        Assert.True(CharaSwitch.IsChara);
        host.Do("tap UICharaSwitchButton.OnSwitch");
        // The defaults passed to GetInt are the opposite of the expected values, so each check
        // passes only if the key was saved.
        Assert.Equal((false, 0), (CharaSwitch.IsChara, PlayerPrefs.GetInt("ischara", 1)));
        host.Do("tap UICharaSwitchButton.OnSwitch");
        Assert.Equal((true, 1), (CharaSwitch.IsChara, PlayerPrefs.GetInt("ischara", 0)));
    }

    [Fact]
    public void CharaSwitchClosesAnOpenTextWindow()
    {
        var host = Look.Start(2, out _);
        Assert.True(host.Manager.GetTextWindow.IsActive);
        host.Ui<UICharaSwitchButton>().OnSwitch();
        Assert.False(host.Manager.GetTextWindow.IsActive);
    }

    /// <summary>
    /// mark keeps the output length before the commands, so only later lines are checked. The same
    /// text line must appear either way, with the speaker name and sprite only when the switch is
    /// on.
    /// </summary>
    [Theory]
    [InlineData(true, "tap TextWindow.OnNext|tap TextWindow.OnNext")]
    [InlineData(false, "tap UICharaSwitchButton.OnSwitch")]
    public void SpeakerShowsOnlyWhileCharaIsOn(bool on, string lines)
    {
        var host = Look.Start(2, out var output);
        var mark = output.ToString().Length;
        host.Do(lines.Split('|'));
        var page = output.ToString().Substring(mark);
        Assert.Contains("[textwindow.text] この鍵で扉を開けて、牢屋から抜け出そう。", page);
        Assert.Equal(on, page.Contains("[textwindow.charaname] コノハ"));
        Assert.Equal(on, Look.F<UI2DSprite>(host.Manager.GetTextWindow, "chara").enabled);
    }

    /// <summary>
    /// The first Show saves tutorial as 1 and shows the text, and Hide hides body and text. A later
    /// Show brings back only the body, and OnCloseEvent has run once by the end.
    /// </summary>
    [Fact]
    public void TutorialTextShowsOnlyOnTheFirstShow()
    {
        var host = Look.Start(4, out _);
        var tutorial = host.Ui<UITutorial>();
        var text = Look.F<GameObject>(tutorial, "text");
        var body = Look.F<Canvas>(tutorial, "body");
        var closed = 0;
        tutorial.OnCloseEvent += () => closed++;
        tutorial.Show();
        Assert.True(body.enabled && text.activeSelf);
        Assert.Equal(1, PlayerPrefs.GetInt("tutorial"));
        tutorial.Hide();
        Assert.False(body.enabled || text.activeSelf);
        tutorial.Show();
        Assert.True(body.enabled);
        Assert.False(text.activeSelf);
        Assert.Equal(1, closed);
    }

    [Fact]
    public void LocationBarShowsTheRoomNameAtInit()
    {
        var host = Look.Start(2, out var output);
        Assert.Equal("リビング", Look.F<UILabel>(host.Ui<LocationBar>(), "label").text);
        Assert.Contains("[LocationBar.label] リビング", output.ToString());
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void PhoneMailSucceedsOnlyForTheAnswerOrder(bool right)
    {
        var host = Look.Start(7, out var output);
        host.Do(right ? Look.Lines(7, 1, 29).Concat(Look.Lines(7, 33, 38)).ToArray() : Look.Lines(7, 1, 31));
        var phone = Look.F<SmartPhone>(host.Manager, "smartphone");
        Assert.Equal(right, phone.IsSuccess);
        Assert.Equal(!right, Look.F<GameObject>(phone, "faildobj").activeSelf);
        Assert.Equal(right, output.ToString().Contains("[shown] smartphone.successobj"));
        Assert.Equal(right, output.ToString().Contains("[textwindow.text] スマホに返信が来た、「3166」と書いてある。"));
        Assert.Equal(right, output.ToString().Contains("[close-up] 寝室のスマホアップ_正解"));
        Assert.Equal(!right, InputEventTrigger.IsEvent);
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// SceneManager.LoadScene unloads every object, so parts can be built without a stage. The
    /// returned writer collects their prints.
    /// </summary>
    static StringWriter Empty()
    {
        var output = new StringWriter();
        Engine.Out = output;
        Engine.Errors.Clear();
        SceneManager.LoadScene("test");
        return output;
    }

    /// <summary>
    /// Sets private instance fields declared on T itself, since GetField finds no private field of
    /// a base class. A wrong name gives null and then a NullReferenceException.
    /// </summary>
    static T Made<T>(params (string name, object value)[] fields) where T : Component
    {
        var part = new GameObject(typeof(T).Name).AddComponent<T>();
        foreach (var (name, value) in fields)
            typeof(T).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(part, value);
        return part;
    }

    [Fact]
    public void AnimationPlayPlaysTheDefaultOrNamedClip()
    {
        var host = Look.Start(2, out var output);
        var animation = Look.F<Animation>(host.Ui<AnimationPlay>(), "self");
        host.Do("tap AnimationPlay.Play open");
        Assert.Equal("open", animation.clip);
        host.Do("tap AnimationPlay.Play");
        Assert.Equal("", animation.clip);
        Made<AnimationPlay>().Play("open");
        // The two plays of the stage's part give both [animation] lines, so Play on a part with no
        // fields set prints none and logs no error.
        Assert.Equal(2, output.ToString().Split('\n').Count(l => l.StartsWith("[animation]")));
        Assert.Empty(Engine.Errors);
    }

    [Fact]
    public void EnableInChildCopiesTheImageStateEachFrame()
    {
        var host = Look.Start(2, out _);
        var image = Look.F<UnityEngine.UI.Image>(host.Ui<EnableInChild>(), "self");
        var child = Look.F<TextMeshProUGUI>(host.Ui<EnableInChild>(), "child");
        image.enabled = false;
        host.Run(0.05f);
        Assert.False(child.enabled);
        image.enabled = true;
        host.Run(0.05f);
        Assert.True(child.enabled);
    }

    [Fact]
    public void ChildColorColoursEverySpriteAndSkipsNulls()
    {
        Empty();
        // The null slot in childs must be skipped, and SetColor on a part with no childs set must
        // not throw.
        var sprites = new[] { new GameObject("a").AddComponent<UI2DSprite>(), null, new GameObject("b").AddComponent<UI2DSprite>() };
        var color = Made<NGUIChildColor>(("childs", sprites.ToList()));
        color.SetColor(0.5f, 0.5f, 0.5f, 1f);
        Assert.All(sprites.Where(s => s != null), s => Assert.Equal(Color.gray, s.color));
        Made<NGUIChildColor>().SetColor(Color.black);
    }
}
