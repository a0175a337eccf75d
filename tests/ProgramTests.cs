/*
 * Runs Program.exe under mono in a fresh temporary directory that also holds its local event log,
 * drives it by writing PowerBIOSServer_Out entries, and checks when and how it exits.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using Xunit;
namespace rerun
{
    public class ProgramTests : IDisposable
    {
        string dir = Directory.CreateDirectory(Path.GetTempPath() + Guid.NewGuid()).FullName;
        Process program;

        void Start()
        {
            Environment.SetEnvironmentVariable("MONO_EVENTLOG_TYPE", "local:" + dir);
            // The working directory is where the service status files the tests write and read are
            // kept.
            program = Process.Start(new ProcessStartInfo("mono", Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Program.exe")) { WorkingDirectory = dir, UseShellExecute = false });
            // Polls up to 100 times at 100 ms, about 10 s, until the program has registered the
            // source, then waits one more second before any entry is written.
            for (int i = 0; i < 100 && !EventLog.SourceExists("PowerBIOSServer_Out"); i++) Thread.Sleep(100);
            Thread.Sleep(1000);
        }

        void Ends(string message, int code = 0)
        {
            EventLog.WriteEntry("PowerBIOSServer_Out", message);
            Assert.True(program.WaitForExit(10000));
            Assert.Equal(code, program.ExitCode);
        }

        public void Dispose()
        {
            if (!program.HasExited) program.Kill();
        }

        [Fact]
        public void RegistersSourceWaitsAndEndsOnSuccess()
        {
            Start();
            EventLog.WriteEntry("PowerBIOSServer_Out", "other");
            // An unrelated entry must not end the program within 2 s.
            Assert.False(program.WaitForExit(2000));
            Ends("s^w_arg0");
        }

        [Fact]
        public void FailureRestartsService()
        {
            File.WriteAllText(dir + "/PowerBiosServer.service", "Running\n");
            Start();
            Ends("arg0_fail");
            Assert.Equal(new[] { "Running", "Stopped", "Running" }, File.ReadAllLines(dir + "/PowerBiosServer.service"));
        }

        [Fact]
        public void FailureEndsWhenRestartThrows()
        {
            // No service file is written here, so the restart has no status to read, and exit code
            // 1 is expected.
            Start();
            Ends("arg0_fail", 1);
        }
    }
}
