/*
 * Checks single game rules by starting a stage through Look.Start, replaying a slice of that
 * stage's play file and then sending tap and anim commands. Results are read from private fields
 * with Look.F, from the item list's text form, from Session and PlayerPrefs, and from the printed
 * output.
 */
using System.Collections.Generic;
using System.Linq;
using EscapeSystem;
using UnityEngine;
using Xunit;

public class RuleTests
{
    /// <summary>
    /// The text window line printed when an entered code is rejected; it may appear anywhere in the
    /// output.
    /// </summary>
    const string Failed = "[textwindow.text] 番号が合わない、もう一度考えよう。";

    /// <summary>
    /// With 5 taps the digits 1 to 5 stay on the display and nothing is rejected. With 6 taps the
    /// code 123456 is complete, the display is emptied and the rejection prints. In both cases
    /// IsAnswer stays false.
    /// </summary>
    [Theory]
    [InlineData(5, "12345", false)]
    [InlineData(6, "", true)]
    public void OnlyAWrongFullCodeClearsTheLockAndFails(int digits, string display, bool failed)
    {
        var host = Look.Start(2, out var output);
        host.Do(Look.Lines(2, 1, 22));
        host.Do(Enumerable.Range(1, digits).Select(d => "tap CountLock.OnNumber " + d).ToArray());
        var shelflock = Look.F<CountLock>(host.Manager, "shelf_lock");
        Assert.Equal(display, Look.F<UILabel>(shelflock, "display").text);
        Assert.Equal(failed, output.ToString().Contains(Failed));
        Assert.False(shelflock.IsAnswer);
    }

    /// <summary>
    /// These cases show that order and length both count: {3,3,1} against {1,3,3} fails on order,
    /// and {3,3} against {3,3,1} fails on length.
    /// </summary>
    [Theory]
    [InlineData(new[] { 3, 3, 1 }, new[] { 3, 3, 1 }, true)]
    [InlineData(new[] { 3, 3, 1 }, new[] { 1, 3, 3 }, false)]
    [InlineData(new[] { 3, 3 }, new[] { 3, 3, 1 }, false)]
    public void ListEqualNeedsTheSameItemsInOrder(int[] list, int[] other, bool equal)
    {
        Assert.Equal(equal, MyExtention.MyExtention.ListEqual(list.ToList(), other.ToList()));
    }

    static readonly string[] Web = { "tap Stage03.OnSpiderweb", "anim Stage03.SpriderwebFinish", "tap TextWindow.OnNext", "tap TextWindow.OnNext" };
    static readonly string[] Box = { "tap Stage03.OnBox", "tap TextWindow.OnNext" };

    /// <summary>
    /// In either order, 箒 is still held after the first use. It is gone after the second, with its
    /// session flag cleared, and 蝶 and 箱 are held at the end.
    /// </summary>
    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void BroomIsUsedUpOnlyBySecondOfItsTwoUses(bool webfirst)
    {
        var host = Look.Start(3, out _);
        host.Do(Look.Lines(3, 1, 10));
        host.Do(webfirst ? Web : Box);
        Assert.True(host.Manager.GetItem.IsItem("箒"));
        host.Do(webfirst ? Box : Web);
        Assert.False(host.Manager.GetItem.IsItem("箒"));
        Assert.False(Session.GetBool("箒"));
        Assert.True(host.Manager.GetItem.IsItem("蝶") && host.Manager.GetItem.IsItem("箱"));
        Assert.Empty(Engine.Errors);
    }

    static bool Powered(Host host) => Look.F<BgObjEvent>(host.Manager, "smartphone_bg").IsActive;

    /// <summary>
    /// Using the charger with only the part from slot first leaves the phone off. The list then
    /// holds 充電プラグ in slot 0 if slot 0 was tapped, or 充電ケーブル if slot 1 was. Using that part then
    /// powers the phone.
    /// </summary>
    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void PhonePowersOnlyWhenPlugAndCableAreBothSet(int first)
    {
        var host = Look.Start(7, out _);
        host.Do(Look.Lines(7, 1, 19));
        host.Do("tap ItemManager.OnItemClick " + first, "tap Stage07.OnUseCharger");
        Assert.False(Powered(host));
        Assert.Equal("0:" + (first == 0 ? "充電プラグ" : "充電ケーブル") + " 1:かぼちゃ", host.Manager.GetItem.ToString());
        host.Do("tap ItemManager.OnItemClick 0", "tap Stage07.OnUseCharger");
        Assert.True(Powered(host));
        Assert.True(Look.F<BgObjEvent>(host.Manager, "charge_plug").IsActive && Look.F<BgObjEvent>(host.Manager, "chargecable").IsActive);
    }

    /// <summary>
    /// Tapping slot 1 twice, then slot 0, and then OnPlugtoCable joins the parts into 充電器. One use
    /// of it powers the phone and removes it from the items.
    /// </summary>
    [Fact]
    public void JoinedChargerPowersThePhoneAtOnce()
    {
        var host = Look.Start(7, out _);
        host.Do(Look.Lines(7, 1, 19));
        host.Do("tap ItemManager.OnItemClick 1", "tap ItemManager.OnItemClick 1", "tap ItemManager.OnItemClick 0", "tap Stage07.OnPlugtoCable", "tap TextWindow.OnNext");
        Assert.Equal("0:かぼちゃ 1:充電器", host.Manager.GetItem.ToString());
        host.Do("tap ItemManager.OnItemClick 1", "tap Stage07.OnUseCharger");
        Assert.True(Powered(host));
        Assert.Equal("0:かぼちゃ", host.Manager.GetItem.ToString());
    }

    /// <summary>
    /// One tap lifts pumpkin 2 to a local y of 0.2, and a second tap puts it back at (2, 0, 0) with
    /// the points unchanged. Tapping 0 then 4 swaps them, so the points read 4,1,2,3,0 and their x
    /// positions become 4 and 0.
    /// </summary>
    [Fact]
    public void SecondTapPutsThePumpkinBackOrSwapsTheTwo()
    {
        var host = Look.Start(7, out _);
        host.Do(Look.Lines(7, 1, 26));
        host.Do("tap Stage07.OnPumpkin 2");
        var row = Look.F<List<Stage07.SubList>>(host.Manager, "pumpkins")[0];
        Assert.Equal(0.2f, row[2].LocalPosition.y, 4);
        host.Do("tap Stage07.OnPumpkin 2");
        Assert.Equal(new[] { 0, 1, 2, 3, 4 }, Look.F<List<int>>(host.Manager, "pumpkin_points"));
        Assert.Equal(new Vector3(2f, 0f, 0f), row[2].LocalPosition);
        host.Do("tap Stage07.OnPumpkin 0", "tap Stage07.OnPumpkin 4");
        Assert.Equal(new[] { 4, 1, 2, 3, 0 }, Look.F<List<int>>(host.Manager, "pumpkin_points"));
        Assert.Equal(new Vector3(4f, 0f, 0f), row[0].LocalPosition);
        Assert.Equal(new Vector3(0f, 0f, 0f), row[4].LocalPosition);
    }

    [Fact]
    public void ClearDeletesSessionFlagsButNotPlayerPrefs()
    {
        var host = Look.Start(4, out _);
        var sb = host.Behavior();
        sb.SetOnFlag("test_flag");
        sb.SetOnData("test_data");
        Assert.True(Session.GetBool("test_flag"));
        sb.Clear();
        Assert.False(Session.GetBool("test_flag"));
        Assert.Equal(1, PlayerPrefs.GetInt("test_data"));
    }
}
