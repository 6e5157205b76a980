create table docmsg (id integer primary key autoincrement, sender text, attachfilename text);
create table msg (id integer primary key autoincrement, msgtype integer, sender text, receiver text, content text, sent integer default 0);
