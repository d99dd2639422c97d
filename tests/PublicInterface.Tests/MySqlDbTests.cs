/*
 * Runs MySqlDb against a live MySQL server whose host, port, database, user and password come from
 * the MYSQLDB_* environment variables. Before each connection, the helper Connect writes
 * MySqlConfig.ini into the application base directory with the log folder and level 3. Log then
 * reads the resulting log file so that tests can check what was recorded. The tests cover plain
 * statements and queries, recovery after the server kills the connection, and failing statements
 * that return -1 or null and leave a log line instead of throwing.
 */
using System;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PublicInterface;
using Xunit;

namespace PublicInterface.Tests
{
    public class MySqlDbTests
    {
        /// <summary>
        /// Ends with a separator because both the ini entry and Log append further names directly
        /// after it.
        /// </summary>
        private static readonly string LogFolder = Path.Combine(Path.GetTempPath(), "mysqldb-tests") + "/";

        /// <summary>
        /// connect (a new MySqlDb, or db again) to the server that the test command names, logging per MySqlConfig.ini
        /// </summary>
        private static MySqlDb Connect(MySqlDb db)
        {
            Directory.CreateDirectory(LogFolder);
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "MySqlConfig.ini",
                "[Db部分]\n日志路径=" + LogFolder + "\n日志等级=3\n");
            // Passing an existing instance connects that same object again instead of making a new
            // one.
            db = db ?? new MySqlDb();
            // uint.Parse throws when MYSQLDB_PORT is unset or not a number, so every variable must
            // be set before the tests run.
            db.Connect(Environment.GetEnvironmentVariable("MYSQLDB_HOST"), uint.Parse(Environment.GetEnvironmentVariable("MYSQLDB_PORT")),
                Environment.GetEnvironmentVariable("MYSQLDB_DATABASE"), Environment.GetEnvironmentVariable("MYSQLDB_USER"),
                Environment.GetEnvironmentVariable("MYSQLDB_PASSWORD"));
            return db;
        }

        private static string Log()
        {
            return File.ReadAllText(LogFolder + "Logs\\MySqlDb.txt");
        }

        [Fact]
        public void ExecutesAndQueriesRows()
        {
            MySqlDb db = Connect(null);
            db.Execute("DROP TABLE IF EXISTS people");
            db.Execute("CREATE TABLE people (id INT PRIMARY KEY, name VARCHAR(20)) CHARACTER SET utf8mb4");

            // Execute returns the number of affected rows, which is three for this multi-row
            // insert.
            Assert.Equal(3, db.Execute("INSERT INTO people VALUES (1, '甲'), (2, '乙'), (3, '丙')"));
            DataTable table = db.Query("SELECT id, name FROM people ORDER BY id");
            // ORDER BY id puts id 3 at index 2, and the id column comes back as an int, not a
            // string.
            Assert.Equal(new object[] { 3, "丙" }, table.Rows[2].ItemArray);
            Assert.Equal(3, table.Rows.Count);
            // The counter of running commands must be back at zero once the calls have returned.
            Assert.Equal(0, db.CommandRunnings);
            Assert.Contains("INSERT INTO people VALUES (1, '甲')", Log());
            db.Disconnect();
        }

        [Fact]
        public async Task ReconnectsWhenTheServerDropsTheConnection()
        {
            // Connecting the same instance twice checks that a second Connect works on an object
            // that is already connected.
            MySqlDb db = Connect(Connect(null));
            MySqlDb other = Connect(null);
            // The second connection kills the first one on the server, using its CONNECTION_ID.
            other.Execute("KILL " + db.Query("SELECT CONNECTION_ID()").Rows[0][0]);

            // Zero rather than -1 shows that the statement ran after a reconnect, and the log line
            // checked below records that reconnect.
            Assert.Equal(0, db.Execute("DO 1"));
            Assert.Contains("重新连接数据服务器", Log());

            // dropped again while the third row is computed, after the first two have been read: the retry gives each row once
            object id = db.Query("SELECT CONNECTION_ID()").Rows[0][0];
            // The kill fires after one second, while the query below sleeps two seconds on row 3
            // only, so it lands after rows 1 and 2 were produced. The 40000-character column makes
            // each row large.
            Task kill = Task.Run(() =>
            {
                Thread.Sleep(1000);
                other.Execute("KILL " + id);
            });
            DataTable table = db.Query("SELECT n, REPEAT('x', 40000), SLEEP(IF(n = 3, 2, 0)) FROM (SELECT 1 n UNION ALL SELECT 2 UNION ALL SELECT 3) t");
            await kill;
            Assert.Equal(3, table.Rows.Count);
            db.Disconnect();
            other.Disconnect();
        }

        [Fact]
        public void RefusedStatementsAreLoggedInsteadOfThrown()
        {
            MySqlDb db = Connect(null);

            // A refused statement returns -1 from Execute and null from Query, and the counter
            // still drops back to zero.
            Assert.Equal(-1, db.Execute("INSERT INTO no_such_table VALUES (1)"));
            Assert.Null(db.Query("SELECT * FROM no_such_table"));
            Assert.Equal(0, db.CommandRunnings);
            // In the log, the statement text is followed directly by the error marker, with no
            // separator between them.
            Assert.Contains("INSERT INTO no_such_table VALUES (1)执行异常", Log());
            Assert.Contains("SELECT * FROM no_such_table查询异常", Log());
            db.Disconnect();
        }
    }
}
