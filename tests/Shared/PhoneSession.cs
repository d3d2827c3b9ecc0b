using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;

namespace Melleto.Tests
{
    /// <summary>
    /// Runs an app on the stand-in phone in its own process (one app per process, as on the phone),
    /// with its own isolated storage, and types lines into it as a user would.
    /// </summary>
    public sealed class PhoneSession : IDisposable
    {
        private readonly Process process;
        public string Storage { get; }
        public string Screen { get; private set; }

        /// <summary>A program built in this configuration: project folder, assembly name.</summary>
        public static string Built(string project, string assembly)
        {
            var root = AppContext.BaseDirectory;
            while (!File.Exists(Path.Combine(root, "Melleto.sln"))) root = Path.GetDirectoryName(root);
            var config = typeof(PhoneSession).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>().First(a => a.Key == "Configuration").Value;
            return Path.Combine(root, project, "bin", config, "net10.0", assembly + ".dll");
        }

        public PhoneSession(string appProject, string app, string storage = null, params (string Name, string Value)[] env)
        {
            Storage = storage ?? Directory.CreateTempSubdirectory("phone").FullName;
            var info = new ProcessStartInfo("dotnet")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                StandardOutputEncoding = Encoding.UTF8,
                StandardInputEncoding = new UTF8Encoding(false),
                UseShellExecute = false,
            };
            info.ArgumentList.Add(Built("stubs/Phone", "Phone"));
            info.ArgumentList.Add(Built(appProject, app));
            info.Environment["XDG_DATA_HOME"] = Storage;
            foreach (var (name, value) in env) info.Environment[name] = value;
            process = Process.Start(info);
            process.ErrorDataReceived += (s, e) => { };
            process.BeginErrorReadLine();
            Screen = Read();
        }

        /// <summary>Types one line; returns the screen the phone shows after it.</summary>
        public string Send(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            return Screen = Read();
        }

        private string Read()
        {
            var sb = new StringBuilder();
            string line;
            while ((line = process.StandardOutput.ReadLine()) != null && line != "----") sb.AppendLine(line);
            if (line == null && sb.Length == 0) throw new InvalidOperationException("the phone closed");
            return sb.ToString();
        }

        public bool Exited => process.WaitForExit(10000);

        public void Dispose()
        {
            if (!process.HasExited) process.Kill();
            process.Dispose();
        }
    }
}
