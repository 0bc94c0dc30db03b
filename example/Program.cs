using System;
using System.Text;

// The start: dotnet run --project example -- stage_N, then one command a line on standard input.
Console.OutputEncoding = Encoding.UTF8;
if (args.Length != 1 || !args[0].StartsWith("stage_") || !int.TryParse(args[0].Substring(6), out var stage) || stage < 2 || stage > 8)
{
    Console.Error.WriteLine("usage: dotnet run --project example -- stage_N   (N = 2..8), commands on standard input");
    return 2;
}
var host = Host.Start(stage, Console.Out);
string line;
while ((line = Console.ReadLine()) != null) host.Do(line);
return 0;
