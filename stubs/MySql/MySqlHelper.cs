// Stands in for the maker's MySQL helper (Common.MySqlHelper in CommonMySql.dll): the calls the program makes
// (DbName, UserName, Pwd, ExecuteNonQuery) handed on to MySqlConnector against the MySQL/MariaDB server at the host given.
using MySqlConnector;

namespace Common
{
    public static class MySqlHelper
    {
        public static string DbName = string.Empty;
        public static string UserName = string.Empty;
        public static string Pwd = string.Empty;

        public static string ConnString(string host)
        {
            var b = new MySqlConnectionStringBuilder
            {
                Server = host,
                Database = DbName,
                UserID = UserName,
                Password = Pwd,
                CharacterSet = "utf8",
                ConnectionTimeout = 5,
            };
            return b.ConnectionString;
        }

        /// <summary>执行SQL，返回影响行数；失败记日志并返回-1</summary>
        public static int ExecuteNonQuery(string host, string sql)
        {
            try
            {
                using (var conn = new MySqlConnection(ConnString(host)))
                {
                    conn.Open();
                    using (var cmd = new MySqlCommand(sql, conn))
                    {
                        return cmd.ExecuteNonQuery();
                    }
                }
            }
            catch (System.Exception ex)
            {
                LogNC.LogErr("MySqlHelper " + host + ": " + ex.Message);
                return -1;
            }
        }
    }
}
