/*
 * Manages one account's files, settings, database and connection. The constructor only fills
 * fields. Setup must run before Online or any query, because it creates the account folder, copies
 * the template database, loads registry settings, creates the MSNProxy and opens the shared DB
 * connection. Each setter writes its value both to the field and to the account's registry config.
 * State changes go through updateState, which the proxy also calls from its own thread. UnSetup
 * stops the proxy, closes the database and deletes the folder and config.
 */
#region
using System;
using System.Data;
using System.Data.OleDb;
using System.Windows.Forms;
#endregion

namespace CydaVan.v3.Enterprise
{
    /// <summary>
    /// One signed-in account. It holds its own folder, database, registry settings and proxy, and
    /// sits in exactly one of the CydaVanApp state lists.
    /// </summary>
    public class Team
    {
        /// <summary>
        /// Created in Setup and cleared in UnSetup. Online uses it without a null check, so Setup
        /// must run first.
        /// </summary>
        public MSNProxy Proxy = null;
        /// <summary>
        /// Opened once in Setup and shared by Query, Excute, getQueryStr and isExist; newCon gives
        /// a separate connection instead.
        /// </summary>
        public OleDbConnection DB = null;

        public string MSNId = null;
        public string MSNPassword = null;
        public string Id = null;
        public string Name = null;
        public string FileStoreDir = null;
        public string adminAccount = null;

        public TreeNode treeNode = null;

        public bool isAutoSignIn = false;
        public bool isAllowUserLeaveOnChat = false;
        public bool isRemeberAccount = false;

        public CydaVanApp.ReceiveMessageActionType receiveMessageAction;
        public CydaVanApp.ReceiveFileActionType receiveFileAction;

        public CydaVanApp.StateType State = CydaVanApp.StateType.STATE_OFFLINE;

        public Team(string tName, string tMSNId, string tMSNPassword)
        {
            Name = tName;
            MSNId = tMSNId;
            MSNPassword = tMSNPassword;
            // A null or blank name, such as "  ", falls back to the MSN id.
            if (Name == null || Name.Trim().Length == 0)
                Name = MSNId;
            
            receiveMessageAction = CydaVanApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE;
            receiveFileAction = CydaVanApp.ReceiveFileActionType.AS_A_SHARE_FILE_TO_LIBRERY;
            
            // Id is the MSN id and names both the account's folder and its registry config, so two
            // teams with the same MSN id would share them.
            Id = MSNId;
            // Made of BaseDir, then Id, then FileStore, each joined by PathSeperator.
            FileStoreDir = CydaVanApp.BaseDir + CydaVanApp.PathSeperator + Id + CydaVanApp.PathSeperator + CydaVanApp.FileStore;
            adminAccount = "";
        }

        public void Setup()
        {
            string dir = CydaVanApp.BaseDir + CydaVanApp.PathSeperator + Id;

            if (!System.IO.Directory.Exists(dir))
            {
                System.IO.Directory.CreateDirectory(dir);
            }

            // dir now names the database file, and the connection string at the end of Setup
            // reuses it.
            dir = dir + CydaVanApp.PathSeperator + CydaVanApp.DBName;
            // The template is copied only when no database exists yet, so an existing account
            // keeps its data.
            if (!System.IO.File.Exists(dir))
            {
                System.IO.File.Copy(CydaVanApp.Templet + CydaVanApp.PathSeperator + CydaVanApp.DBName, dir);
            }

            if (!System.IO.Directory.Exists(FileStoreDir))
            {
                System.IO.Directory.CreateDirectory(FileStoreDir);
            }

            // Registry values loaded here replace the constructor's defaults for the two action
            // fields.
            initTeamConfig();

            // The proxy is created before the database opens, so if Open throws, Proxy is already
            // set.
            Proxy = new MSNProxy(this);
            DB = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + dir);
            DB.Open();
        }

        public void UnSetup()
        {
            try
            {
                // Failures from stopping the proxy or closing the database are swallowed, so the
                // folder and config are removed anyway.
                Proxy.StopMSNProxyServer();                
            }
            catch (Exception) { }
            try
            {
                DB.Close();
            }
            catch (Exception) { }
            Proxy = null;
            DB = null;

            // The folder is deleted recursively, database and stored files included, after DB is
            // closed so the database file is no longer held open.
            string dir = CydaVanApp.BaseDir + CydaVanApp.PathSeperator + Id;

            if (System.IO.Directory.Exists(dir))
                System.IO.Directory.Delete(dir, true);

            CydaVanApp.deleteTeamConfig(Id);
        }

        public OleDbConnection newCon()
        {
            // Builds the same path as Setup but returns a connection that is not yet open; the
            // caller opens and closes it.
            return new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0;Data Source=" + CydaVanApp.BaseDir + CydaVanApp.PathSeperator + Id + CydaVanApp.PathSeperator + CydaVanApp.DBName);
        }

        public OleDbDataReader Query(string SQL)
        {
            return Utils.Query(SQL, DB);
        }

        public void Excute(string SQL)
        {
            Utils.Excute(SQL, DB);
        }

        public string getQueryStr(string SQL)
        {
            return Utils.getQueryStr(SQL, DB);
        }

        public bool isExist(string SQL)
        {
            return Utils.isExist(SQL, DB);
        }

        public void newName(string newName)
        {
            Name = newName;
            CydaVanApp.saveTeamConfigValue(Id, "Name", Name);
        }

        public void newPassword(string newPassword)
        {
            MSNPassword = newPassword;
            // The password is stored under the key "@" as the result of Utils.Encrypt.
            CydaVanApp.saveTeamConfigValue(Id, "@", Utils.Encrypt(MSNPassword));
        }

        public void setIsAutoSignIn(bool tIsAutoSignIn)
        {
            isAutoSignIn = tIsAutoSignIn;
            CydaVanApp.saveTeamBoolConfig(Id, "IsAutoSignIn", isAutoSignIn);
        }

        public void setIsAllowUserLeaveOnChat(bool tIsAllowUserLeaveOnChat)
        {
            isAllowUserLeaveOnChat = tIsAllowUserLeaveOnChat;
            CydaVanApp.saveTeamBoolConfig(Id, "IsAllowUserLeaveOnChat", isAllowUserLeaveOnChat);
        }
        public void setIsRemeberAccount(bool tIsRemeberAccount)
        {
            isRemeberAccount = tIsRemeberAccount;
            CydaVanApp.saveTeamBoolConfig(Id, "IsRemeberAccount", isRemeberAccount);
        }

        public void setReceiveMessageAction(CydaVanApp.ReceiveMessageActionType tReceiveMessageAction)
        {
            receiveMessageAction = tReceiveMessageAction;
            // Saved as the enum's number in text, for example 3 becomes "3", which is the form
            // initTeamConfig parses back.
            CydaVanApp.saveTeamConfigValue(Id, "ReceiveMessageAction", ((int)receiveMessageAction) + "");
        }

        public void setReceiveFileAction(CydaVanApp.ReceiveFileActionType tReceiveFileAction)
        {
            receiveFileAction = tReceiveFileAction;
            CydaVanApp.saveTeamConfigValue(Id, "ReceiveFileAction", ((int)receiveFileAction) + "");
        }

        private void initTeamConfig()
        {
            string val = "";
            Microsoft.Win32.RegistryKey rk = CydaVanApp.getTeamConfigValues(Id);

            // The key is created when missing, so a first setup starts from the default values
            // read below.
            if (rk == null)
            {
                rk = CydaVanApp.createTeamConfig(Id);
            }


            try
            {
                val = rk.GetValue("ReceiveMessageAction", "1").ToString();
                // Only the exact strings "1" to "4" are parsed; anything else, such as "5" or "
                // 1", gives AS_A_CHAT_MESSAGE. A missing value reads as "1".
                if (val.Equals("1") || val.Equals("2") || val.Equals("3") || val.Equals("4"))
                {
                    receiveMessageAction = (CydaVanApp.ReceiveMessageActionType)Int32.Parse(val);
                }
                else
                {
                    receiveMessageAction = CydaVanApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE;
                }

                // A missing value reads as "2", and only "1" to "3" are accepted.
                val = rk.GetValue("ReceiveFileAction", "2").ToString();
                if (val.Equals("1") || val.Equals("2") || val.Equals("3"))
                {
                    receiveFileAction = (CydaVanApp.ReceiveFileActionType)Int32.Parse(val);
                }
                else
                {
                    receiveFileAction = CydaVanApp.ReceiveFileActionType.AS_A_SHARE_FILE_TO_LIBRERY;
                }


                // Only the exact string "true" counts, so "True" reads as false. A missing value
                // reads as "true".
                if (rk.GetValue("IsAllowUserLeaveOnChat", "true").ToString().Equals("true"))
                {
                    isAllowUserLeaveOnChat = true;
                }
                else
                {
                    isAllowUserLeaveOnChat = false;
                }



                if (rk.GetValue("IsAutoSignIn", "true").ToString().Equals("true"))
                {
                    isAutoSignIn = true;
                }
                else
                {
                    isAutoSignIn = false;
                }

                // Unlike the two settings above, a missing value here reads as "false".
                if (rk.GetValue("IsRemeberAccount", "false").ToString().Equals("true"))
                {
                    isRemeberAccount = true;
                }
                else
                {
                    isRemeberAccount = false;
                }

            }
            catch (Exception ee)
            {
                // An exception partway through leaves the fields read so far set and the rest at
                // their earlier values.
                Utils.error(ee.ToString());
            }
            finally
            {
                try
                {
                    // Runs in finally, so the key is closed even when reading failed.
                    rk.Close();
                }
                catch(Exception){}
            }
        }

        public void Online()
        {
            // Only an OFFLINE team can start. Setting CONNECTING before the proxy starts makes a
            // repeated call return early.
            if (State != CydaVanApp.StateType.STATE_OFFLINE)
                return;

            updateState(CydaVanApp.StateType.STATE_CONNECTING);
            Proxy.StartMSNProxyServer();
        }

        public void Offline()
        {
            if (State == CydaVanApp.StateType.STATE_OFFLINE)
                return;

            // OFFLINE is set here first because aborting the proxy thread skips the loop's own
            // offline update at its end.
            updateState(CydaVanApp.StateType.STATE_OFFLINE);

            if(Proxy != null)
                Proxy.StopMSNProxyServer();
        }

        public void updateState(CydaVanApp.StateType newState)
        {
            // Keeps the team in exactly the list that matches its state: it leaves the old state's
            // list, then joins the new one. Calling it with the current state removes and re-adds
            // the team and still calls doSwitch.
            switch (State)
            {
                case CydaVanApp.StateType.STATE_ONLINE:
                    CydaVanApp.OnlineTeams.Remove(this);
                    break;
                case CydaVanApp.StateType.STATE_OFFLINE:
                    CydaVanApp.OfflineTeams.Remove(this);
                    break;
                case CydaVanApp.StateType.STATE_CONNECTING:
                    CydaVanApp.ConnectingTeams.Remove(this);
                    break;
            }

            State = newState;

            switch (State)
            {
                case CydaVanApp.StateType.STATE_ONLINE:
                    CydaVanApp.OnlineTeams.Add(this);
                    break;
                case CydaVanApp.StateType.STATE_OFFLINE:
                    CydaVanApp.OfflineTeams.Add(this);
                    break;
                case CydaVanApp.StateType.STATE_CONNECTING:
                    CydaVanApp.ConnectingTeams.Add(this);
                    break;
            }

            CydaVanApp.doSwitch(this);
        }

        public override string ToString()
        {
            // The constructor sets Name to the MSN id when no name is given, so the id is shown in
            // that case.
            return Name;
        }
    }
}
