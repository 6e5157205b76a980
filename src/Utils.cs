#region
using System;
using System.Data.OleDb;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;
#endregion

namespace CydaVan.v3.Enterprise
{
    /// <summary>
    /// Registry settings under the current user, the reversible text cipher for saved passwords and
    /// trial counters, parsing, database calls on a team's connection and the program's messages.
    /// </summary>
    public static class Utils
    {
        private static byte[] CipherKey = Encoding.ASCII.GetBytes("CydaVanV3Enterpr");

        /// <summary>The key opened for writing, or null when it does not exist.</summary>
        public static RegistryKey getConfigValues(string path)
        {
            return Registry.CurrentUser.OpenSubKey(path, true);
        }

        public static bool isRegExist(string path)
        {
            RegistryKey key = Registry.CurrentUser.OpenSubKey(path);
            if (key == null)
                return false;
            key.Close();
            return true;
        }

        public static void createSubReg(string path)
        {
            Registry.CurrentUser.CreateSubKey(path).Close();
        }

        public static void deleteSubReg(string path)
        {
            Registry.CurrentUser.DeleteSubKeyTree(path, false);
        }

        public static void saveSignConfigValue(string path, string name, string value)
        {
            RegistryKey key = Registry.CurrentUser.CreateSubKey(path);
            key.SetValue(name, value);
            key.Close();
        }

        public static void deleteSignConfigValue(string path, string name)
        {
            RegistryKey key = getConfigValues(path);
            if (key == null)
                return;
            key.DeleteValue(name, false);
            key.Close();
        }

        private static ICryptoTransform cipher(bool encrypt)
        {
            Aes aes = Aes.Create();
            aes.Key = CipherKey;
            aes.IV = CipherKey;
            return encrypt ? aes.CreateEncryptor() : aes.CreateDecryptor();
        }

        /// <summary>The text encrypted, written as hex.</summary>
        public static string Encrypt(string text)
        {
            byte[] data = Encoding.UTF8.GetBytes(text);
            data = cipher(true).TransformFinalBlock(data, 0, data.Length);
            return BitConverter.ToString(data).Replace("-", "");
        }

        public static string Decrypt(string hexStr)
        {
            byte[] data = new byte[hexStr.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(hexStr.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(cipher(false).TransformFinalBlock(data, 0, data.Length));
        }

        public static DateTime toDate(string text, DateTime fallback)
        {
            DateTime result;
            return DateTime.TryParse(text, out result) ? result : fallback;
        }

        public static int toInt(string text, int fallback)
        {
            int result;
            return Int32.TryParse(text, out result) ? result : fallback;
        }

        /// <summary>The values are bound to the ? marks of the SQL in their order.</summary>
        private static OleDbCommand command(string sql, OleDbConnection con, object[] values)
        {
            OleDbCommand cmd = new OleDbCommand(sql, con);
            foreach (object value in values)
                cmd.Parameters.AddWithValue("?", value);
            return cmd;
        }

        public static OleDbDataReader Query(string sql, OleDbConnection con, params object[] values)
        {
            return command(sql, con, values).ExecuteReader();
        }

        public static void Excute(string sql, OleDbConnection con, params object[] values)
        {
            command(sql, con, values).ExecuteNonQuery();
        }

        /// <summary>The first column of the first row as text, "" when there is none.</summary>
        public static string getQueryStr(string sql, OleDbConnection con, params object[] values)
        {
            return Convert.ToString(command(sql, con, values).ExecuteScalar());
        }

        public static bool isExist(string sql, OleDbConnection con, params object[] values)
        {
            using (OleDbDataReader reader = Query(sql, con, values))
                return reader.Read();
        }

        public static void error(string text)
        {
            Console.Error.WriteLine(text);
        }

        public static void debug(string text)
        {
            if (!CydaVanApp.isRelease)
                Console.Error.WriteLine(text);
        }

        /// <summary>A line in the main window's log.</summary>
        public static void Log(string text)
        {
            CydaVanApp.log(text);
        }

        public static void MsgBox(IWin32Window owner, string text)
        {
            MessageBox.Show(owner, text, CydaVanApp.AppName);
        }
    }
}
