// Stand-in for the Jet OLE DB provider (System.Data.OleDb), which Mono does not have: the same SQL
// runs on SQLite through Debian's Mono.Data.Sqlite. Only the members that the program calls.
using System;
using System.Data.Common;
using Mono.Data.Sqlite;

namespace System.Data.OleDb
{
    public class OleDbConnection
    {
        internal SqliteConnection Connection;

        public OleDbConnection(string connectionString)
        {
            DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
            builder.ConnectionString = connectionString;
            // Only the Data Source key is kept, so Provider and every other key in the string are
            // dropped; the real OleDbConnection hands the whole string to the OLE DB provider it
            // names.
            Connection = new SqliteConnection("Data Source=" + builder["Data Source"]);
        }

        public void Open()
        {
            Connection.Open();
        }

        public void Close()
        {
            Connection.Close();
        }
    }

    public class OleDbCommand
    {
        private SqliteCommand command;

        public OleDbCommand(string sql, OleDbConnection con)
        {
            command = new SqliteCommand(sql, con.Connection);
        }

        public OleDbParameterCollection Parameters
        {
            get { return new OleDbParameterCollection(command); }
        }

        public OleDbDataReader ExecuteReader()
        {
            return new OleDbDataReader(command.ExecuteReader());
        }

        public int ExecuteNonQuery()
        {
            return command.ExecuteNonQuery();
        }

        public object ExecuteScalar()
        {
            return command.ExecuteScalar();
        }
    }

    /// <summary>Jet binds its values to the ? marks by their order, not by name.</summary>
    public class OleDbParameterCollection
    {
        private SqliteCommand command;

        internal OleDbParameterCollection(SqliteCommand tCommand)
        {
            command = tCommand;
        }

        public void AddWithValue(string name, object value)
        {
            SqliteParameter parameter = new SqliteParameter();
            parameter.Value = value;
            command.Parameters.Add(parameter);
        }
    }

    public class OleDbDataReader : IDisposable
    {
        private SqliteDataReader reader;

        internal OleDbDataReader(SqliteDataReader tReader)
        {
            reader = tReader;
        }

        public bool Read()
        {
            return reader.Read();
        }

        public object this[string name]
        {
            get { return reader[name]; }
        }

        public void Close()
        {
            reader.Close();
        }

        public void Dispose()
        {
            reader.Close();
        }
    }
}
