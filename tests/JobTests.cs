using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using CydaVan.v3.Enterprise;
using DotMSN;
using Microsoft.Win32;
using Xunit;

public class JobTests : IDisposable
{
    public void Dispose()
    {
        if (CydaVanApp.Teams != null)
            CydaVanApp.AllOffline();
    }

    static Process Run(string home, string args, string path)
    {
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + App.Exe + "\" " + args);
        info.UseShellExecute = false;
        info.EnvironmentVariables["HOME"] = home;
        info.EnvironmentVariables["PATH"] = path;
        return Process.Start(info);
    }

    [Fact]
    public void Job01_StartRebuildsTheSettingsAndStaysUp()
    {
        string home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        string keys = Path.Combine(home, ".mono/registry/CurrentUser/software");
        Process app = Run(home, "", Environment.GetEnvironmentVariable("PATH"));
        try
        {
            Assert.True(App.Wait(() => File.Exists(Path.Combine(keys, "microsoft/windows/currentversion/devicesettings/values.xml"))));
            Assert.True(Directory.Exists(Path.Combine(keys, "cydavanv3enterprise/teamaccounts")));
            Assert.True(File.Exists(Path.Combine(keys, "cydavanv3enterprise/setting/values.xml")));
            Thread.Sleep(1000);
            Assert.False(app.HasExited);
        }
        finally
        {
            app.Kill();
        }
    }

    [Fact]
    public void Job02_HomePageGoesToTheOpenerAndEnds()
    {
        string dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + dir + "/opened\"\n");
        Process.Start("chmod", "+x " + dir + "/xdg-open").WaitForExit();
        Process app = Run(dir, "HomePage", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        Assert.True(app.WaitForExit(20000));
        Assert.True(App.Wait(() => File.Exists(dir + "/opened")));
        Assert.StartsWith("http://", File.ReadAllText(dir + "/opened"));
    }

    [Fact]
    public void Job03_AddTeamMakesItsNodeFolderDatabaseAndSettings()
    {
        App.Start();
        string mail = App.Mail();
        CydaVanApp.CreateTeam("Sales", mail, "secret");
        Team team = (Team)CydaVanApp.Teams[0];
        Assert.Equal("Sales", team.treeNode.Text);
        Assert.NotNull(team.treeNode.TreeView);
        Assert.True(Directory.Exists(team.FileStoreDir));
        Assert.Equal("0", team.getQueryStr("select count(*) from msg"));
        RegistryKey key = CydaVanApp.getTeamConfigValues(mail);
        Assert.Equal("Sales", key.GetValue("Name"));
        Assert.Equal("secret", Utils.Decrypt((string)key.GetValue("@")));
    }

    [Fact]
    public void Job04_SignInAndOutAndAFailedSignInEndsOffline()
    {
        Team team = App.Online();
        Assert.True(CydaVanApp.OnlineTeams.Contains(team));
        team.Offline();
        Assert.Equal(CydaVanApp.StateType.STATE_OFFLINE, team.State);
        Assert.False(team.Proxy.messenger.Connected);

        CydaVanApp.CreateTeam("No password", App.Mail(), "");
        Team bad = (Team)CydaVanApp.Teams[1];
        DateTime start = DateTime.Now;
        bad.Online();
        Assert.Equal(CydaVanApp.StateType.STATE_CONNECTING, bad.State);
        Assert.True(App.Wait(() => bad.State == CydaVanApp.StateType.STATE_OFFLINE));
        Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(3));
    }
}
