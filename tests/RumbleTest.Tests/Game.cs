using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RumbleTest.Tests
{
    /// <summary>
    /// Starts the built game on the display that xvfb-run gives, reads its output and drives its
    /// window with xdotool.
    /// </summary>
    sealed class Game : IDisposable
    {
        static readonly string Root = FindRoot();

        public readonly Process Process;
        public readonly string Window;
        readonly List<string> lines = new List<string>();

        /// <param name="pads">Attaches the game pad stand-in through DOTNET_STARTUP_HOOKS.</param>
        /// <param name="browser">The BROWSER command that xdg-open hands web pages to.</param>
        public Game(bool pads = false, string browser = null)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(Root, "src/bin/Debug/net10.0/RumbleTest.dll"))
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            if (pads)
            {
                info.Environment["DOTNET_STARTUP_HOOKS"] = Path.Combine(Root, "stubs/VirtualPad/bin/Debug/net10.0/VirtualPad.dll");
            }
            if (browser != null)
            {
                info.Environment["BROWSER"] = browser;
            }
            Process = Process.Start(info);
            Process.OutputDataReceived += (sender, e) => { if (e.Data != null) lock (lines) lines.Add(e.Data); };
            Process.BeginOutputReadLine();
            try
            {
                Window = Xdotool("search --sync --onlyvisible --name RumbleTest").Split('\n')[0];
                Xdotool("windowfocus --sync " + Window);
            }
            catch
            {
                Dispose();
                throw;
            }
        }

        public string[] Lines
        {
            get { lock (lines) return lines.ToArray(); }
        }

        /// <summary>
        /// Sends one command to the game pad stand-in.
        /// </summary>
        public void Send(string command)
        {
            Process.StandardInput.WriteLine(command);
            Process.StandardInput.Flush();
        }

        public void WaitFor(string line)
        {
            Assert.True(SpinWait.SpinUntil(() => Lines.Contains(line), 30000), "never printed: " + line);
        }

        public void WaitForExit()
        {
            Assert.True(Process.WaitForExit(30000), "the game did not exit");
            Process.WaitForExit();
        }

        /// <summary>
        /// Holds a key for a few frames: the game reads held keys once a frame.
        /// </summary>
        public void Key(string key)
        {
            Xdotool("keydown " + key);
            Thread.Sleep(200);
            Xdotool("keyup " + key);
        }

        /// <summary>
        /// Clicks at a point of the window's client area, holding the button and then the release for
        /// a few frames each, so that two clicks are two press edges.
        /// </summary>
        public void Click(int x, int y)
        {
            Xdotool($"mousemove --window {Window} {x} {y}");
            Xdotool("mousedown 1");
            Thread.Sleep(200);
            Xdotool("mouseup 1");
            Thread.Sleep(200);
        }

        public static string Xdotool(string arguments)
        {
            using var xdotool = Process.Start(new ProcessStartInfo("xdotool", arguments) { RedirectStandardOutput = true });
            var output = xdotool.StandardOutput.ReadToEndAsync();
            if (!xdotool.WaitForExit(30000))
            {
                xdotool.Kill();
                Assert.Fail("xdotool " + arguments + " timed out");
            }
            Assert.True(xdotool.ExitCode == 0, "xdotool " + arguments + " failed");
            return output.Result.Trim();
        }

        public void Dispose()
        {
            if (!Process.HasExited)
            {
                Process.Kill(true);
            }
            Process.WaitForExit();
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppContext.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "src/RumbleTest.csproj")))
            {
                dir = dir.Parent;
            }
            return dir.FullName;
        }
    }
}
