using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using PublicInterface;
using Xunit;

namespace PublicInterface.Tests
{
    /// <summary>
    /// the account server stand-in, started on a free loopback port, with what it prints
    /// </summary>
    public sealed class AccountServerProcess : IDisposable
    {
        public readonly int Port;
        private readonly Process server;
        private readonly List<string> output = new List<string>();

        public AccountServerProcess()
        {
            // debug logging, so that the log of the client can be read
            File.WriteAllText(AppDomain.CurrentDomain.BaseDirectory + "MyCSharpClient.ini", "[Debug]\nLogLevel=2\n");

            TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            // The relative exe name resolves against the working directory set below, so
            // AccountServer.exe must sit next to the test assembly.
            ProcessStartInfo info = new ProcessStartInfo("mono", "AccountServer.exe " + Port);
            info.WorkingDirectory = AppDomain.CurrentDomain.BaseDirectory;
            info.UseShellExecute = false;
            info.RedirectStandardOutput = true;
            server = Process.Start(info);
            // The handler runs on another thread, so output is locked both here and in
            // WaitForLine; e.Data is null at the end of the stream, hence the null check there.
            server.OutputDataReceived += (sender, e) => { lock (output) { output.Add(e.Data); } };
            server.BeginOutputReadLine();
            WaitForLine("listening");
        }

        /// <summary>
        /// the last word of the first line printed that contains text
        /// </summary>
        public string WaitForLine(string text)
        {
            // Polls 200 times at 50 ms, about ten seconds, before giving up with TimeoutException.
            for (int i = 0; i < 200; i++)
            {
                lock (output)
                {
                    string line = output.FirstOrDefault(l => l != null && l.Contains(text));
                    if (line != null)
                    {
                        return line.Split(' ').Last();
                    }
                }
                Thread.Sleep(50);
            }
            throw new TimeoutException(text);
        }

        public void Dispose()
        {
            // Killing the process also discards every account the tests registered.
            server.Kill();
        }
    }

    public class BaseClientTests : IClassFixture<AccountServerProcess>
    {
        private static readonly byte[] MachineCode = Encoding.ASCII.GetBytes("MACHINE-CODE-016");
        private readonly AccountServerProcess server;

        public BaseClientTests(AccountServerProcess server)
        {
            this.server = server;
        }

        private BaseClient Connect()
        {
            BaseClient client = new BaseClient();
            client.Connect("localhost", server.Port);
            return client;
        }

        /// <summary>
        /// ask for a number, register with it, log in; the user's fields come back
        /// </summary>
        internal static void RegistAndLogin(BaseClient client, AccountServerProcess server, string user, string password)
        {
            // The email is derived from the user so that Login can check the email that comes
            // back.
            string email = user + "@example.test";
            Assert.Equal(0, client.RegistEmail(email));
            string code = server.WaitForLine("registration code for " + email);
            Assert.Equal(0, client.RegistInfo(user, password, code, email, "张三", "软件", "010-1234", "13800000000",
                "http://example.test", "北京", "海淀", "12345", "msn@example.test", "备注"));
            Assert.Equal(1, Login(client, user, password));
        }

        internal static int Login(BaseClient client, string user, string password)
        {
            string email, name, industry, phone, mobile, web, province, city, qq, msn, memo;
            int result = client.Login(false, user, password, MachineCode, null, out email, out name, out industry,
                out phone, out mobile, out web, out province, out city, out qq, out msn, out memo);
            // The returned fields are compared only on success; other results leave them
            // unchecked.
            if (result == 1)
            {
                Assert.Equal(user + "@example.test", email);
                // Same order as the values passed to RegistInfo in RegistAndLogin.
                Assert.Equal(new[] { "张三", "软件", "010-1234", "13800000000", "http://example.test", "北京", "海淀", "12345", "msn@example.test", "备注" },
                    new[] { name, industry, phone, mobile, web, province, city, qq, msn, memo });
            }
            return result;
        }

        [Fact]
        public void ConnectSyncsTheServerTimeAndDisconnects()
        {
            BaseClient client = Connect();
            DateTime serverTime;

            Assert.Equal(0, client.SyncServerTime(out serverTime));
            Assert.InRange((DateTime.Now - serverTime).TotalSeconds, -5, 5);
            client.Disconnect();
        }

        [Fact]
        public void RegistersAndLogsInHidingCredentialsInTheLog()
        {
            BaseClient client = Connect();
            RegistAndLogin(client, server, "alice", "0123456789ABCDEF");

            Assert.Equal(1, client.RegistEmail("alice@example.test"));
            Assert.Equal(6, Login(client, "alice", "wrong-password-0"));
            // a memo longer than its length byte can count is refused, not sent with a wrapped length
            Assert.Throws<OverflowException>(() => client.RegistInfo("bob", "0123456789ABCDEF", "0011223344556677", "bob@example.test",
                "李四", "", "", "", "", "", "", "", "", new string('m', 128)));
            client.Disconnect();

            // The ini written by the fixture set debug level, so the argument lines are logged.
            // The password's hex form must not appear in them.
            string log = File.ReadAllText(AppDomain.CurrentDomain.BaseDirectory + "log\\MyCSharpClient.txt");
            Assert.Contains("Argument: (hidden)", log);
            Assert.DoesNotContain(HX_Base.Hx_Convert.BytesToHexString(Encoding.ASCII.GetBytes("0123456789ABCDEF")), log);
        }

        [Fact]
        public void ChangesAndRetrievesThePassword()
        {
            BaseClient client = Connect();
            RegistAndLogin(client, server, "bob", "old-password-016");

            Assert.NotEqual(0, client.ChangePassword("not-the-password", "new-password-016"));
            Assert.Equal(0, client.ChangePassword("old-password-016", "new-password-016"));
            Assert.Equal(1, Login(client, "bob", "new-password-016"));

            Assert.Equal(1, client.RetrievePassword("nobody"));
            Assert.Equal(0, client.RetrievePassword("bob"));
            Assert.Equal(1, Login(client, "bob", server.WaitForLine("new password for bob")));
            client.Disconnect();
        }

        [Fact]
        public void BindsTheComputerAndTheUkeyOnlyWhenLoggedIn()
        {
            BaseClient client = Connect();
            byte[] serial = Encoding.ASCII.GetBytes("SERIAL-NUMBER-16");
            byte[] publicKey = new byte[128];
            new Random().NextBytes(publicKey);

            // Binding before any login is refused with 1.
            Assert.Equal(1, client.BindComputer(MachineCode));
            RegistAndLogin(client, server, "carol", "carol-password-1");
            Assert.Equal(0, client.BindComputer(MachineCode));
            Assert.Equal(0, client.BindUkey(serial, publicKey));
            Assert.Equal(1, client.BindUkey(serial, publicKey));
            client.Disconnect();
        }

        [Fact]
        public void LogsInWithTheBoundUkey()
        {
            Ukey key = UkeyFile.PlugInNewKey();
            byte[] serial = Encoding.ASCII.GetBytes("UKEY-SERIAL-0016");
            byte[] info = new byte[628];
            Encoding.ASCII.GetBytes("dave@example.test").CopyTo(info, 0);
            Encoding.Unicode.GetBytes("李四").CopyTo(info, 48);
            // The serial followed by 0x01, 17 bytes, at the start of the key's system data.
            key.WriteSystemInfo(0, serial.Concat(new byte[] { 0x01 }).ToArray(), 0, 17);
            key.WriteSystemInfo(65, info, 0, info.Length);

            BaseClient client = Connect();
            RegistAndLogin(client, server, "dave", "dave-password-16");
            Assert.Equal(0, client.BindUkey(serial, key.GenPairKey()));

            string email, name, industry, phone, mobile, web, province, city, qq, msn, memo;
            Assert.Equal(1, client.Login(true, "dave", null, MachineCode, key, out email, out name, out industry,
                out phone, out mobile, out web, out province, out city, out qq, out msn, out memo));
            // The info block is zero-filled after the text, so trailing NULs are trimmed before
            // comparing.
            Assert.Equal("dave@example.test", email.TrimEnd('\0'));
            Assert.Equal("李四", name.TrimEnd('\0'));

            // Replacing the 0x01 after the serial with 0 makes the next ukey login return 5.
            key.WriteSystemInfo(16, new byte[] { 0x00 }, 0, 1);
            Assert.Equal(5, client.Login(true, "dave", null, MachineCode, key, out email, out name, out industry,
                out phone, out mobile, out web, out province, out city, out qq, out msn, out memo));
            client.Disconnect();
            key.Close();
        }
    }
}
