/*
 * Look holds the shared helpers: starting a stage with its output kept, slicing a play file,
 * reading a named field, and reaching the manager's StageBehavior, UI parts and current room. The
 * tests use them for arrow moves, locked doors, the input lock, shelf drawers, the freezer, the
 * light switch and the pumpkin bandage.
 */
using System.Collections;
using System.IO;
using System.Linq;
using UnityEngine;
using Xunit;

static class Look
{
    public static Host Start(int stage, out StringWriter output)
    {
        output = new StringWriter();
        return Play.Start(stage, output);
    }

    /// <summary>
    /// from and to are 1-based and both included. From 1 to 22 takes array indices 0 to 21, which
    /// is 22 lines. A to past the end of the file throws.
    /// </summary>
    public static string[] Lines(int stage, int from, int to)
    {
        return File.ReadAllLines(Path.Combine("play", $"stage_{stage}.txt"))[(from - 1)..to];
    }

    public static T F<T>(object owner, string name) => Scene.Field<T>(owner, name);

    /// <summary>
    /// Only active children are searched here, unlike Ui, which passes true to include inactive
    /// ones.
    /// </summary>
    public static StageBehavior Behavior(this Host host) => host.Manager.GetComponentInChildren<StageBehavior>();

    public static T Ui<T>(this Host host) => host.Manager.GetUIManager.GetComponentInChildren<T>(true);

    public static string Room(this Host host) => host.Manager.GetBgObj.GetBgTag;

    /// <summary>Whether the open half of a closed/open pair shows; the two halves never show together.</summary>
    public static bool Opened(object pair)
    {
        // pair must hold BgObjEvent items, with the closed half first and the open half second.
        // The assert fails if both or neither show, and the result is whether the open half shows.
        var halves = ((IEnumerable)pair).Cast<BgObjEvent>().ToList();
        Assert.NotEqual(halves[0].IsActive, halves[1].IsActive);
        return halves[1].IsActive;
    }
}

public class StageBehaviorTests
{
    /// <summary>
    /// After two text-window taps in stage 5 the arrows lead through 寝室, リビング, エントランス, リビング and 寝室
    /// with no close-up open. At エントランス only the back arrow shows.
    /// </summary>
    [Fact]
    public void ArrowsMoveBetweenRoomsAsRouted()
    {
        var host = Look.Start(5, out _);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext");
        var sb = host.Behavior();
        foreach (var (arrow, room) in new[] { ("OnBack", "寝室"), ("OnLeft", "リビング"), ("OnLeft", "エントランス"), ("OnBack", "リビング"), ("OnRight", "寝室") })
        {
            host.Do("tap UIBottombar." + arrow);
            Assert.Equal(room, host.Room());
            Assert.False(host.Manager.IsBgUp);
            if (room == "エントランス") Assert.Equal((true, false, false), (sb.back.IsActive, sb.leftarrow.IsActive, sb.rightarrow.IsActive));
        }
        Assert.Empty(Engine.Errors);
    }

    /// <summary>
    /// Each row gives a stage, its commands joined by '|', the close-up that must be the last
    /// printed line, and the room that must stay current.
    /// </summary>
    [Theory]
    [InlineData(2, "tap TextWindow.OnNext|tap TextWindow.OnNext|tap TextWindow.OnNext|tap UIBottombar.OnRight", "リビングの右ドア", "リビング")]
    [InlineData(4, "tap TextWindow.OnNext|tap TextWindow.OnNext|tap UIBottombar.OnLeft|tap UIBottombar.OnLeft", "リビングの左ドア", "リビング")]
    [InlineData(4, "tap TextWindow.OnNext|tap TextWindow.OnNext|tap UIBottombar.OnRight", "寝室の右ドア", "寝室")]
    public void LockedDoorShowsItsCloseUpInsteadOfMoving(int stage, string lines, string closeup, string room)
    {
        var host = Look.Start(stage, out var output);
        host.Do(lines.Split('|'));
        Assert.True(host.Manager.IsBgUp);
        Assert.EndsWith("[close-up] " + closeup, output.ToString().TrimEnd());
        Assert.Equal(room, host.Room());
    }

    [Fact]
    public void RoomTapIsDroppedWhileInputIsLocked()
    {
        var host = Look.Start(2, out var output);
        host.Do("tap StageBehavior.OnBg01_Door");
        Assert.Contains("room input is locked", output.ToString());
        Assert.Equal("リビング", host.Room());
    }

    /// <summary>
    /// Gives one character per drawer row, its initial when open and '-' when closed. With only the
    /// center open this reads "-c-".
    /// </summary>
    static string Drawers(Host host)
    {
        var shelf = Look.F<object>(Look.F<object>(host.Behavior(), "bg02"), "shelf");
        return string.Concat(new[] { "tops", "centers", "bottoms" }.Select(n => Look.Opened(Look.F<object>(shelf, n)) ? n[0] : '-'));
    }

    /// <summary>
    /// Opening one drawer closes the others. The plain shelf switch toggles the top drawer ("t--"
    /// then "---"), and closing the close-up shuts whatever is open.
    /// </summary>
    [Fact]
    public void BedroomShelfKeepsAtMostOneDrawerOpenAndClosesWithItsCloseUp()
    {
        var host = Look.Start(3, out _);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext");
        Assert.Equal("t--", Drawers(host));
        foreach (var (tap, drawers) in new[] { ("OnBg2_RightShelfCenterSwitch true", "-c-"), ("OnBg2_RightShelfBottomSwitch true", "--b"),
                                              ("OnBg2_RightShelfSwitch", "t--"), ("OnBg2_RightShelfSwitch", "---"), ("OnBg2_RightShelfCenterSwitch true", "-c-") })
        {
            host.Do("tap StageBehavior." + tap);
            Assert.Equal(drawers, Drawers(host));
        }
        host.Do("tap Stage03.OnBgUpClose");
        Assert.False(host.Manager.IsBgUp);
        Assert.Equal("---", Drawers(host));
    }

    [Fact]
    public void FreezerOpensAndClosesWithItsCloseUp()
    {
        var host = Look.Start(5, out var output);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext", "tap StageBehavior.OnBgUpShow キッチンの冷蔵庫",
                "tap StageBehavior.OnBg05_FreezerTopOpen", "tap StageBehavior.OnBg05_FreezerBottomOpen");
        var freezer = Look.F<object>(Look.F<object>(host.Behavior(), "bg05"), "freezer");
        Assert.True(Look.Opened(Look.F<object>(freezer, "tops")) && Look.Opened(Look.F<object>(freezer, "bottoms")));
        Assert.Contains("[sound] freezer", output.ToString());
        // The hidden line of the closed top half must come right before the shown line of the open
        // one. Line endings are made \n first so the match holds on any platform.
        Assert.Contains("[hidden] bg05.freezer.tops0\n[shown] bg05.freezer.tops1", output.ToString().ReplaceLineEndings("\n"));
        host.Do("tap Stage05.OnBgUpClose");
        Assert.False(Look.Opened(Look.F<object>(freezer, "tops")) || Look.Opened(Look.F<object>(freezer, "bottoms")));
    }

    /// <summary>
    /// In stage 6, after moving back, the switch turns the light off, shows the bat, flips the
    /// switch sprite and clears IsBg02Light. In stage 4 all four keep their first values.
    /// </summary>
    [Theory]
    [InlineData(6, "tap UIBottombar.OnBack", true)]
    [InlineData(4, "", false)]
    public void LightSwitchWorksOnlyInStage6(int stage, string move, bool switches)
    {
        var host = Look.Start(stage, out _);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext", move, "tap StageBehavior.OnBgUpShow 寝室のスイッチ", "tap StageBehavior.OnBg02_LightSwitch");
        var bg02 = Look.F<object>(host.Behavior(), "bg02");
        Assert.Equal(!switches, Look.F<Light>(bg02, "light").enabled);
        Assert.Equal(switches, Look.F<SpriteRenderer>(bg02, "bat").enabled);
        Assert.Equal(switches, Look.F<BgObjEvent>(bg02, "light_switch").GetSpriteRenderer.flipY);
        Assert.Equal(!switches, host.Behavior().IsBg02Light);
    }

    /// <summary>
    /// The bandage tap prints its line and blocks input. After a page, the animation's end and
    /// another page, every bandage is hidden, st1_pumpkinbandage is saved as 1 and input is free
    /// again.
    /// </summary>
    [Fact]
    public void PumpkinBandageComesOffAfterItsDialogueAndAnimation()
    {
        var host = Look.Start(2, out var output);
        host.Do("tap TextWindow.OnNext", "tap TextWindow.OnNext", "tap TextWindow.OnNext", "tap StageBehavior.OnPumpkinBandage");
        Assert.Contains("[textwindow.text] かぼちゃに巻かれた包帯をほどいてみよう。", output.ToString());
        Assert.False(InputEventTrigger.IsEvent);
        host.Do("tap TextWindow.OnNext", "anim StageBehavior.PumpkinBandageAnimaFinish", "tap TextWindow.OnNext");
        var bandages = Look.F<IEnumerable>(Look.F<object>(host.Behavior(), "bg01"), "pumkin_bandages").Cast<BgObjEvent>();
        Assert.All(bandages, b => Assert.False(b.IsActive));
        Assert.Equal(1, PlayerPrefs.GetInt("st1_pumpkinbandage"));
        Assert.True(InputEventTrigger.IsEvent);
        Assert.Empty(Engine.Errors);
    }
}
