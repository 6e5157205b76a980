/*
 * Starts and coordinates a tray-based messaging client that handles several team accounts. Main
 * reads settings and team accounts from the registry, builds the shared forms and the GroupServer
 * instance, starts a background ticker thread, runs the registration check, then brings every
 * loaded team online and enters the message loop. The static fields are the state that all methods
 * share: the team lists, the current team and the forms that doSwitch, showMainWindow and the
 * reload methods forward to. Team state changes reach the UI through doSwitch, which sets tree
 * icons, switches the main form's view and wakes the ticker while any team is connecting.
 * Registration codes are checked against an RSA public key, and without a valid code a day
 * countdown is kept in registry values and marker file timestamps.
 */
using System;
using System.Collections;
using System.Data;
using System.Diagnostics;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using DotMSN;
namespace CydaVan.v3.Enterprise
{
    public class CydaVanApp
    {
        /// <summary>
        /// doSwitch and showMainWindow handle only the offline, online and connecting states, so
        /// STATE_GLOBAL passes through their switches with no effect.
        /// </summary>
        public enum StateType
        {
            STATE_GLOBAL,
            STATE_OFFLINE,
            STATE_ONLINE,
            STATE_CONNECTING
        }
        public enum MsgType
        {
            MSG_NOTIFY = 1,
            MSG_COMMAND_RETURN,
            MSG_LEAVE_WORD,
            MSG_DOC
        }
        public enum ReceiveFileActionType
        {
            AS_A_GROUP_SEND_FILE = 1,
            AS_A_SHARE_FILE_TO_LIBRERY,
            WAIT_USER_CHOICE
        }
        public enum ReceiveMessageActionType
        {
            AS_A_CHAT_MESSAGE = 1,
            AS_A_NOTIFY_MESSAGE,
            AS_A_LEAVE_MESSAGE,
            WAIT_USER_CHOICE
        }
        /// <summary>
        /// init does not load this flag, so it reflects the Run entry only after setIsAutoRun has
        /// been called.
        /// </summary>
        public static bool isAutoRun = false;
        public static bool isShowMainWindow = false;
        public static bool isRemeberAccount = false;
        public static bool isRelease = true;
        public static string RemeberMSNId = "";
        /// <summary>
        /// Filled by Main with the folder that holds the running assembly.
        /// </summary>
        public static string BaseDir = "";
        public static string BaseRegDir = @"Software\CydaVanV3Enterprise";
        /// <summary>
        /// Relative names at first: Main prefixes both with BaseRegDir, so that step must run once
        /// and before any registry access.
        /// </summary>
        public static string ConfigRegDir = "Setting";
        public static string TeamConfigRegDir = "TeamAccounts";
        public static string RunRegDir = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Run";
        public static string DBName = "commdata.mdb";
        public static string FileStore = "filestore";
        public static string Templet = "templet";
        /// <summary>
        /// Used both for file paths and as the registry subkey separator, which works because
        /// Windows uses a backslash for both.
        /// </summary>
        public static string PathSeperator = System.IO.Path.DirectorySeparatorChar.ToString();
        public static string AppName = "CydaVanV3Enterprise";
        /// <summary>
        /// Remaining trial days, overwritten by checkRegCode from the value stored under DPath.
        /// </summary>
        public static int availableDay = 31;
        public static string RegisterId = "";
        public static string RegisterCode = "";
        /// <summary>
        /// File name without extension of the marker file whose creation time checkRegCode reads;
        /// init loads it from the TempFile setting.
        /// </summary>
        public static string tempFileName = "";
        public static bool isShowRegisterForm = false;
        /// <summary>
        /// CPath and DPath are registry keys whose "Default" values checkRegCode uses for the
        /// encrypted first-run date and the remaining day count.
        /// </summary>
        public static string CPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\Explorer\WPAHandlers";
        public static string DPath = @"SOFTWARE\Microsoft\Windows\CurrentVersion\DeviceSettings";
        public static DateTime createDate;
        /// <summary>
        /// RSA public key checkRegCode uses to verify registration codes as signatures.
        /// </summary>
        public static string PublicKey = "<RSAKeyValue><Modulus>7A63wkch8RoBluK7I/bGKHVFS19BWgQc90yRL09RSYcxutl7ituba/yKOUqyBjZWxOmFS4/LLCHLBZFXDUBV1w==</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
        /// <summary>
        /// MIME header for plain-text UTF-8 instant messages, followed by the message formatting
        /// field.
        /// </summary>
        public static string MsgHeader = "MIME-Version: 1.0\r\nContent-Type: text/plain; charset=UTF-8\r\nX-MMS-IM-Format: FN=Trebuchet%20MS; EF=; CO=800000; CS=0; PF=22";
        public static string[] Colors = { "ff00", "ff00ff", "ff0000", "ff", "808000", "800080", "800000", "8080", "8000", "80" };
        /// <summary>
        /// Ticker thread running switchProc; it suspends itself while no team is connecting and
        /// doSwitch resumes it.
        /// </summary>
        private static Thread switchThread;
        [STAThreadAttribute]
        private static void Main(String[] args)
        {
            // The "HomePage" argument only opens the product site and returns before any setup, so
            // no window or thread is created.
            if (args != null && args.Length > 0)
            {
                if (args[0].Equals("HomePage"))
                {
                    Process pHomePage = new Process();
                    pHomePage.StartInfo.FileName = "http://www.product-home.example";
                    // Giving a URL as the file name asks the system shell to open it with the
                    // default handler.
                    try
                    {
                        pHomePage.Start();
                    }
                    catch (System.ComponentModel.Win32Exception)
                    {
                        // Mono opens no URL itself: the desktop's opener does.
                        Process.Start("xdg-open", pHomePage.StartInfo.FileName);
                    }
                    return;
                }
            }
            BaseDir = System.Reflection.Assembly.GetExecutingAssembly().Location;
            // Drops the file name and keeps the folder, so a path ending in "app/CydaVan.exe"
            // gives one ending in "app".
            BaseDir = BaseDir.Substring(0, BaseDir.LastIndexOf(PathSeperator));
            // ConfigRegDir becomes BaseRegDir, the separator, then "Setting".
            ConfigRegDir = BaseRegDir + PathSeperator + ConfigRegDir;
            TeamConfigRegDir = BaseRegDir + PathSeperator + TeamConfigRegDir;
            Templet = BaseDir + PathSeperator + Templet;
            Teams = new ArrayList();
            OfflineTeams = new ArrayList();
            OnlineTeams = new ArrayList();
            ConnectingTeams = new ArrayList();
            // init adds loaded teams to Teams, so the lists must be allocated first.
            init();
            Server = GroupServer.getInstance();
            frmTrayIcon = new FrmTrayIcon();
            frmMain = new FrmMain();
            try
            {
                // Forms are built before the thread starts because switchProc reads frmTrayIcon
                // and frmMain on each tick.
                switchThread = new Thread(new ThreadStart(switchProc));
                switchThread.Start();
            }
            catch (Exception ex)
            {
                Utils.error(ex.ToString());
            }
            // The result is not used here; the call sets isShowRegisterForm, which showMainWindow
            // reads next, so this order matters.
            checkRegCode(RegisterId, RegisterCode);
            showMainWindow();
            AllOnline();
            // With a null team this refreshes the sign-in buttons and, while no team is current,
            // shows the global view.
            doSwitch(null);
            Application.Run();
        }
        /// <summary>
        /// Loop flag for switchProc; exitApp clears it to end the thread.
        /// </summary>
        private static bool isNext = true;
        /// <summary>
        /// Loads general settings from the Setting key, then one Team per subkey of the team
        /// accounts key.
        /// </summary>
        private static void init()
        {
            RegistryKey BaseKey;
            BaseKey = Utils.getConfigValues(ConfigRegDir);
            // A missing Setting key is created and reopened, so the reads below fall back to their
            // defaults.
            if (BaseKey == null)
            {
                Utils.error("Con't found some necessary Config infomation, application will rebuid it!");
                Utils.createSubReg(ConfigRegDir);
                BaseKey = Utils.getConfigValues(ConfigRegDir);
            }
            try
            {
                // Appending "" turns the stored object into a string.
                RemeberMSNId = BaseKey.GetValue("MSNId", "") + "";
                tempFileName = BaseKey.GetValue("TempFile", "").ToString();
                // Only the exact text "true" counts as true, matching what saveBoolConfig writes.
                if (BaseKey.GetValue("IsShowMainWindow", "true").ToString().Equals("true"))
                    isShowMainWindow = true;
                else
                    isShowMainWindow = false;
                if (BaseKey.GetValue("IsRemeberAccount", "false").ToString().Equals("true"))
                    isRemeberAccount = true;
                else
                    isRemeberAccount = false;
                // Only the exact text "Debug" changes isRelease; any other value leaves it true.
                if (BaseKey.GetValue("Mode", "Release").ToString().Equals("Debug"))
                    isRelease = false;
                RegisterId = BaseKey.GetValue("RegisterId", "") + "";
                RegisterCode = BaseKey.GetValue("RegisterCode", "") + "";
            }
            catch (Exception ex)
            {
                Utils.error(ex.ToString());
            }
            finally
            {
                // Close sits in its own try so that a null or failed key cannot throw out of init.
                try
                {
                    BaseKey.Close();
                }
                catch (Exception) { }
            }

            string[] teamAccounts;
            string teamPass;
            string teamName;
            if (!Utils.isRegExist(TeamConfigRegDir))
                Utils.createSubReg(TeamConfigRegDir);
            BaseKey = Utils.getConfigValues(TeamConfigRegDir);
            // Each subkey name is a team account id and also becomes the Team's account argument.
            teamAccounts = BaseKey.GetSubKeyNames();
            if (teamAccounts != null)
            {
                BaseKey.Close();
                for (int i = 0; i < teamAccounts.Length; i++)
                {
                    teamPass = "";
                    teamName = "";
                    BaseKey = getTeamConfigValues(teamAccounts[i]);
                    try
                    {
                        teamName = BaseKey.GetValue("Name", "").ToString();
                        // The password is stored encrypted under the value name "@" and is
                        // decrypted only when non-empty.
                        teamPass = BaseKey.GetValue("@", "").ToString();
                        if (teamPass.Length > 0)
                            teamPass = Utils.Decrypt(teamPass);
                    }
                    catch (Exception ex)
                    {
                        Utils.error(ex.ToString());
                    }
                    finally
                    {
                        try
                        {
                            BaseKey.Close();
                        }
                        catch (Exception) { }
                    }
                    // Accounts with no password are skipped, and after ten teams further subkeys
                    // are ignored but stay in the registry.
                    if (teamPass.Length > 0 && Teams.Count < 10)
                    {
                        Team tTeam = new Team(teamName, teamAccounts[i], teamPass);
                        tTeam.Setup();
                        Teams.Add(tTeam);
                    }
                }
            }
        }
        /// <summary>
        /// Refreshes the UI after a team's state or the current team changes. Sign-in buttons are
        /// rechecked first. With no current team the global view is shown, and a null actionTeam
        /// ends the call there.
        /// </summary>
        public static void doSwitch(Team actionTeam)
        {
            if (frmMain == null)
                return;
            frmMain.checkCanAllSign();
            if (frmTrayIcon != null)
                frmTrayIcon.checkCanAllSign();
            if (CurrentTeam == null)
            {
                frmMain.switchGlobals();
                if (actionTeam == null)
                    return;
            }
            switch (actionTeam.State)
            {
                case StateType.STATE_OFFLINE:
                    // Image list index 15 marks an offline team and index 14 an online one; the
                    // connecting case leaves the icon to the ticker.
                    actionTeam.treeNode.ImageIndex = 15;
                    actionTeam.treeNode.SelectedImageIndex = 15;
                    if (actionTeam == CurrentTeam)
                    {
                        frmMain.switchOffline();
                    }
                    break;
                case StateType.STATE_ONLINE:
                    actionTeam.treeNode.ImageIndex = 14;
                    actionTeam.treeNode.SelectedImageIndex = 14;
                    if (actionTeam == CurrentTeam)
                    {
                        frmMain.switchOnline();
                    }
                    break;
                case StateType.STATE_CONNECTING:
                    if (actionTeam == CurrentTeam)
                    {
                        frmMain.switchConnecting();
                    }
                    try
                    {
                        // Resume is called only while the ticker is suspended and a team is
                        // connecting; any exception it throws is logged through Utils.debug.
                        if (ConnectingTeams.Count > 0 && CydaVanApp.switchThread.ThreadState == System.Threading.ThreadState.Suspended)
                            CydaVanApp.switchThread.Resume();
                    }
                    catch (Exception ex)
                    {
                        Utils.debug(ex.ToString());
                    }
                    break;
            }
        }
        /// <summary>
        /// Ticks every 500 ms and passes the running counter to the tray and the visible main form,
        /// which use it for the connecting display. The thread suspends itself at the top of any
        /// loop when ConnectingTeams is empty and continues from there once resumed.
        /// </summary>
        private static void switchProc()
        {
            long times = 0;
            while (isNext)
            {
                if (ConnectingTeams.Count == 0)
                    CydaVanApp.switchThread.Suspend();
                if (frmTrayIcon != null)
                {
                    frmTrayIcon.setConnectingState(times);
                }
                if (frmMain != null)
                    if (frmMain.Visible == true)
                        frmMain.setConnectingState(times);
                times++;
                // Skipping the sleep after exit is requested lets the loop end at once.
                if (isNext)
                    Thread.Sleep(500);
            }
        }
        /// <summary>
        /// A hidden main form gets the view matching the current team's state before it is shown; a
        /// visible one is restored from minimised or maximised and focused.
        /// </summary>
        public static void showMainWindow()
        {
            if (!frmMain.Visible)
            {
                if (CydaVanApp.CurrentTeam == null)
                {
                    frmMain.switchGlobals();
                }
                else
                {
                    switch (CydaVanApp.CurrentTeam.State)
                    {
                        case CydaVanApp.StateType.STATE_OFFLINE:
                            frmMain.switchOffline();
                            break;
                        case CydaVanApp.StateType.STATE_ONLINE:
                            frmMain.switchOnline();
                            break;
                        case CydaVanApp.StateType.STATE_CONNECTING:
                            frmMain.switchConnecting();
                            break;
                    }
                }
                frmMain.Show();
                // The register form opens when the last check failed or when the tray's Register
                // menu item is visible.
                if (CydaVanApp.isShowRegisterForm || frmTrayIcon.mnuRegister.Visible)
                    CydaVanApp.showFrmRegister();
                // With no team accounts at all the user is prompted to add the first one.
                if (CydaVanApp.Teams.Count == 0)
                    frmMain.addNewTeamAccount();
            }
            else
            {
                if (frmMain.WindowState != FormWindowState.Normal)
                    frmMain.WindowState = FormWindowState.Normal;
                frmMain.Focus();
            }
        }
        public static FrmMain frmMain;
        public static FrmTrayIcon frmTrayIcon;
        public static FrmRegister frmRegister;
        public static Team CurrentTeam;
        /// <summary>
        /// Teams holds every loaded account. This class reads only ConnectingTeams' count and
        /// clears all three state lists on exit.
        /// </summary>
        public static ArrayList Teams;
        public static ArrayList OfflineTeams;
        public static ArrayList OnlineTeams;
        public static ArrayList ConnectingTeams;
        public static GroupServer Server;
        /// <summary>
        /// Shutdown order: clear isNext, take the current team and then every team offline, wake
        /// and stop the ticker, release the forms, then end the message loop.
        /// </summary>
        public static void exitApp()
        {
            isNext = false;
            if (CurrentTeam != null)
            {
                CurrentTeam.Offline();
                CurrentTeam = null;
            }
            ConnectingTeams.Clear();
            OnlineTeams.Clear();
            OfflineTeams.Clear();
            for (int i = 0; i < Teams.Count; i++)
            {
                if (Teams[i] != null)
                {
                    Team tempTeam = (Team)Teams[i];
                    tempTeam.Offline();
                }
            }
            Teams.Clear();
            Teams = null;
            // A suspended thread never rechecks isNext, so it is resumed and joined, letting it
            // leave its loop before Abort runs.
            if (CydaVanApp.switchThread.ThreadState == System.Threading.ThreadState.Suspended)
            {
                CydaVanApp.switchThread.Resume();
                CydaVanApp.switchThread.Join();
            }
            try
            {
                CydaVanApp.switchThread.Abort();
            }
            catch (Exception ex)
            {
                Utils.MsgBox(null, ex.ToString());
            }
            CydaVanApp.switchThread = null;
            if (frmMain != null)
            {
                frmMain = null;
            }
            if (frmTrayIcon != null)
            {
                // The tray form gets its own exitApp call, while frmMain is only released.
                frmTrayIcon.exitApp();
                frmTrayIcon = null;
            }
            Application.Exit();
        }
        /// <summary>
        /// Log lines are dropped while the main form is missing or hidden.
        /// </summary>
        public static void log(string str)
        {
            if (frmMain != null && frmMain.Visible == true)
                frmMain.addLog(str);
        }
        /// <summary>
        /// Requires frmMain to exist, as it is used without a null check.
        /// </summary>
        public static void reloadMessages()
        {
            frmMain.reloadMessages();
        }
        public static void reloadContacts()
        {
            if (frmMain != null)
            {
                frmMain.reloadContacts();
            }
        }
        public static void reloadNotifies()
        {
            frmMain.reloadNotifies();
        }
        /// <summary>
        /// One register form instance is reused. With a visible main form it is shown through
        /// frmMain, centred on it; otherwise it opens as a modal dialog centred on the screen.
        /// </summary>
        public static void showFrmRegister()
        {
            if (frmRegister == null)
                frmRegister = new FrmRegister();
            if (frmMain != null && frmMain.Visible == true)
            {
                frmRegister.StartPosition = FormStartPosition.CenterParent;
                frmMain.showFrmRegister();
            }
            else
            {
                frmRegister.StartPosition = FormStartPosition.CenterScreen;
                frmRegister.ShowDialog();
            }
        }
        /// <summary>
        /// Contact presence events are forwarded to the main form when it exists and are dropped
        /// otherwise.
        /// </summary>
        public static void ContactOnline(DotMSN.ContactEventArgs e)
        {
            if (frmMain != null)
            {
                frmMain.ContactOnline(e);
            }
        }
        public static void ContactOffline(DotMSN.ContactEventArgs e)
        {
            if (frmMain != null)
            {
                frmMain.ContactOffline(e);
            }
        }
        /// <summary>
        /// The id is fitted to exactly 16 characters and the Base64 code is verified as a PKCS#1
        /// signature with MD5 over the id's ASCII bytes. A valid pair is saved and pushed to the
        /// forms; otherwise the trial countdown is updated. isShowRegisterForm is set to the
        /// opposite of the result.
        /// </summary>
        public static bool checkRegCode(string RegisterId, string RegisterCode)
        {
            bool Result = false;
            // A 20-character id is cut to its first 16 characters, and "abc" gets 13 trailing
            // spaces.
            while (RegisterId.Length > 16)
                RegisterId = RegisterId.Substring(0, 16);
            while (RegisterId.Length < 16)
                RegisterId += " ";
            ASCIIEncoding byteConverter = new ASCIIEncoding();
            RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
            RSA.FromXmlString(CydaVanApp.PublicKey);
            RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);
            RSADeformatter.SetHashAlgorithm("MD5");
            bool Verified = false;
            try
            {
                // A malformed Base64 code throws, which is swallowed here and leaves Verified
                // false.
                Verified = RSADeformatter.VerifySignature(byteConverter.GetBytes(RegisterId), Convert.FromBase64String(RegisterCode));
            }
            catch (Exception) { }
            if ((RegisterId != null && RegisterId.Length == 16) && Verified)
            {
                RegistryKey BaseKey = Utils.getConfigValues(ConfigRegDir);
                try
                {
                    // The padded id is stored, so later reads already have 16 characters.
                    BaseKey.SetValue("RegisterId", RegisterId);
                    BaseKey.SetValue("RegisterCode", RegisterCode);
                    Result = true;
                    if (frmMain != null)
                        frmMain.setIsRegisted(Result);
                    if (frmTrayIcon != null)
                        frmTrayIcon.setIsRegisted(Result);
                }
                catch (Exception) { }
                finally
                {
                    BaseKey.Close();
                }
            }
            else
            {
                String HexStr;
                // dtn is the reference time. tmpDateTime starts equal to it, and if it is still
                // equal after the checks below, today's count and marker file are written.
                DateTime dtn = DateTime.Now;
                DateTime tmpDateTime = dtn;
                if (!Utils.isRegExist(CPath))
                    Utils.createSubReg(CPath);
                RegistryKey BaseKey = Utils.getConfigValues(CPath);
                try
                {
                    // When toDate returns dtn itself, no stored first-run date was read, so now is
                    // saved as the encrypted first-run date.
                    HexStr = BaseKey.GetValue("Default", "").ToString();
                    if (HexStr.Length > 0)
                        HexStr = Utils.Decrypt(HexStr);
                    createDate = Utils.toDate(HexStr, dtn);
                    if (createDate.Equals(dtn))
                    {
                        BaseKey.SetValue("Default", Utils.Encrypt(createDate.ToString()));
                    }
                    // createDate ends up one calendar month after the first run.
                    createDate = createDate.AddMonths(1);
                }
                catch (Exception) { }
                finally
                {
                    BaseKey.Close();
                }
                if (!Utils.isRegExist(DPath))
                    Utils.createSubReg(DPath);
                BaseKey = Utils.getConfigValues(DPath);
                try
                {
                    // The encrypted remaining day count is read, defaulting to 31 when absent.
                    HexStr = BaseKey.GetValue("Default", "").ToString();
                    if (HexStr.Length > 0)
                        HexStr = Utils.Decrypt(HexStr);
                    availableDay = Utils.toInt(HexStr, 31);
                    if (availableDay > 0)
                    {
                        // The marker file is looked for in the temp folder first, then in the
                        // system directory, and its creation time stands for the last day counted.
                        HexStr = System.IO.Path.GetTempPath() + System.IO.Path.DirectorySeparatorChar + tempFileName + ".tmp";
                        if (System.IO.File.Exists(HexStr))
                            tmpDateTime = System.IO.File.GetCreationTime(HexStr);
                        else
                        {
                            HexStr = Environment.SystemDirectory + System.IO.Path.DirectorySeparatorChar + tempFileName + ".tmp";
                            if (System.IO.File.Exists(HexStr))
                                tmpDateTime = System.IO.File.GetCreationTime(HexStr);
                        }
                        // A marker created on an earlier calendar day takes one day off, so 31
                        // becomes 30, and resets tmpDateTime to trigger a rewrite. A marker from
                        // today changes nothing, and a missing marker leaves tmpDateTime at dtn,
                        // so the count is rewritten without being decremented.
                        if ((!(tmpDateTime.Equals(dtn)) && !(tmpDateTime.ToShortDateString().Equals(dtn.ToShortDateString()))))
                        {
                            tmpDateTime = dtn;
                            availableDay -= 1;
                        }
                    }
                    // The count is saved first. GetTempFileName then creates a new empty file in
                    // the temp folder, which is copied into the system directory and whose name is
                    // stored as TempFile for the next check.
                    if (tmpDateTime.Equals(dtn))
                    {

                        HexStr = availableDay + "";
                        BaseKey.SetValue("Default", Utils.Encrypt(HexStr));
                        HexStr = System.IO.Path.GetTempFileName();
                        HexStr = System.IO.Path.GetFileNameWithoutExtension(HexStr);
                        string source = System.IO.Path.GetTempPath() + System.IO.Path.DirectorySeparatorChar + HexStr + ".tmp";
                        string dest = Environment.SystemDirectory + System.IO.Path.DirectorySeparatorChar + HexStr + ".tmp";
                        // If this copy fails, the catch below logs the error, and the day count
                        // saved above stays written.
                        System.IO.File.Copy(source, dest, true);
                        CydaVanApp.saveConfigValue("TempFile", HexStr);
                    }
                }
                catch (Exception ex)
                {
                    Utils.error(ex.ToString());
                }
                finally { BaseKey.Close(); }
            }
            isShowRegisterForm = !Result;
            return Result;
        }//end function
        public static object getRegCodeObj()
        {
            return "";
        }
        public static RegistryKey getTeamConfigValues(string teamAccount)
        {
            return Utils.getConfigValues(TeamConfigRegDir + PathSeperator + teamAccount);
        }
        /// <summary>
        /// Creates the team's subkey if needed, then opens it, so the caller gets a key even for a
        /// new account.
        /// </summary>
        public static RegistryKey createTeamConfig(string teamAccount)
        {
            if (!Utils.isRegExist(TeamConfigRegDir + PathSeperator + teamAccount))
                Utils.createSubReg(TeamConfigRegDir + PathSeperator + teamAccount);
            return Utils.getConfigValues(TeamConfigRegDir + PathSeperator + teamAccount);
        }
        public static void deleteTeamConfig(string teamAccount)
        {
            Utils.deleteSubReg(TeamConfigRegDir + PathSeperator + teamAccount);
        }
        /// <summary>
        /// Adds or removes the executable path under the Run key path named by RunRegDir.
        /// </summary>
        public static void setIsAutoRun(bool tIsAutoRun)
        {
            isAutoRun = tIsAutoRun;
            if (isAutoRun)
                Utils.saveSignConfigValue(RunRegDir, AppName, Application.ExecutablePath);
            else
                Utils.deleteSignConfigValue(RunRegDir, AppName);
        }
        public static void setIsShowMainWindow(bool tIsShowMainWindow)
        {
            isShowMainWindow = tIsShowMainWindow;
            saveBoolConfig("IsShowMainWindow", isShowMainWindow);
        }
        /// <summary>
        /// Turning remembering off also clears the stored MSN id; turning it on saves the current
        /// id.
        /// </summary>
        public static void setIsRemeberAccount(bool tIsRemeberAccount)
        {
            isRemeberAccount = tIsRemeberAccount;
            saveBoolConfig("IsRemeberAccount", isRemeberAccount);
            if (!isRemeberAccount)
                RemeberMSNId = "";
            saveConfigValue("MSNId", RemeberMSNId);
        }
        /// <summary>
        /// Booleans are stored as the text "true" or "false", matching the exact comparisons in
        /// init.
        /// </summary>
        public static void saveTeamBoolConfig(string teamAccount, string itemName, bool itemValue)
        {
            if (itemValue)
                saveTeamConfigValue(teamAccount, itemName, "true");
            else
                saveTeamConfigValue(teamAccount, itemName, "false");
        }
        public static void saveBoolConfig(string itemName, bool itemValue)
        {
            if (itemValue)
                saveConfigValue(itemName, "true");
            else
                saveConfigValue(itemName, "false");
        }
        public static void saveTeamConfigValue(string teamAccount, string itemName, string itemValue)
        {
            Utils.saveSignConfigValue(TeamConfigRegDir + PathSeperator + teamAccount, itemName, itemValue);
        }
        public static void saveConfigValue(string itemName, string itemValue)
        {
            Utils.saveSignConfigValue(ConfigRegDir, itemName, itemValue);
        }
        public static void NextMsgColor()
        {
        }
        /// <summary>
        /// Linear search by Id. After the first match, i is set past the end to stop the loop, so
        /// with three teams a match at index 1 sets i to 4.
        /// </summary>
        public static void setCurrent(string tID)
        {
            for (int i = 0; i < Teams.Count; i++)
            {
                if (((Team)Teams[i]).Id == tID)
                {
                    setCurrent((Team)Teams[i]);
                    i = Teams.Count + 1;
                }
            }
        }
        /// <summary>
        /// Setting the current team always runs doSwitch with it, so the main form switches to that
        /// team's view.
        /// </summary>
        public static void setCurrent(Team newTeam)
        {
            CurrentTeam = newTeam;
            doSwitch(CurrentTeam);
        }
        /// <summary>
        /// Creation is silently ignored once ten teams exist. Otherwise Setup runs, then newName
        /// and newPassword with the same values, before the team is added to Teams and to the main
        /// form's tree.
        /// </summary>
        public static void CreateTeam(string name, string email, string password)
        {
            if (Teams.Count < 10)
            {
                Team newTeam = new Team(name, email, password);
                newTeam.Setup();
                newTeam.newName(name);
                newTeam.newPassword(password);
                CydaVanApp.Teams.Add(newTeam);
                frmMain.addTeamTree(newTeam);
            }
        }
        /// <summary>
        /// Each team's Online call runs in list order on the caller's thread.
        /// </summary>
        public static void AllOnline()
        {
            for (int i = 0; i < Teams.Count; i++)
            {
                Team tempTeam = (Team)Teams[i];
                tempTeam.Online();
            }
        }
        public static void AllOffline()
        {
            for (int i = 0; i < Teams.Count; i++)
            {
                Team tempTeam = (Team)Teams[i];
                tempTeam.Offline();
            }
        }
    }
}
