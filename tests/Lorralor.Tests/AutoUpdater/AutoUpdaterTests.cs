using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Lorralor.Tests.AutoUpdater
{
    public class AutoUpdaterTests
    {
        [Fact]
        public void CopiesWaitingUpdateRemovesTempFolderAndStartsApp()
        {
            var root = Path.Combine(Path.GetTempPath(), "autoupdater-" + Guid.NewGuid().ToString("N"));
            var tmp = Path.Combine(root, "tmp");
            var update = Path.Combine(tmp, "ApplicationUpdate");
            var target = Path.Combine(root, "app");
            Directory.CreateDirectory(update);
            Directory.CreateDirectory(target);
            File.WriteAllText(Path.Combine(update, "Module.dll"), "new version");
            File.WriteAllText(Path.Combine(target, "Module.dll"), "old version");
            // The harmless app: a script that leaves a mark when it is started.
            var marker = Path.Combine(root, "started.txt");
            var app = Path.Combine(root, "app.sh");
            File.WriteAllText(app, "#!/bin/sh\necho started > '" + marker + "'\n");
            Process.Start("chmod", "+x '" + app + "'").WaitForExit();

            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AutoUpdaterApplication.exe");
            var psi = new ProcessStartInfo("mono", "\"" + exe + "\" \"" + app + "\" \"" + target + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            psi.EnvironmentVariables["TMPDIR"] = tmp;
            using (var p = Process.Start(psi))
            {
                var output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(60000), output);
            }
            for (int i = 0; i < 50 && !File.Exists(marker); i++)
                System.Threading.Thread.Sleep(100);

            Assert.Equal("new version", File.ReadAllText(Path.Combine(target, "Module.dll")));
            Assert.False(Directory.Exists(update));
            Assert.True(File.Exists(marker));
            Directory.Delete(root, true);
        }
    }
}
