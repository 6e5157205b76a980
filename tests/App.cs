/*
 * Test helpers that set up the program's static CydaVanApp state inside the test process and read
 * its windows back. Start resets the registry tree, the folders, the team lists and the windows,
 * then calls the private init through reflection. Online and Member build on Start to give a
 * signed-in team and a second Messenger contact. Every test shares these static fields, which is
 * why the assembly turns off parallel runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using CydaVan.v3.Enterprise;
using DotMSN;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// Prepares the program in this process the way CydaVanApp.Main does, without its message loop:
/// a clean registry tree and team folder, init, the server and the windows.
/// </summary>
static class App
{
    /// <summary>
    /// Expected next to the test assembly; Start takes the templet folder from beside it, and
    /// JobTests launches it under mono.
    /// </summary>
    public static string Exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "CydaVanApp.exe");

    /// <summary>
    /// GetMethod gives null for an unknown name, so Invoke then throws NullReferenceException; an
    /// exception thrown inside the method arrives wrapped in TargetInvocationException.
    /// </summary>
    public static object Call(string name)
    {
        return typeof(CydaVanApp).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
    }

    public static void Start()
    {
        Registry.CurrentUser.DeleteSubKeyTree(CydaVanApp.BaseRegDir, false);
        if (CydaVanApp.frmTrayIcon != null)
            CydaVanApp.frmTrayIcon.exitApp();
        CydaVanApp.BaseDir = TempDir();
        CydaVanApp.ConfigRegDir = CydaVanApp.BaseRegDir + CydaVanApp.PathSeperator + "Setting";
        CydaVanApp.TeamConfigRegDir = CydaVanApp.BaseRegDir + CydaVanApp.PathSeperator + "TeamAccounts";
        CydaVanApp.Templet = Path.GetDirectoryName(Exe) + CydaVanApp.PathSeperator + "templet";
        CydaVanApp.Teams = new ArrayList();
        CydaVanApp.OfflineTeams = new ArrayList();
        CydaVanApp.OnlineTeams = new ArrayList();
        CydaVanApp.ConnectingTeams = new ArrayList();
        CydaVanApp.CurrentTeam = null;
        // init fills Teams from the registry, as Job06 shows, so the lists and paths above must be
        // set before it runs.
        Call("init");
        CydaVanApp.Server = GroupServer.getInstance();
        CydaVanApp.frmTrayIcon = new FrmTrayIcon();
        CydaVanApp.frmMain = new FrmMain();
        CydaVanApp.frmMain.Show();
        CydaVanApp.doSwitch(null);
    }

    /// <summary>A new team, signed in.</summary>
    public static Team Online()
    {
        Start();
        CydaVanApp.CreateTeam("Team", Mail(), "secret");
        Team team = (Team)CydaVanApp.Teams[0];
        team.Online();
        Assert.True(Wait(() => team.State == CydaVanApp.StateType.STATE_ONLINE));
        return team;
    }

    public static string TempDir()
    {
        return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
    }

    public static string Mail()
    {
        return Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
    }

    /// <summary>A contact played by a second Messenger, on the team's list, with what reaches it.</summary>
    public static Messenger Member(Team team, string mail, List<string> heard)
    {
        Messenger member = new Messenger();
        // Every conversation offered to this member adds each incoming text to heard, in arrival
        // order.
        member.ConversationCreated += (s, e) => e.Conversation.MessageReceived += (c, m) => heard.Add(m.Text);
        member.Connect(mail, "pw");
        member.AddContact(team.MSNId);
        return member;
    }

    /// <summary>Runs the window's queue until done, ten seconds at most.</summary>
    public static bool Wait(Func<bool> done)
    {
        for (int i = 0; i < 200 && !done(); i++)
        {
            Application.DoEvents();
            Thread.Sleep(50);
        }
        // Checked once more so that a condition met during the last round still counts.
        return done();
    }

    public static Control Find(Control parent, Func<Control, bool> match)
    {
        // Depth-first in Controls order: a child is tested before its own children, and the first
        // match wins; null when nothing matches.
        foreach (Control child in parent.Controls)
        {
            if (match(child))
                return child;
            Control found = Find(child, match);
            if (found != null)
                return found;
        }
        return null;
    }

    public static Control Find(Func<Control, bool> match)
    {
        return Find(CydaVanApp.frmMain, match);
    }

    public static Control Find(string text)
    {
        return Find(c => c.Text == text);
    }

    public static string Log()
    {
        // The first multiline TextBox under the main window is taken as the log; Text throws if
        // there is none.
        return Find(CydaVanApp.frmMain, c => c is TextBox && ((TextBox)c).Multiline).Text;
    }
}
