/*
 * Runs one account's messenger session on a background thread and passes its events on to the team
 * and to CydaVanApp. StartMSNProxyServer launches ControlProxyServer. That loop creates a
 * Messenger, wires the event handlers and signs in with the team's credentials. While connected,
 * it runs the tasks that other threads put in through addTask. Sign-in state goes back through
 * team.updateState: the team sets CONNECTING before the start, the sync handler sets ONLINE once
 * the contact list has synchronized, and OFFLINE is set on a connection failure or when the loop
 * ends. The query helpers and getters use the messenger field directly, so they need a session
 * that has been created and not yet cleared.
 */
#region
using System;
using System.Threading;
using System.Windows.Forms;
using System.Collections;
using DotMSN;
#endregion

namespace CydaVan.v3.Enterprise
{
    public class MSNProxy
    {
        /// <summary>
        /// A new instance is made on each connect attempt and set to null when the connect loop
        /// finishes normally. Event handlers are attached to each instance separately.
        /// </summary>
        public Messenger messenger = null;
        private Thread ControlThread = null;
        /// <summary>
        /// Wrapped by Queue.Synchronized in the constructor because addTask enqueues from callers'
        /// threads while the control thread dequeues.
        /// </summary>
        private Queue taskQueue = null;
        private Team team = null;

        /// <summary>
        /// Reset to 0 each time the control thread starts its loop.
        /// </summary>
        private int tryCount = 0;
        private bool isUserSync = false;

        public MSNProxy(Team tTeam)
        {
            taskQueue = Queue.Synchronized(new Queue());
            team = tTeam;
        }

        public void userSync()
        {
            if (!isUserSync)
            {
            }
        }

        /// <summary>
        /// Starts the thread and returns at once, so sign-in results arrive later through
        /// updateState calls from that thread and the event handlers. If the thread cannot be
        /// created or started, the team is marked offline right away.
        /// </summary>
        public void StartMSNProxyServer()
        {
            try
            {
                ControlThread = new Thread(new ThreadStart(ControlProxyServer));
                ControlThread.Start();
            }
            catch (Exception e)
            {
                Utils.error(e.ToString());
                team.updateState(CydaVanApp.StateType.STATE_OFFLINE);
            }
        }

        /// <summary>
        /// Aborting the thread skips the cleanup that follows the loop, so the connection is closed
        /// here instead. If the proxy was never started, ControlThread is null and the exception
        /// from Abort is caught and logged. The team state is not changed here; Team.Offline sets
        /// OFFLINE before calling this.
        /// </summary>
        public void StopMSNProxyServer()
        {
            try
            {
                ControlThread.Abort();
            }
            catch (Exception ex)
            {
                Utils.debug(ex.ToString());
            }

            try
            {
                if (messenger != null)
                    messenger.CloseConnection();
            }
            catch (Exception e)
            {
                Utils.debug(e.ToString());
            }
        }

        /// <summary>
        /// Connect loop. Only an attempt that does not connect is counted. A live connection sets
        /// tryCount to 1, so the next failed connect raises it to 2 and ends the loop. A fresh start
        /// gets up to two connect attempts 2 seconds apart. While connected, queued tasks are run.
        /// After the loop the team is always marked offline.
        /// </summary>
        private void ControlProxyServer()
        {
            tryCount = 0;
            while (tryCount < 2)
            {
                // The loop still sleeps 2 seconds on each pass while connected, so a queued task
                // can wait up to about that long before it runs.
                if (messenger != null && messenger.Connected)
                {
                    tryCount = 1;
                    while (taskQueue.Count > 0)
                        doTask((Task)taskQueue.Dequeue());
                }
                else if (TestMSNServer())
                {
                    try
                    {
                        messenger = new Messenger();
                        messenger.ContactOnline += ContactOnline;
                        messenger.ContactOffline += ContactOffline;
                        messenger.ConversationCreated += ConversationCreated;
                        messenger.SynchronizationCompleted += OnSynchronizationCompleted;
                        messenger.ReverseAdded += OnReverseAdded;
                        messenger.ConnectionFailure += OnConnectionFailure;
                        // Connect and SynchronizeList share one try block. An exception from
                        // either is logged, and the attempt is then judged only by
                        // messenger.Connected.
                        messenger.Connect(team.MSNId, team.MSNPassword);

                        messenger.SynchronizeList();
                    }
                    catch (Exception e)
                    {
                        Utils.error(e.ToString());
                    }
                    if (!messenger.Connected)
                        tryCount = tryCount + 1;
                }
                Thread.Sleep(2000);
            }
            try
            {
                if (messenger != null)
                    messenger.CloseConnection();
            }
            catch (Exception ) {}

            // Runs on the control thread, so the team's state lists are changed from this thread,
            // not from the caller's.
            team.updateState(CydaVanApp.StateType.STATE_OFFLINE);
            messenger = null;
        }

        private void doTask(Task t)
        {
            // Only TASK_REQUEST_CONVERSATION does anything. The other types, and a default Type of
            // 0 that matches no case, are taken off the queue and dropped.
            switch (t.Type)
            {
                case Task.TaskType.TASK_REQUEST_CONVERSATION:
                    ReqeustConversation(t.Parameter1);
                    break;

                case Task.TaskType.TASK_CHECK_MSG:
                    break;

                case Task.TaskType.TASK_SEND_MSG:
                    break;

                case Task.TaskType.TASK_INVOTE_CONTACT:
                    break;
            }
        }

        /// <summary>
        /// Tasks are queued here. The connect loop takes them off the queue while connected.
        /// </summary>
        public void addTask(Task t)
        {
            taskQueue.Enqueue(t);
        }

        public void ReqeustConversation(string mail)
        {
            messenger.RequestConversation(mail);
        }

        public bool isFriends(string mail)
        {
            // Any non-null result from GetContact counts; the contact's status is not looked at.
            Contact c = messenger.GetContact(mail);
            if (c != null)
                return true;

            return false;
        }

        public bool isOnline(string mail)
        {
            Contact c = messenger.GetContact(mail);
            // Any status except Offline counts, so a Busy contact is reported as online.
            if (c != null && c.Status != MSNStatus.Offline)
                return true;

            return false;
        }

        /// <summary>
        /// Only the team state changes here. The loop keeps running, sees on its next pass that the
        /// messenger is not connected and makes a new connect attempt, which can bring the team
        /// back online.
        /// </summary>
        private void OnConnectionFailure(Messenger sender, ConnectionErrorEventArgs e)
        {
            team.updateState(CydaVanApp.StateType.STATE_OFFLINE);
        }

        /// <summary>
        /// This handler, not a successful Connect, moves the team to ONLINE, so the team stays
        /// CONNECTING until the contact list has synchronized.
        /// </summary>
        private void OnSynchronizationCompleted(Messenger sender, EventArgs e)
        {
            //设为BUSY，把档案附附隐藏
            messenger.SetStatus(MSNStatus.Busy);
            userSync();
            //MSN登录成功啦
            team.updateState(CydaVanApp.StateType.STATE_ONLINE);
            Utils.Log("You are online now.");
        }

        /// <summary>
        /// Fired when another user adds this account. That user is unblocked and added to this
        /// account's contacts in turn.
        /// </summary>
        private void OnReverseAdded(Messenger sender, ContactEventArgs e)
        {
            e.Contact.Blocked = false;
            //加入一个正向加入此对话者
            messenger.AddContact(e.Contact.Mail);
        }

        /// <summary>
        /// A conversation whose ClientData is already set gets none of these handlers, so its
        /// messages, joins and leaves are not passed to CydaVanApp.Server.
        /// </summary>
        private void ConversationCreated(Messenger sender, ConversationEventArgs e)
        {
            Utils.debug("Conversation object created");
            if (e.Conversation.ClientData != null)
                return;

            //注册会话事件
            e.Conversation.ContactJoin += ContactJoined;
            e.Conversation.ConnectionEstablished += ConnectionEstablished;
            e.Conversation.UserTyping += ContactTyping;
            //处理档案附附接收事件
            e.Conversation.FileTransferHandler.InvitationReceived += FileTransferHandler_FileTransferInvitation;
            //注册信息接收事件
            e.Conversation.MessageReceived += MsgReceived;
            //注册用户离开事件
            e.Conversation.ContactLeave += ContactLeaved;
        }
        private void ConnectionEstablished(Conversation sender, EventArgs e)
        {
            Utils.debug("connection established.");
        }

        private void ContactTyping(Conversation sender, ContactEventArgs e)
        {
        }

        private void ContactOnline(Messenger sender, ContactEventArgs e)
        {
            Utils.Log(e.Contact.Mail + " online");
            // Each contact that comes online triggers CheckMsg with MSG_NOTIFY for this team
            // before the app-wide handler runs.
            CydaVanApp.Server.CheckMsg(team, e.Contact.Mail, CydaVanApp.MsgType.MSG_NOTIFY);

            CydaVanApp.ContactOnline(e);
        }

        private void ContactOffline(Messenger sender, ContactEventArgs e)
        {
            Utils.Log(e.Contact.Mail + " offline");
            CydaVanApp.ContactOffline(e);
        }

        private void ContactLeaved(Conversation sender, ContactEventArgs e)
        {
            CydaVanApp.Server.CommandProcContactLeave(team, sender, e);
        }

        private void ContactJoined(Conversation sender, ContactEventArgs e)
        {
            Utils.debug(e.Contact.Name + " Joined Conversation");
            // Acts only when the conversation's Users count is exactly 1 after the join. So the
            // welcome and wait messages go out for the first contact, not when later contacts
            // join.
            if (sender.Users.Count == 1)
            {
                CydaVanApp.Server.doWelcomeMsg(team, sender, e);
                CydaVanApp.Server.SendWaitMsg(team, sender);
            }
        }

        private void FileTransferHandler_FileTransferInvitation(FileTransferHandler sender, FileTransferInvitationEventArgs e)
        {
            // Every file transfer invitation is declined, whatever the team's receiveFileAction
            // setting.
            e.Accept = false;
        }

        private void OnFileTransfer_Completed(FileTransfer sender, EventArgs e)
        {
            // Both values pass through sqlText before being put inside the quoted literals of the
            // statement.
            team.Excute("insert into docmsg (sender,attachfilename) values('" + sqlText(sender.Sender.Mail) + "','" + sqlText(sender.ClientData) + "')");
        }

        /// <summary>
        /// Converts the value to a string and doubles each single quote so it can sit inside a
        /// quoted SQL literal. For example, O'Neil becomes O''Neil, and a null value becomes an
        /// empty string through Convert.ToString.
        /// </summary>
        private static string sqlText(object value)
        {
            return Convert.ToString(value).Replace("'", "''");
        }

        private void MsgReceived(Conversation sender, MessageEventArgs e)
        {
            // Every message received in a conversation that has these handlers goes to the
            // server's CommandProc together with this team.
            CydaVanApp.Server.CommandProc(team, sender, e);
        }

        public Messenger.ContactList.ListEnumerator getContacts()
        {
            // Enumerates the forward list; getBlockeds below does the same with the blocked list.
            return messenger.GetListEnumerator(DotMSN.MSNList.ForwardList);
        }

        public Messenger.ContactList.ListEnumerator getBlockeds()
        {
            return messenger.GetListEnumerator(DotMSN.MSNList.BlockedList);
        }
        public ArrayList getConversations()
        {
            return messenger.Conversations;
        }

        public static bool TestMSNServer()
        {
            // Returns true, so the connect branch is taken on every pass in which the messenger is
            // not connected.
            return true;
        }

    }
}
