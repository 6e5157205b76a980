#region
using System;
using System.Collections;
using System.Data.OleDb;
using DotMSN;
#endregion

namespace CydaVan.v3.Enterprise
{
    /// <summary>
    /// What a team does with its members' conversations. Messages for a member wait in the msg
    /// table of the team's database (sent = 0) until the member joins a conversation with the team.
    /// </summary>
    public class GroupServer
    {
        private static GroupServer instance = null;

        public static GroupServer getInstance()
        {
            if (instance == null)
                instance = new GroupServer();
            return instance;
        }

        /// <summary>Asks for a conversation with an online member for whom messages of this type wait.</summary>
        public void CheckMsg(Team team, string mail, CydaVanApp.MsgType type)
        {
            if (team.Proxy.isOnline(mail) && Utils.isExist("select id from msg where receiver = ? and msgtype = ? and sent = 0", team.DB, mail, (int)type))
                team.Proxy.ReqeustConversation(mail);
        }

        public void doWelcomeMsg(Team team, Conversation conv, ContactEventArgs e)
        {
            conv.SendMessage("Welcome to " + team.Name + ", " + e.Contact.Name + ".");
        }

        /// <summary>Sends the waiting messages of the members in the conversation, oldest first.</summary>
        public void SendWaitMsg(Team team, Conversation conv)
        {
            foreach (Contact contact in new ArrayList(conv.Users))
            {
                ArrayList sent = new ArrayList();
                using (OleDbDataReader reader = Utils.Query("select id, sender, content from msg where receiver = ? and sent = 0 order by id", team.DB, contact.Mail))
                {
                    while (reader.Read())
                    {
                        conv.SendMessage(reader["sender"] + ": " + reader["content"]);
                        sent.Add(reader["id"]);
                    }
                }
                foreach (object id in sent)
                    Utils.Excute("update msg set sent = 1 where id = ?", team.DB, id);
            }
            CydaVanApp.reloadNotifies();
        }

        public void CommandProc(Team team, Conversation conv, MessageEventArgs e)
        {
            doAction(team, conv, e.Sender, e.Text, team.receiveMessageAction);
        }

        private void doAction(Team team, Conversation conv, Contact sender, string text, CydaVanApp.ReceiveMessageActionType action)
        {
            switch (action)
            {
                case CydaVanApp.ReceiveMessageActionType.AS_A_CHAT_MESSAGE:
                    foreach (Conversation other in new ArrayList(team.Proxy.getConversations()))
                        if (other != conv)
                            other.SendMessage(sender.Name + ": " + text);
                    break;

                case CydaVanApp.ReceiveMessageActionType.AS_A_NOTIFY_MESSAGE:
                    ArrayList receivers = new ArrayList();
                    Messenger.ContactList.ListEnumerator contacts = team.Proxy.getContacts();
                    while (contacts.MoveNext())
                    {
                        if (contacts.Current.Mail == sender.Mail)
                            continue;
                        receivers.Add(contacts.Current.Mail);
                        saveMsg(team, CydaVanApp.MsgType.MSG_NOTIFY, sender.Mail, contacts.Current.Mail, text);
                    }
                    foreach (string receiver in receivers)
                        CheckMsg(team, receiver, CydaVanApp.MsgType.MSG_NOTIFY);
                    conv.SendMessage("Your notify goes to " + receivers.Count + " members.");
                    CydaVanApp.reloadNotifies();
                    break;

                case CydaVanApp.ReceiveMessageActionType.AS_A_LEAVE_MESSAGE:
                    saveMsg(team, CydaVanApp.MsgType.MSG_LEAVE_WORD, sender.Mail, team.MSNId, text);
                    conv.SendMessage("Your message is left for " + team.Name + ".");
                    CydaVanApp.reloadMessages();
                    break;

                case CydaVanApp.ReceiveMessageActionType.WAIT_USER_CHOICE:
                    if (text.Length > 2 && text[0] >= '1' && text[0] <= '3' && text[1] == ' ')
                        doAction(team, conv, sender, text.Substring(2), (CydaVanApp.ReceiveMessageActionType)(text[0] - '0'));
                    else
                        conv.SendMessage("Start your message with 1 and a space to chat, 2 to notify every member, 3 to leave word.");
                    break;
            }
        }

        private void saveMsg(Team team, CydaVanApp.MsgType type, string sender, string receiver, string content)
        {
            Utils.Excute("insert into msg (msgtype, sender, receiver, content, sent) values (?, ?, ?, ?, 0)", team.DB, (int)type, sender, receiver, content);
        }

        /// <summary>Logs the leave, and asks the member back when the team does not allow leaving.</summary>
        public void CommandProcContactLeave(Team team, Conversation conv, ContactEventArgs e)
        {
            Utils.Log(e.Contact.Mail + " left the conversation.");
            if (!team.isAllowUserLeaveOnChat)
                team.Proxy.ReqeustConversation(e.Contact.Mail);
        }
    }
}
