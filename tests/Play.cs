using System.IO;
using EscapeSystem;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>Starts a stage as the start program does, with its prints kept for the test.</summary>
static class Play
{
    public static Host Start(int stage, StringWriter output = null)
    {
        PlayerPrefs.DeleteAll();
        Session.AllDelete();
        Engine.Errors.Clear();
        return Host.Start(stage, output ?? new StringWriter());
    }

    /// <summary>Runs the commands, one a line.</summary>
    public static void Do(this Host host, params string[] lines)
    {
        foreach (var line in lines) host.Do(line);
    }

    /// <summary>Starts the stage and plays its whole file from example/play.</summary>
    public static Host Through(int stage, StringWriter output = null)
    {
        var host = Start(stage, output);
        host.Do(File.ReadAllLines(Path.Combine("play", $"stage_{stage}.txt")));
        return host;
    }
}
