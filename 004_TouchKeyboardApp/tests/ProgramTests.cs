using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace TouchKeyboardApp.Tests
{
    /// <summary>
    /// Runs the built program as a user does. COM is not there on this machine, so every run takes
    /// the fallback to osk.exe, found (or not) on PATH.
    /// </summary>
    public class ProgramTests
    {
        private static (int ExitCode, string Output) Run(string path)
        {
            var info = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "TouchKeyboardApp.dll"))
            {
                RedirectStandardOutput = true,
                UseShellExecute = false
            };
            info.Environment["PATH"] = path;
            using var process = Process.Start(info);
            // The stand-in writes to the same pipe, so this waits for its line too.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            return (process.ExitCode, output);
        }

        [Fact]
        public void FallsBackToOskOnPath()
        {
            string dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs")))
                dir = Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(dir));
            string stubs = Path.Combine(dir, "stubs");

            var (exitCode, output) = Run(stubs + Path.PathSeparator + Environment.GetEnvironmentVariable("PATH"));

            Assert.Equal(0, exitCode);
            Assert.Contains("On-screen keyboard shown (osk.exe stand-in).", output);
        }

        [Fact]
        public void ReportsFailureWhenOskIsMissing()
        {
            var (_, output) = Run(AppContext.BaseDirectory);

            Assert.StartsWith("Failed to open the on-screen keyboard:", output);
        }
    }
}
