// The library's example: the account client's main use against a running account server
// (here the stand-in of stubs/): server time, a registration number for an email, registration and login.
// Usage: ClientExample HOST PORT EMAIL; type the registration code that the server mailed (the stand-in prints it).
using System;
using System.Text;
using PublicInterface;

namespace ClientExample
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string email = args[2];
            string userid = email.Substring(0, email.IndexOf('@'));
            string password = "0123456789ABCDEF";
            byte[] machineCode = Encoding.ASCII.GetBytes("EXAMPLE-MACHINE1");

            BaseClient client = new BaseClient();
            client.Connect(args[0], int.Parse(args[1]));

            DateTime serverTime;
            Console.WriteLine("SyncServerTime: {0}, server time {1}", client.SyncServerTime(out serverTime), serverTime);
            Console.WriteLine("RegistEmail({0}): {1}", email, client.RegistEmail(email));

            Console.Write("registration code: ");
            string code = Console.ReadLine().Trim();
            Console.WriteLine("RegistInfo({0}): {1}", userid, client.RegistInfo(userid, password, code, email,
                "张三", "软件", "010-12345678", "13800000000", "http://example.test", "北京", "北京", "10001", "", ""));

            string mail, name, industry, phone, mobile, web, province, city, qq, msn, memo;
            int login = client.Login(false, userid, password, machineCode, null, out mail, out name, out industry,
                out phone, out mobile, out web, out province, out city, out qq, out msn, out memo);
            Console.WriteLine("Login: {0}, email {1}, name {2}, city {3}", login, mail, name, city);

            client.Disconnect();
        }
    }
}
