using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Newtonsoft.Json.Linq;
using Xunit;

namespace FacebookLeadAdsWebhooks.Tests
{
    /// <summary>
    /// Runs the stand-ins of stubs/ on the ports that App.config names, and keeps the lines they print.
    /// </summary>
    public sealed class StandIns : IDisposable
    {
        private readonly List<string> lines = new List<string>();
        private Process process;

        public StandIns() { Start(); }

        public void Start()
        {
            lock (lines) lines.Clear();
            var root = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(root.FullName, "stubs", "bin", "Stubs.dll"))) root = root.Parent;
            process = new Process
            {
                StartInfo = new ProcessStartInfo("dotnet", "\"" + Path.Combine(root.FullName, "stubs", "bin", "Stubs.dll") + "\" 14331 18081")
                {
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                }
            };
            process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            process.Start();
            process.BeginOutputReadLine();
            WaitFor(line => line.Contains("listening"));
        }

        public void Stop()
        {
            process.Kill();
            process.WaitForExit();
        }

        /// <summary>The row that a procedure stored in a database, found by a value of one of its columns.</summary>
        public JObject Stored(string procedure, string database, string column, string value)
        {
            var line = WaitFor(l => l.StartsWith(procedure + " " + database + " {") && (string)JObject.Parse(l.Substring(l.IndexOf('{')))[column] == value);
            return JObject.Parse(line.Substring(line.IndexOf('{')));
        }

        /// <summary>The first line printed that matches; waits up to 20 seconds for it.</summary>
        public string WaitFor(Func<string, bool> match)
        {
            for (int i = 0; i < 200; i++)
            {
                lock (lines)
                {
                    var line = lines.FirstOrDefault(match);
                    if (line != null) return line;
                }
                Thread.Sleep(100);
            }
            throw new TimeoutException("The stand-ins printed no such line.");
        }

        public void Dispose() { Stop(); }
    }

    [CollectionDefinition("stand-ins")]
    public class StandInsCollection : ICollectionFixture<StandIns> { }
}
