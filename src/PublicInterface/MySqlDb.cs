/*
 * Wraps a single MySQL connection for running SQL text. Connect loads logging settings from an ini
 * file beside the executable, builds a connection string and opens the connection. Execute and
 * Query then run statements against it with up to four attempts each. The saved connection-string
 * builder is what lets a failed attempt reopen the connection, so Connect must run before Execute
 * or Query, which also need the log it creates. A static counter tracks commands in progress
 * across every instance.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Threading;
using MySql.Data.MySqlClient;
using System.Data;
using HX_Base;

namespace PublicInterface
{
    public class MySqlDb
    {
        MySqlConnection conn;
        /// <summary>
        /// Static, so CommandRunnings reports the total of in-flight attempts across all MySqlDb
        /// instances; it is changed only through Interlocked, once up and once down per attempt.
        /// </summary>
        static int cmdRunnings = 0;
        MySqlConnectionStringBuilder connStrBuilder = null;

        public int CommandRunnings
        {
            get
            {
                return cmdRunnings;
            }
        }

        private string LogPath = null;
        public void Connect(string svr, uint port, string database, string user, string pwd)
        {
            // Sets up dbLog first, so a failure to open below can still be logged.
            LoadConfigFile();
            // Closes any earlier connection; Disconnect clears the builder, which is rebuilt right
            // after.
            this.Disconnect();
            connStrBuilder = new MySqlConnectionStringBuilder();
            connStrBuilder.Server = svr;
            connStrBuilder.Port = port;
            connStrBuilder.Database = database;
            connStrBuilder.UserID = user;
            connStrBuilder.Password = pwd;

            try
            {
                conn = new MySqlConnection(connStrBuilder.ToString());
                conn.Open();
            }
            catch (Exception e)
            {
                // Open failures are logged, not rethrown; the builder stays set, so the reconnect
                // branch in Execute and Query can still use it.
                dbLog.Write(LogLevel.LOG_ERROR, e.Message, e.StackTrace);
            }
        }

        public void Disconnect()
        {
            if (conn != null)
            {
                conn.Close();
                // Clearing the builder turns off the reconnect branch in Execute and Query until
                // Connect is called again.
                connStrBuilder = null;
            }
        }

        public int Execute(string text)
        {
            dbLog.WriteLine(LogLevel.LOG_INFORMATION, text);
            MySqlCommand cmd = new MySqlCommand(text, conn);
            int rows = -1;

            // Up to four attempts, leaving the loop on the first success; if all four throw, rows
            // keeps its initial -1 and that is returned.
            for (int j = 0; j < 4; j++)
            {
                try
                {
                    Interlocked.Increment(ref cmdRunnings);
                    rows = cmd.ExecuteNonQuery();
                    break;
                }
                catch (InvalidOperationException e)
                {
                    dbLog.Write(LogLevel.LOG_ERROR, text + "执行异常：" + e.Message, e.StackTrace);
                    // Only an InvalidOperationException leads to a reconnect, and only while a
                    // builder from Connect exists; any other exception retries on the same
                    // connection.
                    if (connStrBuilder != null)
                    {
                        dbLog.WriteLine(LogLevel.LOG_ERROR, "重新连接数据服务器");
                        conn.Dispose();
                        conn = new MySqlConnection(connStrBuilder.ToString());
                        conn.Open();
                        // The command object is reused across attempts, so it has to be pointed at
                        // the new connection.
                        cmd.Connection = conn;
                    }
                }
                catch (Exception e)
                {
                    dbLog.Write(LogLevel.LOG_ERROR, text + "执行异常：" + e.Message, e.StackTrace);
                }
                finally
                {
                    Interlocked.Decrement(ref cmdRunnings);
                }
            }

            return rows;
        }

        public DataTable Query(string text)
        {
            dbLog.WriteLine(LogLevel.LOG_INFORMATION, text);
            DataTable dataTable = new DataTable();

            for (int j = 0; j < 4; j++)
            {
                try
                {
                    Interlocked.Increment(ref cmdRunnings);
                    // A new adapter on each attempt picks up conn as replaced by a reconnect, so
                    // no rebinding is needed here.
                    MySqlDataAdapter adapter = new MySqlDataAdapter(text, conn);
                    // Empties the table before each attempt so rows from an earlier failed Fill
                    // are not kept.
                    dataTable.Clear();
                    adapter.Fill(dataTable);
                    return dataTable;
                }
                catch (InvalidOperationException e)
                {
                    dbLog.Write(LogLevel.LOG_ERROR, text + "查询异常：" + e.Message, e.StackTrace);
                    if (connStrBuilder != null)
                    {
                        dbLog.WriteLine(LogLevel.LOG_ERROR, "重新连接数据服务器");
                        conn.Dispose();
                        conn = new MySqlConnection(connStrBuilder.ToString());
                        conn.Open();
                    }
                }
                catch (Exception e)
                {
                    dbLog.Write(LogLevel.LOG_ERROR, text + "查询异常：" + e.Message, e.StackTrace);
                }
                finally
                {
                    Interlocked.Decrement(ref cmdRunnings);
                }
            }

            // Reached only after four failed attempts; callers get null, not an empty table.
            return null;
        }

        protected void LoadConfigFile()
        {
            string workpath = AppDomain.CurrentDomain.BaseDirectory;

            string cfgPath = workpath + "MySqlConfig.ini";
            
            LogPath = workpath;
            // The log directory defaults to the base directory; the configured value is
            // concatenated directly, so a path ending in a backslash gives that path plus
            // Logs\MySqlDb.txt.
            PrivateProfile.GetString("Db部分", "日志路径", LogPath, out LogPath, cfgPath);
            LogPath += @"Logs\";
            System.IO.Directory.CreateDirectory(LogPath);
            LogPath += @"MySqlDb.txt";
            // A missing key falls back to LOG_INFORMATION.
            LogLevel logLevel = (LogLevel)PrivateProfile.GetInt("Db部分", "日志等级", (int)LogLevel.LOG_INFORMATION, cfgPath);

            dbLog = new Hx_Log(LogPath, false, logLevel);
        }

        private Hx_Log dbLog;
    }
}
