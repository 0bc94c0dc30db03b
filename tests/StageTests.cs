/*
 * Plays whole stage play files through Play.Through and checks the end state. This covers no
 * engine errors and the clear flag saved as 1, then the clear screen, final room and items left,
 * or for stage 8 the Result scene.
 */
using System.IO;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class StageTests
{
    /// <summary>
    /// items is the item list's text form, slots written as index:name, and empty when nothing is
    /// held.
    /// </summary>
    [Theory]
    [InlineData(2, "寝室", "")]
    [InlineData(3, "クローゼット", "0:箱*")]
    [InlineData(4, "クローゼット", "0:虫眼鏡")]
    [InlineData(5, "キッチン", "0:布(使用済) 1:レシピ")]
    [InlineData(6, "化粧室", "0:双眼鏡*")]
    [InlineData(7, "バスルーム", "")]
    public void StagePlaysToItsClearScreen(int stage, string room, string items)
    {
        var output = new StringWriter();
        var host = Play.Through(stage, output);
        Assert.Empty(Engine.Errors);
        Assert.Equal(1, PlayerPrefs.GetInt($"stage_{stage}_clear"));
        Assert.True(host.Manager.GetClear.gameObject.activeSelf);
        Assert.Contains($"[clear screen] stage_{stage} cleared", output.ToString());
        Assert.Equal(room, host.Manager.GetBgObj.GetBgTag);
        Assert.Equal(items, host.Manager.GetItem.ToString());
    }

    [Fact]
    public void Stage8PlaysToItsEndingAndTheResultScene()
    {
        var host = Play.Through(8);
        Assert.Empty(Engine.Errors);
        Assert.Equal(1, PlayerPrefs.GetInt("stage_8_clear"));
        Assert.True(host.Manager.IsCleared);
        Assert.Equal("Result", SceneManager.GetActiveScene().name);
        Assert.Equal("0:双眼鏡", host.Manager.GetItem.ToString());
    }

    /// <summary>
    /// After only seven lines of stage 7, moving left and tapping the door changes the room to
    /// バスルーム.
    /// </summary>
    [Fact]
    public void Stage7DoorOnceOpenedLeadsToTheBathroom()
    {
        var host = Look.Start(7, out _);
        host.Do(Look.Lines(7, 1, 7));
        host.Do("tap UIBottombar.OnLeft", "tap Stage07.OnDoor");
        Assert.Equal("バスルーム", host.Room());
        Assert.Empty(Engine.Errors);
    }
}
