/*
 * xUnit end-to-end checks of the program's jobs. Job01 and Job02 start the built exe under mono as
 * a separate process with its own HOME and PATH. Every other test drives CydaVanApp in-process
 * through App, beginning with App.Start or App.Online, and reaches the team as other DotMSN
 * Messenger clients. xUnit makes a new instance for each test and disposes it, so Dispose signs
 * every team out after each one.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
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
        // Teams is null after Job17's exitApp, so AllOffline is skipped then.
        if (CydaVanApp.Teams != null)
            CydaVanApp.AllOffline();
    }

    static Process Run(string home, string args, string path)
    {
        // App.Exe is quoted so a path with spaces stays one argument; args follow unquoted, as the
        // program's own command line.
        ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + App.Exe + "\" " + args);
        // Must be false, or the EnvironmentVariables set below are not allowed at Start.
        info.UseShellExecute = false;
        // Mono keeps the registry under HOME/.mono/registry, so the child writes its keys into
        // this folder and not the user's.
        info.EnvironmentVariables["HOME"] = home;
        info.EnvironmentVariables["PATH"] = path;
        return Process.Start(info);
    }

    [Fact]
    public void Job01_StartRebuildsTheSettingsAndStaysUp()
    {
        string home = App.TempDir();
        string keys = Path.Combine(home, ".mono/registry/CurrentUser/software");
        Process app = Run(home, "", Environment.GetEnvironmentVariable("PATH"));
        try
        {
            // Polls for up to ten seconds. Mono stores each key as a folder with its values in
            // values.xml, so these files show which keys the program wrote at start.
            Assert.True(App.Wait(() => File.Exists(Path.Combine(keys, "microsoft/windows/currentversion/devicesettings/values.xml"))));
            Assert.True(Directory.Exists(Path.Combine(keys, "cydavanv3enterprise/teamaccounts")));
            Assert.True(File.Exists(Path.Combine(keys, "cydavanv3enterprise/setting/values.xml")));
            // A second later the process must still be running, so it does not quit once its
            // settings are written.
            Thread.Sleep(1000);
            Assert.False(app.HasExited);
        }
        finally
        {
            // In finally so that a failed assert still ends the child.
            app.Kill();
        }
    }

    [Fact]
    public void Job02_HomePageGoesToTheOpenerAndEnds()
    {
        string dir = App.TempDir();
        // A fake xdg-open put first on PATH writes its first argument to dir/opened, so the link
        // the program opens can be checked without a browser.
        File.WriteAllText(Path.Combine(dir, "xdg-open"), "#!/bin/sh\necho \"$1\" > \"" + dir + "/opened\"\n");
        // WaitForExit makes sure the script is executable before the program is launched.
        Process.Start("chmod", "+x " + dir + "/xdg-open").WaitForExit();
        Process app = Run(dir, "HomePage", dir + ":" + Environment.GetEnvironmentVariable("PATH"));
        // HomePage must make the program exit within 20 seconds; the opener may finish later, so
        // its file is polled afterwards.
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
        // getQueryStr returns the count as text; "0" shows that the msg table exists and starts
        // empty.
        Assert.Equal("0", team.getQueryStr("select count(*) from msg"));
        RegistryKey key = CydaVanApp.getTeamConfigValues(mail);
        Assert.Equal("Sales", key.GetValue("Name"));
        // The value named @ holds the password encrypted; decrypting it must give back what
        // CreateTeam was given.
        Assert.Equal("secret", Utils.Decrypt((string)key.GetValue("@")));
    }

    [Fact]
    public void Job04_SignInAndOutAndAFailedSignInEndsOffline()
    {
        Team team = App.Online();
        Assert.True(CydaVanApp.OnlineTeams.Contains(team));
        // Signing in with the team's own account from a second Messenger must knock the team
        // offline at once, after which it has to get back online by itself.
        new Messenger().Connect(team.MSNId, "secret");
        Assert.Equal(CydaVanApp.StateType.STATE_OFFLINE, team.State);
        Assert.True(App.Wait(() => team.State == CydaVanApp.StateType.STATE_ONLINE));
        // After 2.5 seconds and one more pump, the team must still be online and must not have
        // dropped again.
        Thread.Sleep(2500);
        Application.DoEvents();
        Assert.Equal(CydaVanApp.StateType.STATE_ONLINE, team.State);
        Button allOffline = (Button)App.Find("Sign out all");
        // The button is enabled only after a delay, and PerformClick does nothing on a disabled
        // button, so it is awaited first.
        Assert.True(App.Wait(() => allOffline.Enabled));
        allOffline.PerformClick();
        // Signing out is checked right after the click with no wait, so it must take effect at
        // once.
        Assert.Equal(CydaVanApp.StateType.STATE_OFFLINE, team.State);
        Assert.False(team.Proxy.messenger.Connected);

        // An empty password cannot sign in: the team must show CONNECTING at once and fall back to
        // OFFLINE no sooner than three seconds after the attempt began.
        CydaVanApp.CreateTeam("No password", App.Mail(), "");
        Team bad = (Team)CydaVanApp.Teams[1];
        DateTime start = DateTime.Now;
        bad.Online();
        Assert.Equal(CydaVanApp.StateType.STATE_CONNECTING, bad.State);
        Assert.True(App.Wait(() => bad.State == CydaVanApp.StateType.STATE_OFFLINE));
        Assert.True(DateTime.Now - start >= TimeSpan.FromSeconds(3));
    }

    [Fact]
    public void Job05_ChoosingATeamShowsThePanelForItsState()
    {
        Team team = App.Online();
        TreeView tree = team.treeNode.TreeView;
        // Selecting the node must make this team current and show its online panel, found by its
        // Contacts control.
        tree.SelectedNode = team.treeNode;
        Assert.Same(team, CydaVanApp.CurrentTeam);
        Assert.NotNull(App.Find("Contacts"));
        team.Offline();
        // After Offline the panel changes later, so the Delete button of the offline panel is
        // awaited.
        Assert.True(App.Wait(() => App.Find("Delete") != null));
        // Choosing the first node clears CurrentTeam and shows the panel holding Sign in all.
        tree.SelectedNode = tree.Nodes[0];
        Assert.Null(CydaVanApp.CurrentTeam);
        Assert.NotNull(App.Find("Sign in all"));
    }

    [Fact]
    public void Job06_ChangedSettingsAreReadBackOnTheNextStart()
    {
        App.Start();
        string mail = App.Mail();
        CydaVanApp.CreateTeam("Old", mail, "secret");
        Team team = (Team)CydaVanApp.Teams[0];
        team.newName("New");
        team.newPassword("changed");
        team.setIsAutoSignIn(false);
        team.setIsAllowUserLeaveOnChat(false);
        team.setIsRemeberAccount(true);
        team.setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType.WAIT_USER_CHOICE);
        team.setReceiveFileAction(CydaVanApp.ReceiveFileActionType.AS_A_GROUP_SEND_FILE);
        // With Teams cleared, init rebuilds the team from the registry alone, so each setter above
        // must have saved its value at once.
        CydaVanApp.Teams.Clear();
        App.Call("init");
        Team read = (Team)CydaVanApp.Teams[0];
        // Compared as one array so that a failure shows all six values together.
        Assert.Equal(new object[] { "New", mail, "changed", false, false, true }, new object[] { read.Name, read.MSNId, read.MSNPassword, read.isAutoSignIn, read.isAllowUserLeaveOnChat, read.isRemeberAccount });
        Assert.Equal(CydaVanApp.ReceiveMessageActionType.WAIT_USER_CHOICE, read.receiveMessageAction);
        Assert.Equal(CydaVanApp.ReceiveFileActionType.AS_A_GROUP_SEND_FILE, read.receiveFileAction);
    }

    [Fact]
    public void Job07_DeleteRemovesTheTeamsFolderAndSettings()
    {
        App.Start();
        CydaVanApp.CreateTeam("Gone", App.Mail(), "secret");
        Team team = (Team)CydaVanApp.Teams[0];
        // Selecting the node makes the team current and shows the panel holding Delete.
        team.treeNode.TreeView.SelectedNode = team.treeNode;
        ((Button)App.Find("Delete")).PerformClick();
        Assert.False(Directory.Exists(CydaVanApp.BaseDir + CydaVanApp.PathSeperator + team.Id));
        Assert.Null(CydaVanApp.getTeamConfigValues(team.Id));
        Assert.Empty(CydaVanApp.Teams);
        Assert.Null(team.treeNode.TreeView);
        Assert.NotNull(App.Find("Sign in all"));
    }

    [Fact]
    public void Job08_GlobalSettingsAreSaved()
    {
        App.Start();
        ((CheckBox)App.Find("Start with the system")).Checked = true;
        // Checking the box must write the exe path under the app's name in the Run key at once,
        // and unchecking it must remove the value.
        Assert.Equal(Application.ExecutablePath, Utils.getConfigValues(CydaVanApp.RunRegDir).GetValue(CydaVanApp.AppName));
        ((CheckBox)App.Find("Start with the system")).Checked = false;
        Assert.Null(Utils.getConfigValues(CydaVanApp.RunRegDir).GetValue(CydaVanApp.AppName));
        ((CheckBox)App.Find("Show the main window")).Checked = false;
        ((CheckBox)App.Find("Remember the MSN account")).Checked = true;
        // The statics are set opposite to the boxes, so only init reading the saved values can
        // bring them back to false and true.
        CydaVanApp.isShowMainWindow = true;
        CydaVanApp.isRemeberAccount = false;
        App.Call("init");
        Assert.False(CydaVanApp.isShowMainWindow);
        Assert.True(CydaVanApp.isRemeberAccount);
    }

    [Fact]
    public void Job09_AWrongCodeIsRefusedAndTheTrialDaysCount()
    {
        App.Start();
        // Three codes of different forms are each refused without an exception: an empty one, one
        // that is not base64 and a base64 block of 64 bytes.
        Assert.False(CydaVanApp.checkRegCode("", ""));
        Assert.False(CydaVanApp.checkRegCode("someone", "not base64!"));
        Assert.False(CydaVanApp.checkRegCode("someone", Convert.ToBase64String(new byte[64])));
        Assert.True(CydaVanApp.isShowRegisterForm);
        // On a first run 31 trial days remain; the count is also kept encrypted as the Default
        // value under DPath.
        Assert.Equal(31, CydaVanApp.availableDay);
        Assert.Equal("31", Utils.Decrypt((string)Utils.getConfigValues(CydaVanApp.DPath).GetValue("Default")));
        App.Call("init");
        // Moving the temp file's write time back a day makes the next check count one day as used,
        // so 31 becomes 30.
        File.SetLastWriteTime(Path.GetTempPath() + CydaVanApp.tempFileName + ".tmp", DateTime.Now.AddDays(-1));
        Assert.False(CydaVanApp.checkRegCode("", ""));
        Assert.Equal(30, CydaVanApp.availableDay);
    }

    [Fact]
    public void Job10_16_ContactsFollowTheTeamsListsAndTheLogShowsIt()
    {
        Team team = App.Online();
        team.treeNode.TreeView.SelectedNode = team.treeNode;
        string mail = App.Mail();
        Messenger member = App.Member(team, mail, new List<string>());
        // The member's AddContact must put it on the team's list straight away.
        Assert.True(team.Proxy.isFriends(mail));
        member.SetStatus(MSNStatus.Online);
        // The contact list shows each entry as the mail followed by its status in brackets.
        Assert.NotNull(App.Find(c => c is ListBox && ((ListBox)c).Items.Contains(mail + " (Online)")));
        member.CloseConnection();
        // This list box is kept so the test can later check that it empties.
        ListBox contacts = (ListBox)App.Find(c => c is ListBox && ((ListBox)c).Items.Contains(mail + " (Offline)"));
        team.Proxy.messenger.GetContact(mail).Blocked = true;
        // After blocking and reloading, the contact must leave this list and show up in another
        // list box, still as Offline.
        CydaVanApp.reloadContacts();
        Assert.Empty(contacts.Items);
        Assert.NotNull(App.Find(c => c is ListBox && ((ListBox)c).Items.Contains(mail + " (Offline)")));
        // The log fills later, so its first line is awaited before the member's online and offline
        // lines are checked.
        Assert.True(App.Wait(() => App.Log().Contains("You are online now.")));
        Assert.Contains(mail + " online", App.Log());
        Assert.Contains(mail + " offline", App.Log());
    }

    [Fact]
    public void Job11_AJoiningMemberIsWelcomedThenGetsWhatWaits()
    {
        Team team = App.Online();
        string mail = App.Mail();
        List<string> heard = new List<string>();
        Messenger member = App.Member(team, mail, heard);
        // A waiting notify for this member is written straight into the team's database; the ?
        // marks are bound in order.
        Utils.Excute("insert into msg (msgtype, sender, receiver, content) values (?, ?, ?, ?)", team.DB, (int)CydaVanApp.MsgType.MSG_NOTIFY, "boss@example.com", mail, "meeting at ten");
        member.RequestConversation(team.MSNId);
        // On opening a conversation the member first gets the welcome, then the waiting message
        // prefixed with its sender, and the row is marked as sent.
        Assert.Equal(new string[] { "Welcome to Team, " + mail + ".", "boss@example.com: meeting at ten" }, heard);
        Assert.Equal("1", team.getQueryStr("select sent from msg"));

        string asked = App.Mail();
        List<string> askedHeard = new List<string>();
        App.Member(team, asked, askedHeard);
        // This task makes the team open the conversation itself; the welcome arrives later, so it
        // is awaited.
        team.Proxy.addTask(new Task { Type = Task.TaskType.TASK_REQUEST_CONVERSATION, Parameter1 = asked });
        Assert.True(App.Wait(() => askedHeard.Contains("Welcome to Team, " + asked + ".")));
    }

    [Fact]
    public void Job12_AMessageIsHandledByTheTeamsAction()
    {
        Team team = App.Online();
        team.treeNode.TreeView.SelectedNode = team.treeNode;
        string mail = App.Mail();
        List<string> heard = new List<string>(), others = new List<string>();
        Messenger member = App.Member(team, mail, heard), other = App.Member(team, App.Mail(), others);
        // other opens a conversation first, so it is in the team's chat and receives what member
        // sends.
        other.RequestConversation(team.MSNId);
        member.RequestConversation(team.MSNId);
        Conversation conv = (Conversation)member.Conversations[0];

        conv.SendMessage("hello");
        // Under the default action a message is passed on to the others as "sender: text".
        Assert.Equal(mail + ": hello", others[others.Count - 1]);

        team.setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType.AS_A_NOTIFY_MESSAGE);
        conv.SendMessage("meeting");
        // As a notify, the sender is told how many members it reached (here the one other), and
        // the row is stored with msgtype 1 and marked as sent.
        Assert.Equal("Your notify goes to 1 members.", heard[heard.Count - 1]);
        Assert.Equal(mail + ": meeting", others[others.Count - 1]);
        Assert.Equal("1", team.getQueryStr("select sent from msg where msgtype = 1"));

        team.setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType.AS_A_LEAVE_MESSAGE);
        conv.SendMessage("call me");
        Assert.Equal("Your message is left for Team.", heard[heard.Count - 1]);
        // As a leave message, the sender gets a confirmation and the text appears in a list box on
        // the team's panel, which is why the node was selected at the start.
        Assert.NotNull(App.Find(c => c is ListBox && ((ListBox)c).Items.Contains(mail + ": call me")));

        team.setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType.WAIT_USER_CHOICE);
        conv.SendMessage("12 apples");
        // Under WAIT_USER_CHOICE a message must begin with a choice number: "12 apples" is
        // answered with a hint, while "1 hi all" is passed on without its leading 1.
        Assert.StartsWith("Start your message with 1", heard[heard.Count - 1]);
        conv.SendMessage("1 hi all");
        Assert.Equal(mail + ": hi all", others[others.Count - 1]);
    }

    [Fact]
    public void Job13_ANotifyReachesAMemberWhoComesOnline()
    {
        Team team = App.Online();
        string mail = App.Mail(), sender = App.Mail();
        List<string> heard = new List<string>();
        Messenger late = App.Member(team, mail, heard);
        // The member stays on the team's list but is offline when the notify is sent.
        late.CloseConnection();
        Messenger member = App.Member(team, sender, new List<string>());
        team.setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType.AS_A_NOTIFY_MESSAGE);
        member.RequestConversation(team.MSNId);
        ((Conversation)member.Conversations[0]).SendMessage("party");
        Assert.Empty(heard);
        // Once it signs in again and goes online, the waiting notify must reach it and be marked
        // as sent.
        late.Connect(mail, "pw");
        late.SetStatus(MSNStatus.Online);
        Assert.Contains(sender + ": party", heard);
        Assert.Equal("1", team.getQueryStr("select sent from msg"));
    }

    [Fact]
    public void Job14_ALeavingMemberIsAskedBackOnlyWhenTheTeamDoesNotAllowIt()
    {
        Team team = App.Online();
        string mail = App.Mail();
        Messenger member = App.Member(team, mail, new List<string>());
        member.RequestConversation(team.MSNId);
        ((Conversation)member.Conversations[0]).Leave();
        // Leaving is allowed by default, so the conversation is gone after Leave and the log
        // records it.
        Assert.Empty(member.Conversations);
        Assert.Contains(mail + " left the conversation.", App.Log());
        // Once leaving is not allowed, the team brings the member back, so one conversation is
        // present again after Leave.
        team.setIsAllowUserLeaveOnChat(false);
        member.RequestConversation(team.MSNId);
        ((Conversation)member.Conversations[0]).Leave();
        Assert.Single(member.Conversations);
    }

    [Fact]
    public void Job15_AFileSentToATeamIsRefused()
    {
        Team team = App.Online();
        Messenger member = App.Member(team, App.Mail(), new List<string>());
        member.RequestConversation(team.MSNId);
        // TransferFile must return false, since the team turns the file down.
        Assert.False(((Conversation)member.Conversations[0]).FileTransferHandler.TransferFile("photo.jpg"));
    }

    [Fact]
    public void Job17_ExitSignsEveryTeamOut()
    {
        Team team = App.Online();
        Messenger member = App.Member(team, App.Mail(), new List<string>());
        // switchProc runs on a thread the test owns, stored in the private switchThread field, so
        // exitApp finds it there and ends it.
        Thread switcher = new Thread(() => App.Call("switchProc"));
        typeof(CydaVanApp).GetField("switchThread", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, switcher);
        switcher.Start();
        // Waits until the thread has suspended itself inside switchProc.
        Assert.True(App.Wait(() => switcher.ThreadState == System.Threading.ThreadState.Suspended));
        // exitApp must sign the team out as seen by the member, set Teams to null and end the
        // switcher thread.
        CydaVanApp.exitApp();
        Assert.Equal(CydaVanApp.StateType.STATE_OFFLINE, team.State);
        Assert.Equal(MSNStatus.Offline, member.GetContact(team.MSNId).Status);
        Assert.Null(CydaVanApp.Teams);
        Assert.False(switcher.IsAlive);
    }
}
