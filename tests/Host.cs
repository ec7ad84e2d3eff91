/*
 * Drives the example program as a child process, using command scripts that seed the server's data
 * with set, sign in user u1 and place a match or a kick record before the test's own commands.
 * Photo is written once, when the class is first used, and serves as every photo and ad URL in
 * those scripts. Matched, Play and Kick all start from SignIn, so each script begins with u1
 * signing in.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

/// <summary>Runs the example host with typed commands (' stands for "); the server's part is written with set.</summary>
public static class Host
{
    public static readonly string Photo = WritePng();

    public static readonly string[] SignIn =
    {
        $"set users/u1 {{'name':'Ann','strikerKapsily':'3','keeperKapsily':'12','strikerPhoto':'{Photo}','keeperPhoto':'{Photo}','venty':100,'status':'None'}}",
        "signin u1"
    };

    public static string Match(string vs) =>
        $"{{'match':'m1','vs':'{vs}','field':'1','ads':'{Photo}','villain':{{'uid':'u2','name':'Bob','strikerKapsily':'12','keeperKapsily':'3','strikerPhoto':'{Photo}','keeperPhoto':'{Photo}'}}}}";

    /// <summary>
    /// Puts the match under matches/next, unlike Play, which uses matches/current.
    /// </summary>
    public static string[] Matched(string status, string vs = "vsKeeper") =>
        SignIn.Concat(new[] { "set users/u1/matches/next " + Match(vs), $"set users/u1/status '{status}'" }).ToArray();

    /// <summary>The server's record of the kick for u1 (the hero) against u2.</summary>
    public static string Shoots(int status, string first, string next, string more = "", int hp = 0, int vp = 0, int hs = 0, int vs = 0) =>
        $"set shoots/u1 {{{more}'status':{status},'firstAction':'{first}','nextStriker':'{next}','u1':{{'points':{hp},'sets':{hs},'timeBank':10000}},'u2':{{'points':{vp},'sets':{vs},'timeBank':10000}}}}";

    /// <summary>
    /// The seeded kick has status 0, an empty firstAction and u1 as next striker, set before status
    /// becomes Playing.
    /// </summary>
    public static string[] Play(params string[] then) =>
        SignIn.Concat(new[] { "set users/u1/matches/current " + Match("vsKeeper"), Shoots(0, "", "u1"), "set users/u1/status 'Playing'" }).Concat(then).ToArray();

    /// <summary>A kick whose result is already known, played out by the physics engine's contacts.</summary>
    public static string[] Kick(string result, params string[] touches) =>
        Play(new[] { result, "wait 1" }.Concat(touches.Select(t => "touch " + t)).ToArray());

    /// <summary>The screens printed: the first at start, then one after each command.</summary>
    public static string[] Run(params string[] commands)
    {
        // Starts the Example.dll found beside the test assembly through the dotnet host.
        ProcessStartInfo start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
        {
            RedirectStandardInput = true,
            RedirectStandardOutput = true
        };
        using Process p = Process.Start(start);
        p.StandardInput.WriteLine(string.Join("\n", commands).Replace('\'', '"'));
        // Closing input after writing every command means the program reads the whole script
        // before output is read.
        p.StandardInput.Close();
        string output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();
        // Each line starting with "> " is a separator, so two commands give three screens, the
        // first being the one shown at start.
        return Regex.Split(output, @"^> .*\n", RegexOptions.Multiline);
    }

    private static string WritePng()
    {
        // The process id in the name keeps concurrent test runs from sharing one file.
        string path = Path.Combine(Path.GetTempPath(), "photo-" + Environment.ProcessId + ".png");
        byte[] header = { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, 73, 72, 68, 82, 0, 0, 0, 64, 0, 0, 0, 48 };
        File.WriteAllBytes(path, header);
        return new Uri(path).AbsoluteUri;
    }
}
