/*
 * Client for a command/response protocol over TCP, with one outstanding request at a time and a
 * background heartbeat. Connect loads logging settings, opens the socket, starts receiving and
 * launches the heartbeat thread. Each request method builds a TransPack from a command byte and an
 * argument layout, then calls TransmitToServer, which sends under a lock on cmdComplete and blocks
 * until the matching reply arrives or 15 seconds pass. Incoming bytes flow through
 * client_DataReceived into recvData, are split into packets and handed to ProcessData. ProcessData
 * stores the reply in result and signals cmdComplete only when its command byte equals curCmd. The
 * heartbeat thread and TransmitToServer share lastSendTime, which decides when a heartbeat is due.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Net;
using System.IO;
using System.Threading;
using System.Diagnostics;

using HX_Base;
using TcpTransLib;

namespace PublicInterface
{
    /// <summary>
    /// Keeps the connection state, the reassembly buffer and the single-request handshake that all
    /// request methods share; the virtual members let a subclass replace any step.
    /// </summary>
    public class BaseClient
    {
        #region member variable
        /// <summary>
        /// Milliseconds (3 minutes) of send silence that SendHeartBeat waits for before it
        /// considers a heartbeat.
        /// </summary>
        protected const int HeartBeatTime = 180000;
        /// <summary>
        /// Milliseconds (15 seconds) TransmitToServer waits for a matching reply before returning
        /// the one-byte { 0xFF } failure result.
        /// </summary>
        protected const int CommandResponseTime = 15000;

        /// <summary>
        /// Underlying TCP connection; its Disconnected and DataReceived events are wired in the
        /// constructor.
        /// </summary>
        protected TcpClientEx client;
        /// <summary>
        /// Reassembly buffer for received bytes; Connect allocates it at 4096 bytes, and bytes from
        /// an incomplete packet stay in it between DataReceived calls.
        /// </summary>
        protected byte[] recvData;
        /// <summary>
        /// Number of bytes at the start of recvData that are still waiting to be unpacked;
        /// TransmissionProtocol.Unpack lowers it as it consumes whole packets.
        /// </summary>
        protected int validDataLength;

        /// <summary>
        /// Command byte whose reply TransmitToServer is waiting for; set to 0xFF when nothing is
        /// pending, so stray replies are dropped in ProcessData.
        /// </summary>
        protected byte curCmd;
        /// <summary>
        /// Written by ProcessData on the receive thread and read by TransmitToServer after
        /// cmdComplete is signalled, so it must be assigned before the event is set.
        /// </summary>
        protected byte[] result;               // business command response
        protected ManualResetEvent cmdIn;      // indicate that thread should send command
        protected ManualResetEvent cmdComplete;      // signals that the command response has been received
        protected ManualResetEvent close;      // asks helper threads to stop
        /// <summary>
        /// Updated by both TransmitToServer and the heartbeat thread; the heartbeat wait is
        /// measured from it.
        /// </summary>
        protected DateTime lastSendTime;       // last time we send package to the server

        /// <summary>
        /// Each request method declares a local WaitServerForm of the same name, which hides this
        /// field inside that method.
        /// </summary>
        protected WaitServerForm waitServerFrm;

        /// <summary>
        /// Base directory of the running application, ending in a separator, to which the config
        /// file name and the default log folder are appended.
        /// </summary>
        private static readonly string ProcessPath = AppDomain.CurrentDomain.BaseDirectory;
        private string LogPath;

        /// <summary>
        /// Only created in LoadConfigFile, which Connect calls, so methods that log depend on
        /// Connect having run first.
        /// </summary>
        protected Hx_Log cliLog;
        protected LogLevel logLevel;

        protected byte[] dataToSend;
        #endregion

        #region constructor
        /// <summary>
        /// Hooks the connection events and creates all three events unsignalled; no network
        /// activity happens until Connect.
        /// </summary>
        public BaseClient()
        {
            // Create tcp client object, which is the base 
            // class of communication
            client = new TcpClientEx();
            // The disconnect handler only writes a log line; it does not set close or clear
            // curCmd.
            client.Disconnected += new TcpClientEx.DisconnectedHandler(client_Disconnected);
            // DataReceived feeds client_DataReceived, which is the only path by which replies
            // reach ProcessData and release a waiting request.
            client.DataReceived += new TcpClientEx.DataReceivedHandler(client_DataReceived);

            // create event
            cmdIn = new ManualResetEvent(false);
            // Starts unsignalled; TransmitToServer resets it before each send, and ProcessData
            // sets it once a matching reply has been stored.
            cmdComplete = new ManualResetEvent(false);
            // Left signalled by Disconnect to stop the heartbeat thread; Connect resets it before
            // starting a new one.
            close = new ManualResetEvent(false);

            // Constructed once here, but the request methods show and dispose their own local
            // forms instead.
            waitServerFrm = new WaitServerForm();
        }     
        #endregion

        #region Public function
        /// <summary>
        /// connect to server
        /// </summary>
        /// <param name="host">domain or ip</param>
        /// <param name="port"></param>
        public virtual void Connect(string host, int port)
        {
            // Loads the config before anything else so cliLog and logLevel exist before the
            // receive path or the heartbeat thread may log.
            LoadConfigFile();

            // create tcp client object, setting IP and port
            IPAddress[] ip = Dns.GetHostAddresses(host);
            // Only the first address returned by DNS is tried; an empty host that resolves to
            // nothing would make ip[0] throw before any connection is attempted.
            client.Connect(ip[0].ToString(), port);

            // receive data
            recvData = new byte[4096];
            // A fresh buffer and zero length discard any partial packet left from an earlier
            // connection.
            validDataLength = 0;
            client.StartReceive();
            // Starting the idle clock at connect time makes the first heartbeat check fall 3
            // minutes after connecting unless a request is sent earlier.
            lastSendTime = DateTime.Now;
            // Without this reset a close event left signalled by an earlier Disconnect would end
            // the new heartbeat thread at its first wait.
            close.Reset();

            // use another thread to review whether last sent data 
            // is 3 minutes later, sending a heart beat if exceeding.
            Thread heartBeat = new Thread(SendHeartBeat);
            // A background thread does not keep the process alive; each Connect starts one more
            // heartbeat thread, which runs until close is set.
            heartBeat.IsBackground = true;
            heartBeat.Start();
        }

        /// <summary>
        /// call this interface to disconnect from server
        /// </summary>
        public virtual void Disconnect()
        {
            // stop auto-heart-beat thread
            close.Set();

            // close the connection with server
            client.Disconnect();
        }

        /// <summary>
        /// regist...
        /// </summary>
        /// <param name="email">email address</param>
        /// <returns>
        /// 0 : success
        /// 1 : email address has been registed
        /// </returns>
        public virtual int RegistEmail(string email)
        {
            // Sends the email as raw ASCII and returns the first byte of the reply; a timeout or
            // exception in TransmitToServer yields 255 through its { 0xFF } result.
            TransPack pack = new TransPack();

            // build request command
            pack.Command = (byte)BussinessCommand.BC_EMAIL_REQUIRE;
            // Encoding.ASCII turns any non-ASCII character into '?', so the byte count always
            // equals email.Length.
            pack.Argument = Encoding.ASCII.GetBytes(email);
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 号码申请 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            // Every request method pauses one second after the reply before disposing its status
            // form, so each call takes at least a second longer than the round trip.
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // and got result from TransmitToServer
            return result[0];
        }

        /// <summary>
        /// Regist registe info
        /// </summary>
        /// <param name="userid"></param>
        /// <param name="pwd"></param>
        /// <param name="registCode">8 bytes (ASCII)</param>
        /// <param name="email"></param>
        /// <param name="name"></param>
        /// <param name="industry"></param>
        /// <param name="phone"></param>
        /// <param name="mobile"></param>
        /// <param name="web"></param>
        /// <param name="province"></param>
        /// <param name="city"></param>
        /// <param name="qq"></param>
        /// <param name="msn"></param>
        /// <param name="memo"></param>
        /// <returns></returns>
        public virtual int RegistInfo(string userid, string pwd, string registCode, string email, string name, string industry,
            string phone, string mobile, string web, string province, string city, string qq, string msn, string memo)
        {
            // Builds the argument as a run of tag, length byte, value records in a fixed field
            // order; ASCII fields use one byte per character, Unicode fields two, so "Li" as name
            // gives tag, 4, then four UTF-16 bytes.
            List<byte> arg = new List<byte>();
            arg.Add((byte)RegistInterface.REGIST_INFO_USERID);
            // checked makes the cast throw OverflowException for values over 255, so any field
            // longer than 255 bytes stops the call before anything is sent.
            arg.Add(checked((byte)userid.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(userid));
            arg.Add((byte)RegistInterface.REGIST_INFO_PWD);
            arg.Add(checked((byte)pwd.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(pwd));
            arg.Add((byte)RegistInterface.REGIST_INFO_REGISTCODE);
            // The registration code arrives as a hex string and is sent as bytes, so its length
            // byte is half the character count, e.g. 16 hex characters give 8.
            arg.Add(checked((byte)(registCode.Length / 2)));
            arg.AddRange(Hx_Convert.HexStringToBytes(registCode));
            arg.Add((byte)RegistInterface.REGIST_INFO_EMAIL);
            arg.Add(checked((byte)email.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(email));
            arg.Add((byte)RegistInterface.REGIST_INFO_NAME);
            // Unicode here is UTF-16 little-endian, two bytes per char, so the length byte is
            // Length * 2 and a name of 128 or more characters overflows the checked cast.
            arg.Add(checked((byte)(name.Length * 2)));
            arg.AddRange(Encoding.Unicode.GetBytes(name));
            arg.Add((byte)RegistInterface.REGIST_INFO_INDUSTRY);
            arg.Add(checked((byte)(industry.Length * 2)));
            arg.AddRange(Encoding.Unicode.GetBytes(industry));
            arg.Add((byte)RegistInterface.REGIST_INFO_PHONE);
            arg.Add(checked((byte)phone.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(phone));
            arg.Add((byte)RegistInterface.REGIST_INFO_MOBILE);
            arg.Add(checked((byte)mobile.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(mobile));
            arg.Add((byte)RegistInterface.REGIST_INFO_WEB);
            arg.Add(checked((byte)web.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(web));
            arg.Add((byte)RegistInterface.REGIST_INFO_PROVINCE);
            arg.Add(checked((byte)(province.Length * 2)));
            arg.AddRange(Encoding.Unicode.GetBytes(province));
            arg.Add((byte)RegistInterface.REGIST_INFO_CITY);
            arg.Add(checked((byte)(city.Length * 2)));
            arg.AddRange(Encoding.Unicode.GetBytes(city));
            arg.Add((byte)RegistInterface.REGIST_INFO_QQ);
            arg.Add(checked((byte)qq.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(qq));
            arg.Add((byte)RegistInterface.REGIST_INFO_MSN);
            arg.Add(checked((byte)msn.Length));
            arg.AddRange(Encoding.ASCII.GetBytes(msn));
            arg.Add((byte)RegistInterface.REGIST_INFO_MEMO);
            arg.Add(checked((byte)(memo.Length * 2)));
            arg.AddRange(Encoding.Unicode.GetBytes(memo));

            TransPack pack = new TransPack();

            // build encrypted user registry info package
            pack.Command = (byte)BussinessCommand.BC_USER_REGIST;
            // The whole record list becomes one argument; the server must read the records in the
            // order written above.
            pack.Argument = arg.ToArray();
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 用户登记 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // parse content responsed from server
            return result[0];
        }

        /// <summary>
        /// Bind ukey...
        /// </summary>
        /// <param name="sn">ukey's serial number</param>
        /// <param name="pubKey">ukey's rsa public key</param>
        /// <returns>
        /// 0 : success
        /// 1 : ukey has been binded yet
        /// 2 : ukey's public key conflicts with an existing one
        /// 3 : ukey's serial number has been registed yet
        /// </returns>
        public virtual int BindUkey(byte[] sn, byte[] pubKey)
        {
            // Sends a fixed 144-byte argument: serial number in bytes 0 to 15, public key in bytes
            // 16 to 143; only those lengths are copied, so sn needs at least 16 bytes and pubKey
            // at least 128 or Array.Copy throws.
            TransPack pack = new TransPack();

            // build registing command
            pack.Command = (byte)BussinessCommand.BC_UKEY_BIND;
            pack.Argument = new byte[144];
            Array.Copy(sn, 0, pack.Argument, 0, 16);
            Array.Copy(pubKey, 0, pack.Argument, 16, 128);
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 绑定Ukey 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // and got result from TransmitToServer
            return result[0];
        }

        /// <summary>
        /// bind computer interface
        /// </summary>
        /// <param name="machineCode">16 bytes, ASCII code</param>
        /// <returns>
        /// 255 : other errors
        ///   0 : succeeded
        ///   1 : failed
        /// </returns>
        public virtual int BindComputer(byte[] machineCode)
        {
            // Starts at 255 so that an exception or an empty reply still yields the documented
            // "other errors" code.
            int result = 255;

            // Unlike the sibling request methods, any exception here is logged and swallowed
            // instead of reaching the caller.
            try
            {
                TransPack pack = new TransPack();

                // build registing command
                pack.Command = (byte)BussinessCommand.BC_COMPUTER_BIND;
                // The machine code array is passed by reference into the package as is, with no
                // length check.
                pack.Argument = machineCode;
                pack.TimeStamp = DateTime.Now;
                pack.HasSignature = false;

                WaitServerForm waitServerFrm = new WaitServerForm();
                waitServerFrm.ShowText("正在发送 绑定计算机 数据包...");

                // transmit data to server
                byte[] temp_result = TransmitToServer(pack);
                Thread.Sleep(1000);
                waitServerFrm.Dispose();

                // Guards against a null or empty reply before reading its first byte; otherwise
                // result stays 255.
                if (temp_result != null && temp_result.Length > 0)
                {
                    result = temp_result[0];
                }

            }
            catch (Exception ex)
            {
                cliLog.Write(LogLevel.LOG_ERROR, ex.Message, ex.StackTrace);
            }

            return result;
        }

        /// <summary>
        /// Change password
        /// </summary>
        /// <param name="oldPwd">old encrypted password, ASCII code, 16 bytes</param>
        /// <param name="newPwd">new encrypted password, ASCII code, 16 bytes</param>
        /// <returns>
        /// 1 : login information exists yet
        /// 2 : userid is required
        /// 3 : password does not conform with the format
        /// 4 : confirm-password does not conform with the format
        /// 5 : account is locked due to multiple failures of login
        /// 255 : other errors
        /// </returns>
        public virtual int ChangePassword(string oldPwd, string newPwd)
        {
            // Lays out the argument as old password, a 0xFF separator, then new password; with
            // "abc" and "de" the argument is 6 bytes, 0xFF at index 3 and the new password at
            // indexes 4 and 5.
            TransPack pack = new TransPack();

            // build request command
            pack.Command = (byte)BussinessCommand.BC_CHANGE_PASSWORD;
            // Sized from character counts, which match the ASCII byte counts because ASCII
            // encoding yields one byte per character.
            pack.Argument = new byte[oldPwd.Length + newPwd.Length + 1];
            byte[] oldPwdASCII = Encoding.ASCII.GetBytes(oldPwd);
            byte[] newPwdASCII = Encoding.ASCII.GetBytes(newPwd);
            Array.Copy(oldPwdASCII, pack.Argument, oldPwdASCII.Length);
            // 0xFF is not a valid ASCII byte, so it cannot appear in either encoded password and
            // cleanly splits the two.
            pack.Argument[oldPwdASCII.Length] = 0xFF;
            Array.Copy(newPwdASCII, 0, pack.Argument, oldPwdASCII.Length + 1, newPwdASCII.Length);
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 修改密码 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // and got result from TransmitToServer
            return result[0];
        }

        /// <summary>
        /// Reset password, then new password will be send to user's mailbox
        /// </summary>
        /// <param name="account">account</param>
        /// <returns>
        /// 0 : success
        /// 1 : userid doesn't exist
        /// 2 : mailbox doesn't exist
        /// 3 : account is deleted
        /// 4 : account is locked
        /// 255 : other errors
        /// </returns>
        public virtual int RetrievePassword(string account)
        {
            // Sends the account name as plain ASCII with no separator or length prefix and returns
            // the first reply byte.
            TransPack pack = new TransPack();

            // build request command
            pack.Command = (byte)BussinessCommand.BC_RESET_PASSWORD;
            pack.Argument = Encoding.ASCII.GetBytes(account);
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 找回密码 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // and got result from TransmitToServer
            return result[0];
        }

        /// <summary>
        /// Login
        /// </summary>
        /// <param name="userid">想要登录的用户名，ASCII</param>
        /// <param name="pwd">加密后的密码, 16 bytes, ASCII. If isUkey is true, this parameter will ignore.</param>
        /// <param name="machineCode">机器码 16 bytes, ASCII</param>
        /// <param name="isUkey">true-Ukey登录，false-口令登录</param>
        /// <param name="ukeyHandle">如果是使用Ukey登录，需要传入一个指向当前ukey的句柄</param>
        /// <returns>
        /// 0 : success
        /// 1 : error password
        /// 2 : request userid
        /// 3 : request machine code
        /// 4 : account is locked due to multiple failures of login
        /// 5 : do NOT support based-ukey login
        /// 6 : request encrypted password
        /// 255 : other errors
        /// </returns>
        public virtual int Login(bool isUkey, string userid, string pwd, byte[] machineCode,
            Ukey ukeyHandle, out string email, out string name, out string industry, 
            out string phone, out string mobile, out string web, out string province, 
            out string city, out string qq, out string msn, out string memo)
        {
            // init out para
            email = null;
            // All out strings start null, so every early return leaves the profile fields unset.
            name = null;
            industry = null;
            phone = null;
            mobile = null;
            web = null;
            province = null;
            city = null;
            qq = null;
            msn = null;
            memo = null;
            byte[] result = null;

            // One package object is reused for both stages of the ukey login; fields not
            // overwritten in the second stage keep their first-stage values.
            TransPack pack = new TransPack();

            // build sign-in package
            pack.Command = (byte)BussinessCommand.BC_USER_LOGIN;
            pack.TimeStamp = DateTime.Now;
            if (isUkey)
            {
                // read ukey system data
                byte[] sysData = new byte[17];
                // Reads 17 bytes of ukey system data; bit 0 of the last byte must be set for ukey
                // login, otherwise the method returns 5 without contacting the server.
                ukeyHandle.ReadSystemInfo(sysData, 0, 0, 17);

                // 假如该ukey不具有网络功能，不允许使用该ukey登录
                if ((sysData[16] & 0x01) == 0x00)
                {
                    // 不允许，退出
                    return 5;
                }

                // First-stage argument: login-type tag, user ID in ASCII, 0xFF separator, machine
                // code, then the 17 system-data bytes.
                List<byte> tmp = new List<byte>();
                tmp.Add((byte)LoginInterface.LOGIN_BASEDUKEY_NEGOTIATION);
                tmp.AddRange(Encoding.ASCII.GetBytes(userid));
                tmp.Add(0xFF);
                tmp.AddRange(machineCode);
                // ukey system data, 17 bytes
                tmp.AddRange(sysData);

                pack.Argument = tmp.ToArray();

                WaitServerForm waitServerFrm = new WaitServerForm();
                waitServerFrm.ShowText("正在发送 主动连接 数据包...");

                // transmit data to server
                result = TransmitToServer(pack);
                Thread.Sleep(1000);
                waitServerFrm.Dispose();

                // continue to send SN signned with ukey
                if (result[0] == 0x01)
                {
                    // A reply of 0x01 must carry an 8-byte challenge after the status byte, so
                    // anything shorter than 9 bytes is treated as an error (255).
                    if (result.Length < 9)
                    {
                        return 255;
                    }
                    pack.Command = (byte)BussinessCommand.BC_UKEY_LOGIN;
                    byte[] sign = new byte[128];
                    byte[] challenge = new byte[8];
                    // Bytes 1 to 8 of the reply are the challenge that the ukey signs; the
                    // signature is expected to be 128 bytes because that is what is copied into
                    // the next argument.
                    Array.Copy(result, 1, challenge, 0, 8);

                    cliLog.WriteLine(LogLevel.LOG_TRACE, "challenge (8bytes)" + Hx_Convert.BytesToHexString(challenge));

                    sign = ukeyHandle.Signature(challenge);
                    cliLog.WriteLine(LogLevel.LOG_TRACE, "signature (128bytes)" + Hx_Convert.BytesToHexString(sign));

                    // Second-stage argument is 144 bytes: the 128-byte signature followed by the
                    // first 16 bytes of the machine code.
                    pack.Argument = new byte[144];
                    Array.Copy(sign, 0, pack.Argument, 0, 128);
                    Array.Copy(machineCode, 0, pack.Argument, 128, 16);
                    pack.HasSignature = false;
                    pack.TimeStamp = DateTime.Now;

                    waitServerFrm = new WaitServerForm();
                    waitServerFrm.ShowText("正在发送 验证 数据包...");

                    // transmit data to server
                    result = TransmitToServer(pack);
                    Thread.Sleep(1000);
                    waitServerFrm.Dispose();

                    // retrieve information if success
                    if (result[0] == 0x01)
                    {
                        // The profile is read from the ukey, not from the server reply: 628 bytes
                        // split into fixed-width fields whose widths,
                        // 48+64+32+20+16+64+32+32+16+48+256, add up to exactly 628.
                        int infoLength = 628;
                        byte[] infoData = new byte[infoLength];
                        // Same call as the 17-byte read above but with 65 in the third argument
                        // and 628 as the count.
                        ukeyHandle.ReadSystemInfo(infoData, 0, 65, infoLength);

                        int pos = 0;
                        // Each field is decoded at its full fixed width, so any unused bytes
                        // inside a field become part of the string.
                        email = Encoding.ASCII.GetString(infoData, pos, 48);
                        pos += 48;
                        name = Encoding.Unicode.GetString(infoData, pos, 64);
                        pos += 64;
                        industry = Encoding.Unicode.GetString(infoData, pos, 32);
                        pos += 32;
                        phone = Encoding.ASCII.GetString(infoData, pos, 20);
                        pos += 20;
                        mobile = Encoding.ASCII.GetString(infoData, pos, 16);
                        pos += 16;
                        web = Encoding.ASCII.GetString(infoData, pos, 64);
                        pos += 64;
                        province = Encoding.Unicode.GetString(infoData, pos, 32);
                        pos += 32;
                        city = Encoding.Unicode.GetString(infoData, pos, 32);
                        pos += 32;
                        qq = Encoding.ASCII.GetString(infoData, pos, 16);
                        pos += 16;
                        msn = Encoding.ASCII.GetString(infoData, pos, 48);
                        pos += 48;
                        memo = Encoding.Unicode.GetString(infoData, pos, 256);
                        pos += 256;
                    }
                    else
                    {
                        // authorize failed!
                        return result[0];
                    }
                }
                else
                {
                    // return error message
                    return result[0];
                }
            }
            else
            {
                // Password login sends tag, ASCII user ID, 0xFF separator, machine code and the
                // encrypted password, all in one package with no challenge round.
                pack.HasSignature = false;
                List<byte> tmp = new List<byte>();
                tmp.Add((byte)LoginInterface.LOGIN_COMPUTER);
                tmp.AddRange(Encoding.ASCII.GetBytes(userid));
                tmp.Add(0xFF);
                tmp.AddRange(machineCode);
                tmp.AddRange(Encoding.ASCII.GetBytes(pwd));
                pack.Argument = tmp.ToArray();

                WaitServerForm waitServerFrm = new WaitServerForm();
                waitServerFrm.ShowText("正在发送 密码 数据包...");

                // transmit data to server
                result = TransmitToServer(pack);
                Thread.Sleep(1000);
                waitServerFrm.Dispose();

                // retrieve user information if success
                if (result[0] == 0x01)
                {
                    // On status 0x01 the profile follows the status byte as tag, length, value
                    // records, so parsing starts at index 1.
                    int pos = 1;

                    // The fields are read in a fixed order that must match the server's; the first
                    // record that runs past the reply ends parsing with error 255.
                    if (!TryReadField(result, ref pos, Encoding.ASCII, out email)
                        || !TryReadField(result, ref pos, Encoding.Unicode, out name)
                        || !TryReadField(result, ref pos, Encoding.Unicode, out industry)
                        || !TryReadField(result, ref pos, Encoding.ASCII, out phone)
                        || !TryReadField(result, ref pos, Encoding.ASCII, out mobile)
                        || !TryReadField(result, ref pos, Encoding.ASCII, out web)
                        || !TryReadField(result, ref pos, Encoding.Unicode, out province)
                        || !TryReadField(result, ref pos, Encoding.Unicode, out city)
                        || !TryReadField(result, ref pos, Encoding.ASCII, out qq)
                        || !TryReadField(result, ref pos, Encoding.ASCII, out msn)
                        || !TryReadField(result, ref pos, Encoding.Unicode, out memo))
                    {
                        // Fields already read before the failure remain set in their out
                        // parameters when 255 is returned.
                        cliLog.WriteLine(LogLevel.LOG_ERROR, "Malformed login response.");
                        return 255;
                    }
                }
            }

            // and got result from TransmitToServer
            return result[0];
        }

        /// <summary>
        /// sync. the time between this computer and the server computer.
        /// </summary>
        /// <param name="svrTime">time of server</param>
        /// <returns>
        /// 0 : succeeded
        /// 1 : other errors
        /// </returns>
        public virtual int SyncServerTime(out DateTime svrTime)
        {
            // Sends an empty argument; the reply carries a status byte followed by seven time
            // bytes that are each decoded with PublicMethod.BcdToInt.
            TransPack pack = new TransPack();

            // build encrypted user registry info package
            pack.Command = (byte)BussinessCommand.BC_SYNC_TIME;
            pack.Argument = new byte[0];
            pack.TimeStamp = DateTime.Now;
            pack.HasSignature = false;

            WaitServerForm waitServerFrm = new WaitServerForm();
            waitServerFrm.ShowText("正在发送 时间校准请求 数据包...");

            // transmit data to server
            byte[] result = TransmitToServer(pack);
            Thread.Sleep(1000);
            waitServerFrm.Dispose();

            // parse content responsed from server
            if (result[0] == 0)
            {
                svrTime = new DateTime((PublicMethod.BcdToInt(result[1]) * 100) + PublicMethod.BcdToInt(result[2]),
                    PublicMethod.BcdToInt(result[3]), PublicMethod.BcdToInt(result[4]),
                    PublicMethod.BcdToInt(result[5]), PublicMethod.BcdToInt(result[6]),
                    PublicMethod.BcdToInt(result[7]));
            }
            else
            {
                // On any other status the local clock is returned, so the caller must check the
                // return value to tell whether svrTime came from the server.
                svrTime = DateTime.Now;
            }
            return result[0];
        }
        #endregion

        #region Protected function
        /// <summary>
        /// read one tag-length-value field, checking that it lies inside the data
        /// </summary>
        private static bool TryReadField(byte[] data, ref int pos, Encoding encoding, out string value)
        {
            // Reads one tag, length, value record: the tag byte at pos is skipped, the length byte
            // at pos + 1 gives the value size, and pos ends just past the value; with bytes tag,
            // 3, 'a', 'b', 'c' at pos 1 the value is "abc" and pos becomes 6.
            value = null;
            // Needs both the tag and the length byte inside the array; pos + 1 >= Length rejects a
            // record cut off after its tag.
            if (pos < 0 || pos + 1 >= data.Length)
            {
                return false;
            }
            int length = data[pos + 1];
            // A length byte of up to 255 can point past the end of the reply, so the value must
            // fit entirely before it is decoded.
            if (pos + 2 + length > data.Length)
            {
                return false;
            }
            value = encoding.GetString(data, pos + 2, length);
            // Advancing by length + 2 skips the tag, the length byte and the value, leaving pos on
            // the next record's tag.
            pos += length + 2;
            return true;
        }

        /// <summary>
        /// load config file to get configuration
        /// </summary>
        protected void LoadConfigFile()
        {
            // The INI file sits beside the executable; any key missing from it falls back to the
            // default passed to each read.
            string ConfigPath = ProcessPath + "MyCSharpClient.ini";

            LogPath = ProcessPath;

            // load config file
            PrivateProfile.GetString("Log", "Path", LogPath, out LogPath, ConfigPath);
            LogPath += "log\\";
            Directory.CreateDirectory(LogPath);
            // The LOG_INFORMATION default applies only when the Debug section has no LogLevel key.
            logLevel = (LogLevel)PrivateProfile.GetInt("Debug", "LogLevel", (int)LogLevel.LOG_INFORMATION, ConfigPath);

            // load config file again
            PrivateProfile.GetString("Log_OfClient", "Path", LogPath, out LogPath, ConfigPath);
            logLevel = (LogLevel)PrivateProfile.GetInt("Log_OfClient", "LogLevel", (int)logLevel, ConfigPath);
            // With no INI entries at all the log file ends up as the base directory plus
            // "log\MyCSharpClient.txt".
            LogPath += "MyCSharpClient.txt";
            cliLog = new Hx_Log(LogPath, false, logLevel);
        }

        /// <summary>
        /// transmit data to server
        /// </summary>
        /// <param name="cmd"></param>
        /// <returns></returns>
        protected virtual byte[] TransmitToServer(TransPack cmd)
        {
            // Sends one request and blocks the calling thread until ProcessData reports a reply
            // with the same command byte or CommandResponseTime passes; the result is the reply
            // argument, or { 0xFF } on timeout or exception.
            try
            {
                // Holding the lock for the whole send and wait keeps one request in flight at a
                // time, and the heartbeat thread must take the same lock, so it cannot send while
                // a request is waiting.
                lock (cmdComplete)		// used to ensure sequentless of sending command
                {
                    // packages carrying credentials are not written to the log
                    bool hideArgument = cmd.Command == (byte)BussinessCommand.BC_USER_LOGIN
                        || cmd.Command == (byte)BussinessCommand.BC_CHANGE_PASSWORD
                        || cmd.Command == (byte)BussinessCommand.BC_USER_REGIST;

                    // log info
                    if (logLevel <= LogLevel.LOG_DEBUG)
                    {
                        string log = string.Format("TransmitToServer start.\r\n    " +
                            "Command: 0x{0:X2} ({1}), \r\n    " +
                            "Argument: {2} ({3}), \r\n    " +
                            "TimeStamp: {4}, \r\n    " +
                            "HasSignature: {5}, \r\n    " +
                            "Signature: {6} ({7})",
                            cmd.Command, (BussinessCommand)cmd.Command,
                            hideArgument ? "(hidden)" : Hx_Convert.BytesToHexString(cmd.Argument), cmd.Argument.Length,
                            cmd.TimeStamp.ToString("yyyy-MM-dd hh:mm:ss.fff"), cmd.HasSignature,
                            Hx_Convert.BytesToHexString(cmd.Signature), cmd.Signature == null ? 0 : cmd.Signature.Length);
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                    }

                    // compress, generate tcp cmd pack and send
                    byte[] compressed = PublicMethod.Compress(cmd);
                    List<byte[]> cipherCollection = null;
                    TransmissionProtocol.Pack(compressed, ref cipherCollection);
                    // Counting this send as activity pushes the next heartbeat check back by a
                    // full HeartBeatTime.
                    lastSendTime = DateTime.Now;

                    // log info
                    if (logLevel <= LogLevel.LOG_DEBUG)
                    {
                        string log = string.Format("TransmitToServer process cmd package: \r\n    " +
                            "Before pack up: compressed.Length = {0}, {1} \r\n    " +
                            "After  pack up: cipher.Count = {2}",
                            compressed.Length, hideArgument ? "(hidden)" : Hx_Convert.BytesToHexString(compressed),
                            cipherCollection.Count);
                        for (int i = 0; i < cipherCollection.Count; i++)
                        {
                            log += string.Format("\r\n        Cipher[{0}]: Length = {1} Bytes, {2} ", 
                                i + 1, cipherCollection[i].Length, 
                                hideArgument ? "(hidden)" : Hx_Convert.BytesToHexString(cipherCollection[i]));
                        }
                        log = log.Remove(log.Length - 2);
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                    }

                    // curCmd is set and the event reset before Send, so a fast reply that
                    // ProcessData handles on the receive thread is neither ignored nor lost.
                    curCmd = cmd.Command;
                    cmdComplete.Reset();
                    // Only the first element of the packed collection is sent.
                    client.Send(cipherCollection[0]);
                    // Returns false if no matching reply arrives within 15000 ms.
                    bool result = cmdComplete.WaitOne(CommandResponseTime);

                    if (result)
                    {
                        switch (this.result[0])
                        {
                            case (byte)CmdResponse.CR_COMPLETE:
                                break;
                            case (byte)CmdResponse.CR_ERROR:
                                break;
                            default:
                                break;
                        }
                        // Clearing curCmd makes ProcessData drop further replies with this command
                        // until the next request.
                        curCmd = 0xFF;
                        // Handing back a copy means a later reply that replaces this.result does
                        // not alter the array the caller holds.
                        return (byte[])(this.result.Clone());
                    }
                    else
                    {
                        curCmd = 0xFF;
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, "通讯失败");
                        // A one-byte 0xFF array is stored and returned, so callers reading the
                        // first byte get 255.
                        return this.result = new byte[] { 0xFF };
                    }
                }
            }
            catch (Exception ex)
            {
                // curCmd is cleared here too, so a failure in compressing, packing or sending does
                // not leave a stale command that later replies could match.
                curCmd = 0xFF;
                cliLog.Write(LogLevel.LOG_ERROR, ex.Message, ex.StackTrace);
                return this.result = new byte[] { 0xFF };
            }
        }

        /// <summary>
        /// Send heart beat
        /// </summary>
        protected virtual void SendHeartBeat()
        {
            // Loops until close is signalled; each pass waits for the rest of the 3-minute window
            // counted from the last send.
            while (true)
            {
                // wait until 3Min has passed by or close event happened
                if (close.WaitOne(HeartBeatTime - (int)((DateTime.Now - lastSendTime).TotalMilliseconds)))
                {
                    // WaitOne returns true only when close was set, which Disconnect does.
                    return;		// if close event happened, this thread exit
                }

                // heart beat will be transmitted if throw time from last packet
                // has been transmitted over than 30 seconds, which doesn't monopoly
                // the bandwidth of LAN.
                if ((DateTime.Now - lastSendTime).TotalSeconds > 30)
                {
                    TransPack pack = new TransPack();
                    // Heartbeats leave curCmd untouched, so their replies are matched only when a
                    // request with the same command byte happens to be pending, and are otherwise
                    // dropped by ProcessData.
                    pack.Command = (byte)BussinessCommand.BC_HEARTBEAT;
                    pack.Argument = new byte[0];
                    pack.TimeStamp = DateTime.Now;
                    pack.HasSignature = false;

                    // log info
                    if (logLevel <= LogLevel.LOG_DEBUG)
                    {
                        string log = string.Format("SendHeartBeat start.\r\n    " +
                            "Command: 0x{0:X2} ({1}), \r\n    " +
                            "Argument: {2} ({3}), \r\n    " +
                            "TimeStamp: {4}, \r\n    " +
                            "HasSignature: {5}, \r\n    " +
                            "Signature: {6} ({7})",
                            pack.Command, (BussinessCommand)pack.Command,
                            Hx_Convert.BytesToHexString(pack.Argument), pack.Argument.Length,
                            pack.TimeStamp.ToString("yyyy-MM-dd hh:mm:ss.fff"), pack.HasSignature,
                            Hx_Convert.BytesToHexString(pack.Signature), pack.Signature == null ? 0 : pack.Signature.Length);
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                    }

                    // compress, generate tcp cmd pack and send
                    byte[] compressed = PublicMethod.Compress(pack);
                    List<byte[]> cipherCollection = null;
                    TransmissionProtocol.Pack(compressed, ref cipherCollection);
                    // Updated before sending, and outside the lock, so the next wait is measured
                    // from now.
                    lastSendTime = DateTime.Now;

                    // log info
                    if (logLevel <= LogLevel.LOG_DEBUG)
                    {
                        string log = string.Format("SendHeartBeat process cmd package: \r\n    " +
                            "Before pack up: compressed.Length = {0}, {1} \r\n    " +
                            "After  pack up: cipher.Count = {2}",
                            compressed.Length, Hx_Convert.BytesToHexString(compressed),
                            cipherCollection.Count);
                        for (int i = 0; i < cipherCollection.Count; i++)
                        {
                            log += string.Format("\r\n        Cipher[{0}]: Length = {1} Bytes, {2} ",
                                i + 1, cipherCollection[i].Length,
                                Hx_Convert.BytesToHexString(cipherCollection[i]));
                        }
                        log = log.Remove(log.Length - 2);
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                    }

                    // Takes the same lock as TransmitToServer, so a heartbeat waits while a
                    // request is awaiting its reply and never sends in the middle of it.
                    lock (cmdComplete)		// used to ensure sequentless of sending command
                    {
                        client.Send(cipherCollection[0]);
                    }
                }
            }
        }

        /// <summary>
        /// Tcp connection has been disconnected
        /// </summary>
        protected virtual void client_Disconnected(object sender)
        {
            // log info
            cliLog.WriteLine(LogLevel.LOG_INFORMATION, "Connection has been disconnected.");
        }

        /// <summary>
        /// Tcp connection has received some data
        /// </summary>
        protected virtual void client_DataReceived(object sender, byte[] data)
        {
            // Runs on whatever thread raises DataReceived: appends the new bytes to recvData,
            // extracts every complete packet and passes each one to ProcessData.
            List<byte[]> cipherCollection = null;

            try
            {
                // log info
                if (logLevel <= LogLevel.LOG_DEBUG)
                {
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, "--------------------");
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, "Process data: recvData");
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, string.Format("  validDataLength={0}, {1}",
                        validDataLength, Hx_Convert.BytesToHexString(recvData, 0, validDataLength)));
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, string.Format("  data.Length={0}, {1}",
                        data.Length, Hx_Convert.BytesToHexString(data)));
                }

                // copy data
                if (data.Length > recvData.Length - validDataLength)
                {
                    throw new InvalidDataException("Received data exceeds the receive buffer.");
                }
                Array.Copy(data, 0, recvData, validDataLength, data.Length);
                validDataLength += data.Length;

                // log info
                if (logLevel <= LogLevel.LOG_DEBUG)
                {
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, string.Format("  recvData.Length = {0}, {1}",
                        recvData.Length, Hx_Convert.BytesToHexString(recvData, 0, validDataLength)));
                }

                // Unpack removes the complete packets it finds and leaves validDataLength as the
                // count of leftover bytes, which wait in recvData for the next chunk.
                TransmissionProtocol.Unpack(recvData, ref validDataLength, ref cipherCollection);

                // log info
                if (logLevel <= LogLevel.LOG_DEBUG)
                {
                    string log = string.Format("  cipherCollection.count = {0}\r\n"
                        + "  Remain Data: Length = {1} Bytes, {2}",
                        cipherCollection.Count, validDataLength, 
                        Hx_Convert.BytesToHexString(recvData, 0, validDataLength));
                    for (int i = 0; i < cipherCollection.Count; i++)
                    {
                        log += string.Format("\r\n        Cipher[{0}]: Length = {1} Bytes, {2} ",
                            i + 1, cipherCollection[i].Length,
                            Hx_Convert.BytesToHexString(cipherCollection[i]));
                    }
                    log = log.Remove(log.Length - 2);
                    cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                }

                // Packets are processed in arrival order; each one that matches curCmd overwrites
                // result and sets the event again.
                for (int i = 0; i < cipherCollection.Count; i++)
                {
                    ProcessData((TcpClientEx)sender, cipherCollection[i]);
                }
            }
            catch (Exception ex)
            {
                cliLog.Write(LogLevel.LOG_ERROR, ex.Message, ex.StackTrace);
            }
        }

        /// <summary>
        /// Process received data
        /// </summary>
        protected virtual void ProcessData(TcpClientEx tcpClientEx, byte[] cipherPackage)
        {
            // Decodes one packet, rejects it if its timestamp is more than 120 seconds from the
            // local clock, and passes its argument to the waiting request only when its command
            // equals curCmd.
            try
            {
                cliLog.WriteLine(LogLevel.LOG_DEBUG, "ProcessData start.");

                TransPack pack;
                byte[] plainPackage = null;
                cliLog.WriteLine(LogLevel.LOG_DEBUG, "ProcessData extracting the package.");
                // Extract produces both the plain bytes and the parsed TransPack; an exception
                // here lands in the outer catch and the packet is dropped.
                PublicMethod.Extract(cipherPackage, out plainPackage, out pack);

                // log info
                if (logLevel <= LogLevel.LOG_DEBUG)
                {
                    // Any failure while formatting the debug text is logged at debug level only
                    // and does not stop processing of the packet.
                    try
                    {
                        string log = string.Format("ProcessData package extracted.\r\n    " +
                            "plain.Length: {0}, plain: {1} \r\n    " +
                            "Command: 0x{2:X2} , \r\n    " +
                            "Argument: {3} (count={4}), \r\n    " +
                            "TimeStamp: {5}, \r\n    " +
                            "HasSignature: {6}, \r\n    " +
                            "Signature: {7}",
                            plainPackage.Length, Hx_Convert.BytesToHexString(plainPackage),
                            pack.Command,
                            Hx_Convert.BytesToHexString(pack.Argument), pack.Argument.Length,
                            pack.TimeStamp.ToString("yyyy-MM-dd hh:mm:ss.fff"), pack.HasSignature,
                            Hx_Convert.BytesToHexString(pack.Signature));
                        cliLog.WriteLine(LogLevel.LOG_DEBUG, log);
                    }
                    catch (Exception ex)
                    {
                        cliLog.Write(LogLevel.LOG_DEBUG, ex.Message, ex.StackTrace);
                    }
                }

                // check time, it will ignore package if transmitting time exceeds 2 minutes
                TimeSpan span = DateTime.Now - pack.TimeStamp;
                // A time sync reply is exempt because it is the means of correcting a clock that
                // is off; with a 3-minute skew every other reply is rejected and the waiting
                // request times out.
                if (Math.Abs(span.TotalSeconds) > 120 && pack.Command != (byte)BussinessCommand.BC_SYNC_TIME)
                {
                    throw new Exception("System time is NOT right!");
                }

                // compare received command to current command
                if (pack.Command != curCmd)
                {
                    return;
                }

                // signal the main thread that result has been received
                this.result = pack.Argument;
                cmdComplete.Set();
            }
            catch (Exception ex)
            {
                cliLog.Write(LogLevel.LOG_ERROR, ex.Message, ex.StackTrace);
            }
            finally
            {
                // Runs on every path, including the early return for a command mismatch.
                cliLog.WriteLine(LogLevel.LOG_DEBUG, "ProcessData exit.");
            }
        }
        #endregion
    };
}
