// Stand-in for the account server that BaseClient (src/MyCSharpClient/BaseClient/ProtocolService.cs) talks to.
// Run as `mono AccountServer.exe PORT`: it listens on 127.0.0.1:PORT, speaks the client's protocol with the
// library's own TransmissionProtocol and PublicMethod, keeps its accounts in memory and prints on its console
// what the real server would mail: registration codes and reset passwords.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using HX_Base;
using PublicInterface;
using TcpTransLib;

namespace AccountServerStub
{
    public class AccountServer
    {
        #region member variable
        /// <summary>
        /// a registered user: the registration fields by tag, and the bound key
        /// </summary>
        private class User
        {
            public Dictionary<byte, byte[]> Fields = new Dictionary<byte, byte[]>();
            public string Password;
            public List<string> Machines = new List<string>();
            public byte[] UkeySerial;
            public byte[] UkeyPublicKey;
        }

        /// <summary>
        /// the fields that a password login answers with, in the order in which Login reads them
        /// </summary>
        private static readonly RegistInterface[] LoginFields =
        {
            RegistInterface.REGIST_INFO_EMAIL, RegistInterface.REGIST_INFO_NAME, RegistInterface.REGIST_INFO_INDUSTRY,
            RegistInterface.REGIST_INFO_PHONE, RegistInterface.REGIST_INFO_MOBILE, RegistInterface.REGIST_INFO_WEB,
            RegistInterface.REGIST_INFO_PROVINCE, RegistInterface.REGIST_INFO_CITY, RegistInterface.REGIST_INFO_QQ,
            RegistInterface.REGIST_INFO_MSN, RegistInterface.REGIST_INFO_MEMO
        };

        private static readonly object state = new object();
        private static readonly Dictionary<string, byte[]> registCodes = new Dictionary<string, byte[]>();
        private static readonly Dictionary<string, User> users = new Dictionary<string, User>();
        private static readonly Random random = new Random();

        private readonly TcpClient connection;
        private User loggedIn;
        private User ukeyUser;
        private byte[] challenge;
        #endregion

        #region Public function
        public static void Main(string[] args)
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
            listener.Start();
            Console.WriteLine("account server stand-in listening on 127.0.0.1:{0}", args[0]);
            while (true)
            {
                AccountServer session = new AccountServer(listener.AcceptTcpClient());
                Thread thread = new Thread(session.Serve);
                thread.IsBackground = true;
                thread.Start();
            }
        }
        #endregion

        #region Protected function
        private AccountServer(TcpClient connection)
        {
            this.connection = connection;
        }

        /// <summary>
        /// unpack the frames of one connection and answer each request
        /// </summary>
        private void Serve()
        {
            NetworkStream stream = connection.GetStream();
            byte[] buffer = new byte[4096];
            int validLength = 0;
            try
            {
                int count;
                while ((count = stream.Read(buffer, validLength, buffer.Length - validLength)) > 0)
                {
                    validLength += count;
                    List<byte[]> frames = null;
                    TransmissionProtocol.Unpack(buffer, ref validLength, ref frames);
                    foreach (byte[] frame in frames)
                    {
                        byte[] plain;
                        TransPack request;
                        PublicMethod.Extract(frame, out plain, out request);
                        byte[] answer;
                        lock (state)
                        {
                            answer = Handle((BussinessCommand)request.Command, request.Argument);
                        }
                        if (answer != null)
                        {
                            Reply(stream, request.Command, answer);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("connection closed: " + ex.Message);
            }
            connection.Close();
        }

        /// <summary>
        /// send an answer of the same command, stamped now, without signature
        /// </summary>
        private static void Reply(NetworkStream stream, byte command, byte[] argument)
        {
            TransPack pack = new TransPack();
            pack.Command = command;
            pack.Argument = argument;
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;
            List<byte[]> frames = null;
            TransmissionProtocol.Pack(PublicMethod.Compress(pack), ref frames);
            stream.Write(frames[0], 0, frames[0].Length);
        }

        /// <summary>
        /// the answer's argument, whose first byte is the result; null for no answer
        /// </summary>
        private byte[] Handle(BussinessCommand command, byte[] arg)
        {
            switch (command)
            {
                case BussinessCommand.BC_EMAIL_REQUIRE:
                    return new[] { RequireEmail(Encoding.ASCII.GetString(arg)) };
                case BussinessCommand.BC_USER_REGIST:
                    return new[] { Regist(arg) };
                case BussinessCommand.BC_USER_LOGIN:
                    return arg[0] == (byte)LoginInterface.LOGIN_COMPUTER ? PasswordLogin(arg) : NegotiateUkeyLogin(arg);
                case BussinessCommand.BC_UKEY_LOGIN:
                    return new[] { UkeyLogin(arg) };
                case BussinessCommand.BC_CHANGE_PASSWORD:
                    return new[] { ChangePassword(arg) };
                case BussinessCommand.BC_RESET_PASSWORD:
                    return new[] { ResetPassword(Encoding.ASCII.GetString(arg)) };
                case BussinessCommand.BC_COMPUTER_BIND:
                    return new[] { BindComputer(arg) };
                case BussinessCommand.BC_UKEY_BIND:
                    return new[] { BindUkey(arg) };
                case BussinessCommand.BC_SYNC_TIME:
                    DateTime now = DateTime.Now;
                    return new byte[] { 0, PublicMethod.IntToBcd(now.Year / 100), PublicMethod.IntToBcd(now.Year % 100),
                        PublicMethod.IntToBcd(now.Month), PublicMethod.IntToBcd(now.Day), PublicMethod.IntToBcd(now.Hour),
                        PublicMethod.IntToBcd(now.Minute), PublicMethod.IntToBcd(now.Second) };
                default:
                    return null;
            }
        }

        /// <summary>
        /// 0 and a new registration code "mailed" to the console; 1 when the email has one
        /// </summary>
        private static byte RequireEmail(string email)
        {
            if (registCodes.ContainsKey(email))
            {
                return 1;
            }
            byte[] code = new byte[8];
            random.NextBytes(code);
            registCodes[email] = code;
            Console.WriteLine("registration code for {0}: {1}", email, Hx_Convert.BytesToHexString(code));
            return 0;
        }

        /// <summary>
        /// 0 and the user stored; 1 for a wrong code, 2 for a user id that is taken
        /// </summary>
        private static byte Regist(byte[] arg)
        {
            User user = new User();
            for (int pos = 0; pos + 1 < arg.Length; pos += arg[pos + 1] + 2)
            {
                user.Fields[arg[pos]] = arg.Skip(pos + 2).Take(arg[pos + 1]).ToArray();
            }
            string email = Field(user, RegistInterface.REGIST_INFO_EMAIL);
            string userid = Field(user, RegistInterface.REGIST_INFO_USERID);
            byte[] code;
            if (!registCodes.TryGetValue(email, out code) || !code.SequenceEqual(user.Fields[(byte)RegistInterface.REGIST_INFO_REGISTCODE]))
            {
                return 1;
            }
            if (users.ContainsKey(userid))
            {
                return 2;
            }
            user.Password = Field(user, RegistInterface.REGIST_INFO_PWD);
            users[userid] = user;
            return 0;
        }

        /// <summary>
        /// 0x01 and the user's fields when the password matches; 2 for an unknown user, 6 for a wrong password
        /// </summary>
        private byte[] PasswordLogin(byte[] arg)
        {
            int separator = Array.IndexOf(arg, (byte)0xFF);
            User user;
            if (!users.TryGetValue(Encoding.ASCII.GetString(arg, 1, separator - 1), out user))
            {
                return new byte[] { 2 };
            }
            if (user.Password != Encoding.ASCII.GetString(arg, separator + 17, arg.Length - separator - 17))
            {
                return new byte[] { 6 };
            }
            loggedIn = user;
            List<byte> answer = new List<byte> { 0x01 };
            foreach (RegistInterface tag in LoginFields)
            {
                byte[] value = user.Fields[(byte)tag];
                answer.Add((byte)tag);
                answer.Add((byte)value.Length);
                answer.AddRange(value);
            }
            return answer.ToArray();
        }

        /// <summary>
        /// 0x01 and an 8-byte challenge when the key of the system data is bound to the user; else 5
        /// </summary>
        private byte[] NegotiateUkeyLogin(byte[] arg)
        {
            int separator = Array.IndexOf(arg, (byte)0xFF);
            User user;
            byte[] serial = arg.Skip(separator + 17).Take(16).ToArray();
            if (!users.TryGetValue(Encoding.ASCII.GetString(arg, 1, separator - 1), out user)
                || user.UkeySerial == null || !user.UkeySerial.SequenceEqual(serial))
            {
                return new byte[] { 5 };
            }
            ukeyUser = user;
            challenge = new byte[8];
            random.NextBytes(challenge);
            return new byte[] { 0x01 }.Concat(challenge).ToArray();
        }

        /// <summary>
        /// 0x01, and logged in, when the challenge's signature verifies with the bound key; else 0xFF
        /// </summary>
        private byte UkeyLogin(byte[] arg)
        {
            if (challenge == null || !EncAlg.RsaVerifySignature(challenge, ukeyUser.UkeyPublicKey, arg.Take(128).ToArray()))
            {
                return 0xFF;
            }
            challenge = null;
            loggedIn = ukeyUser;
            return 0x01;
        }

        /// <summary>
        /// 0 when logged in and the old password matches; else 1
        /// </summary>
        private byte ChangePassword(byte[] arg)
        {
            int separator = Array.IndexOf(arg, (byte)0xFF);
            if (loggedIn == null || loggedIn.Password != Encoding.ASCII.GetString(arg, 0, separator))
            {
                return 1;
            }
            loggedIn.Password = Encoding.ASCII.GetString(arg, separator + 1, arg.Length - separator - 1);
            return 0;
        }

        /// <summary>
        /// 0 and a new password "mailed" to the console; 1 for an unknown user
        /// </summary>
        private static byte ResetPassword(string account)
        {
            User user;
            if (!users.TryGetValue(account, out user))
            {
                return 1;
            }
            byte[] password = new byte[8];
            random.NextBytes(password);
            user.Password = Hx_Convert.BytesToHexString(password);
            Console.WriteLine("new password for {0}: {1}", account, user.Password);
            return 0;
        }

        /// <summary>
        /// 0 and the machine bound when logged in; else 1
        /// </summary>
        private byte BindComputer(byte[] machineCode)
        {
            if (loggedIn == null)
            {
                return 1;
            }
            loggedIn.Machines.Add(Hx_Convert.BytesToHexString(machineCode));
            return 0;
        }

        /// <summary>
        /// 0 and the key bound to the logged-in user; 1 when the user has a key, 2 when the public key
        /// is another user's, 3 when the serial number is; 0xFF when not logged in
        /// </summary>
        private byte BindUkey(byte[] arg)
        {
            byte[] serial = arg.Take(16).ToArray();
            byte[] publicKey = arg.Skip(16).Take(128).ToArray();
            if (loggedIn == null)
            {
                return 0xFF;
            }
            if (loggedIn.UkeySerial != null)
            {
                return 1;
            }
            if (users.Values.Any(u => u.UkeyPublicKey != null && u.UkeyPublicKey.SequenceEqual(publicKey)))
            {
                return 2;
            }
            if (users.Values.Any(u => u.UkeySerial != null && u.UkeySerial.SequenceEqual(serial)))
            {
                return 3;
            }
            loggedIn.UkeySerial = serial;
            loggedIn.UkeyPublicKey = publicKey;
            return 0;
        }

        private static string Field(User user, RegistInterface tag)
        {
            byte[] value;
            return user.Fields.TryGetValue((byte)tag, out value) ? Encoding.ASCII.GetString(value) : "";
        }
        #endregion
    }
}
