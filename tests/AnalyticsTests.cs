/*
 * Checks that analytics events raised while the server is unreachable stay queued in
 * analytics.json, and that they later reach a live server and leave the queue. The first URL uses
 * port 1, so the start event stays queued. A local Python server is then started on port 0 and
 * prints the port it was given, and that address becomes ANALYTICS_URL before the pause.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading;
using UnityEngine;
using Xunit;

public class AnalyticsTests
{
    [Fact]
    public async System.Threading.Tasks.Task QueuedEventsReachTheServerOnceItIsThereAndLeaveTheQueue () {
        Game.Fresh(analyticsUrl: "http://127.0.0.1:1/events");
        Game.Start();
        Settle();
        string data = Path.Combine(Application.persistentDataPath, "analytics.json");
        Assert.Contains("application_start", File.ReadAllText(data));
        string root = AppContext.BaseDirectory;
        // Walks up from the build folder to the one holding Game.csproj, because the server script
        // path is relative to it.
        while (!File.Exists(Path.Combine(root, "Game.csproj"))) {
            root = Path.GetDirectoryName(root.TrimEnd('/'));
        }
        Process server = Process.Start(new ProcessStartInfo("python3", "stubs/analytics_server.py 0") { WorkingDirectory = root, RedirectStandardOutput = true });
        try {
            string url = "http://127.0.0.1:" + server.StandardOutput.ReadLine() + "/events";
            Environment.SetEnvironmentVariable("ANALYTICS_URL", url);
            Game.Run("pause");
            Settle();
            Assert.Contains("\"events\":[]", File.ReadAllText(data));
            string stored = await new HttpClient().GetStringAsync(url);
            Assert.Contains("application_start", stored);
            Assert.Contains("application_pause", stored);
        }
        finally {
            server.Kill();
        }
    }

    // Runs frames until the request in flight has been answered.
    static void Settle () {
        // Gives up after 200 rounds of a 20 ms sleep plus a 0.02 s frame, so it waits about 4 s at
        // most.
        for (int i = 0; i < 200 && (bool)Game.Get(typeof(Analytics), "m_Sending"); i++) {
            Thread.Sleep(20);
            Game.Run("wait 0.02");
        }
    }
}
