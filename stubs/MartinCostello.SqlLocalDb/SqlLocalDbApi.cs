// Stand-in for the MartinCostello.SqlLocalDb package (not served here), written from what the
// database initializer calls. It does the work through the SqlLocalDB command-line tool that
// LocalDB installs on Windows; where the tool is missing, starting it throws.
using System;
using System.Diagnostics;

namespace MartinCostello.SqlLocalDb
{
    public class SqlLocalDbApi : IDisposable
    {
        // Creates the instance when SqlLocalDB does not know it yet.
        public SqlLocalDbInstanceInfo GetOrCreateInstance(string instanceName)
        {
            string info = Run("info \"" + instanceName + "\"", false);
            if (!info.Contains("State:"))
            {
                Run("create \"" + instanceName + "\"", true);
                info = Run("info \"" + instanceName + "\"", true);
            }
            return new SqlLocalDbInstanceInfo(instanceName, info.Contains("Running"));
        }

        public void Dispose()
        {
        }

        internal static string Run(string arguments, bool mustSucceed)
        {
            var startInfo = new ProcessStartInfo("SqlLocalDB", arguments)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false
            };
            using (Process process = Process.Start(startInfo))
            {
                string output = process.StandardOutput.ReadToEnd() + process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (mustSucceed && process.ExitCode != 0)
                    throw new InvalidOperationException("SqlLocalDB " + arguments + " failed: " + output.Trim());
                return output;
            }
        }
    }

    public class SqlLocalDbInstanceInfo
    {
        public SqlLocalDbInstanceInfo(string name, bool isRunning)
        {
            Name = name;
            IsRunning = isRunning;
        }

        public string Name { get; }

        public bool IsRunning { get; }

        public SqlLocalDbInstanceManager Manage()
        {
            return new SqlLocalDbInstanceManager(Name);
        }
    }

    public class SqlLocalDbInstanceManager
    {
        readonly string name;

        public SqlLocalDbInstanceManager(string name)
        {
            this.name = name;
        }

        public void Start()
        {
            SqlLocalDbApi.Run("start \"" + name + "\"", true);
        }
    }
}
