// Stand-in for the DotMSN library and the MSN service behind it, which can no longer be had. The
// whole network lives in this process: a static table of accounts, their forward and blocked lists
// and who is signed in. Events are raised on the calling thread. A contact is played by a second
// Messenger. Only the members that the program calls, and Leave and TransferFile, which only a
// contact's side calls.
using System;
using System.Collections;

namespace DotMSN
{
    public enum MSNStatus { Online, Busy, Offline }

    public enum MSNList { ForwardList, BlockedList }

    public delegate void MessengerEventHandler<T>(Messenger sender, T e);
    public delegate void ConversationEventHandler<T>(Conversation sender, T e);
    public delegate void FileTransferInvitationEventHandler(FileTransferHandler sender, FileTransferInvitationEventArgs e);

    public class ContactEventArgs : EventArgs
    {
        public Contact Contact;
        public ContactEventArgs(Contact tContact) { Contact = tContact; }
    }

    public class ConversationEventArgs : EventArgs
    {
        public Conversation Conversation;
        public ConversationEventArgs(Conversation tConversation) { Conversation = tConversation; }
    }

    public class MessageEventArgs : EventArgs
    {
        public Contact Sender;
        public string Text;
        public MessageEventArgs(Contact tSender, string tText) { Sender = tSender; Text = tText; }
    }

    public class ConnectionErrorEventArgs : EventArgs { }

    public class FileTransferInvitationEventArgs : EventArgs
    {
        public bool Accept = true;
    }

    /// <summary>One account of the network.</summary>
    internal class Account
    {
        public ArrayList Forward = new ArrayList();
        public ArrayList Blocked = new ArrayList();
        public Messenger Session;
        public MSNStatus Status = MSNStatus.Offline;
    }

    /// <summary>A mail on the list of the account that owns this view of it.</summary>
    public class Contact
    {
        private Account owner;
        public string Mail;

        internal Contact(Account tOwner, string tMail) { owner = tOwner; Mail = tMail; }

        public string Name { get { return Mail; } }

        public MSNStatus Status { get { return Messenger.account(Mail).Status; } }

        public bool Blocked
        {
            get { lock (Messenger.Network) return owner.Blocked.Contains(Mail); }
            set
            {
                lock (Messenger.Network)
                {
                    if (value)
                    {
                        owner.Forward.Remove(Mail);
                        if (!owner.Blocked.Contains(Mail))
                            owner.Blocked.Add(Mail);
                    }
                    else if (owner.Blocked.Contains(Mail))
                    {
                        owner.Blocked.Remove(Mail);
                        owner.Forward.Add(Mail);
                    }
                }
            }
        }
    }

    public class Messenger
    {
        internal static Hashtable Network = new Hashtable();
        internal Account me;
        internal string mail;
        public ArrayList Conversations = new ArrayList();

        public event MessengerEventHandler<ContactEventArgs> ContactOnline;
        public event MessengerEventHandler<ContactEventArgs> ContactOffline;
        public event MessengerEventHandler<ContactEventArgs> ReverseAdded;
        public event MessengerEventHandler<ConversationEventArgs> ConversationCreated;
        public event MessengerEventHandler<EventArgs> SynchronizationCompleted;
        public event MessengerEventHandler<ConnectionErrorEventArgs> ConnectionFailure;

        public class ContactList
        {
            public class ListEnumerator
            {
                private ArrayList contacts;
                private int index = -1;

                internal ListEnumerator(ArrayList tContacts) { contacts = tContacts; }

                public bool MoveNext() { return ++index < contacts.Count; }

                public Contact Current { get { return (Contact)contacts[index]; } }
            }
        }

        internal static Account account(string mail)
        {
            lock (Network)
            {
                Account a = (Account)Network[mail];
                if (a == null)
                    Network[mail] = a = new Account();
                return a;
            }
        }

        public bool Connected { get { return me != null && me.Session == this; } }

        /// <summary>Signs in; a second sign-in of the same account drops the first.</summary>
        public void Connect(string tMail, string password)
        {
            if (String.IsNullOrEmpty(tMail) || String.IsNullOrEmpty(password))
                throw new ArgumentException("Signing in needs an account and a password.");
            mail = tMail;
            me = account(mail);
            Messenger old;
            lock (Network)
            {
                old = me.Session;
                me.Session = this;
                me.Status = MSNStatus.Online;
            }
            if (old != null && old != this && old.ConnectionFailure != null)
                old.ConnectionFailure(old, new ConnectionErrorEventArgs());
        }

        public void SynchronizeList()
        {
            foreach (string contact in listed(me.Forward))
                if (account(contact).Session != null && ContactOnline != null)
                    ContactOnline(this, new ContactEventArgs(new Contact(me, contact)));
            if (SynchronizationCompleted != null)
                SynchronizationCompleted(this, EventArgs.Empty);
        }

        public void SetStatus(MSNStatus status)
        {
            me.Status = status;
            tellWatchers(status != MSNStatus.Offline);
        }

        public void CloseConnection()
        {
            if (!Connected)
                return;
            lock (Network)
            {
                me.Session = null;
                me.Status = MSNStatus.Offline;
            }
            foreach (Conversation conversation in listed(Conversations))
                conversation.Leave();
            tellWatchers(false);
        }

        /// <summary>Raises ContactOnline or ContactOffline at the signed-in accounts that list this one.</summary>
        private void tellWatchers(bool online)
        {
            ArrayList watchers = new ArrayList();
            lock (Network)
                foreach (Account a in Network.Values)
                    if (a.Session != null && a.Forward.Contains(mail))
                        watchers.Add(a);
            foreach (Account a in watchers)
            {
                Messenger m = a.Session;
                MessengerEventHandler<ContactEventArgs> handler = m == null ? null : online ? m.ContactOnline : m.ContactOffline;
                if (handler != null)
                    handler(m, new ContactEventArgs(new Contact(a, mail)));
            }
        }

        private static ArrayList listed(ArrayList list)
        {
            lock (Network)
                return new ArrayList(list);
        }

        public void AddContact(string contact)
        {
            lock (Network)
            {
                if (me.Forward.Contains(contact))
                    return;
                me.Forward.Add(contact);
            }
            Account other = account(contact);
            Messenger m = other.Session;
            if (m != null && m.ReverseAdded != null)
                m.ReverseAdded(m, new ContactEventArgs(new Contact(other, mail)));
        }

        /// <summary>Opens a conversation with a signed-in account; nothing happens otherwise.</summary>
        public void RequestConversation(string contact)
        {
            Messenger other = account(contact).Session;
            if (other == null)
                return;
            Conversation mine = new Conversation(this), theirs = new Conversation(other);
            mine.Peer = theirs;
            theirs.Peer = mine;
            lock (Network)
            {
                Conversations.Add(mine);
                other.Conversations.Add(theirs);
            }
            if (ConversationCreated != null)
                ConversationCreated(this, new ConversationEventArgs(mine));
            if (other.ConversationCreated != null)
                other.ConversationCreated(other, new ConversationEventArgs(theirs));
            mine.join(new Contact(me, contact));
            theirs.join(new Contact(other.me, mail));
        }

        public Contact GetContact(string contact)
        {
            lock (Network)
                return me.Forward.Contains(contact) || me.Blocked.Contains(contact) ? new Contact(me, contact) : null;
        }

        public ContactList.ListEnumerator GetListEnumerator(MSNList list)
        {
            ArrayList contacts = new ArrayList();
            foreach (string contact in listed(list == MSNList.ForwardList ? me.Forward : me.Blocked))
                contacts.Add(new Contact(me, contact));
            return new ContactList.ListEnumerator(contacts);
        }
    }

    /// <summary>One side of a conversation between two accounts.</summary>
    public class Conversation
    {
        internal Messenger Owner;
        internal Conversation Peer;
        public ArrayList Users = new ArrayList();
        public object ClientData;
        public FileTransferHandler FileTransferHandler;

        public event ConversationEventHandler<ContactEventArgs> ContactJoin;
        public event ConversationEventHandler<ContactEventArgs> ContactLeave;
        public event ConversationEventHandler<ContactEventArgs> UserTyping;
        public event ConversationEventHandler<EventArgs> ConnectionEstablished;
        public event ConversationEventHandler<MessageEventArgs> MessageReceived;

        internal Conversation(Messenger tOwner)
        {
            Owner = tOwner;
            FileTransferHandler = new FileTransferHandler(this);
        }

        internal void join(Contact contact)
        {
            Users.Add(contact);
            if (ContactJoin != null)
                ContactJoin(this, new ContactEventArgs(contact));
        }

        /// <summary>This side leaves: the other side loses its user, and closes when none is left.</summary>
        public void Leave()
        {
            lock (Messenger.Network)
            {
                Owner.Conversations.Remove(this);
                Peer.Owner.Conversations.Remove(Peer);
            }
            Contact contact = new Contact(Peer.Owner.me, Owner.mail);
            Peer.Users.Clear();
            if (Peer.ContactLeave != null)
                Peer.ContactLeave(Peer, new ContactEventArgs(contact));
        }

        public void SendMessage(string text)
        {
            if (Users.Count > 0 && Peer.MessageReceived != null)
                Peer.MessageReceived(Peer, new MessageEventArgs(new Contact(Peer.Owner.me, Owner.mail), text));
        }
    }

    public class FileTransferHandler
    {
        private Conversation conversation;

        public event FileTransferInvitationEventHandler InvitationReceived;

        internal FileTransferHandler(Conversation tConversation) { conversation = tConversation; }

        /// <summary>Offers a file to the other side; true when it is accepted.</summary>
        public bool TransferFile(string fileName)
        {
            FileTransferHandler other = conversation.Peer.FileTransferHandler;
            FileTransferInvitationEventArgs e = new FileTransferInvitationEventArgs();
            if (other.InvitationReceived != null)
                other.InvitationReceived(other, e);
            return e.Accept;
        }
    }

    public class FileTransfer
    {
        public Contact Sender;
        public object ClientData;
    }
}
