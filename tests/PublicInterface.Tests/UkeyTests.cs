/*
 * Exercises Ukey against a key whose presence is a file at the path held in UKEY_FILE. UkeyFile's
 * static constructor sets that variable, and every test here touches UkeyFile before calling Ukey,
 * so the variable is in place first. The tests cover finding and opening the key with PIN retry
 * counts, changing and reloading the PIN, and random numbers. They also check RSA signatures with
 * both the key and EncAlg, read and write the two info areas, and watch the plug events raised as
 * the file is deleted and recreated.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using PublicInterface;
using Xunit;

namespace PublicInterface.Tests
{
    /// <summary>
    /// the file of the USB key's stand-in: the key is plugged in while it exists
    /// </summary>
    internal static class UkeyFile
    {
        /// <summary>
        /// One fixed file is shared by every test, and the assembly-wide setting that turns off
        /// test parallelism keeps the tests from racing on it.
        /// </summary>
        internal static readonly string Path = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "ukey-tests.dat");

        static UkeyFile()
        {
            // Runs once, on the first touch of UkeyFile, which in each test comes before any Ukey
            // call.
            Environment.SetEnvironmentVariable("UKEY_FILE", Path);
        }

        /// <summary>
        /// plug in a new key and open it with the factory PIN
        /// </summary>
        internal static Ukey PlugInNewKey()
        {
            // An empty file is a fresh key, so any PIN change made by an earlier test is wiped.
            File.WriteAllBytes(Path, new byte[0]);
            Ukey key = Ukey.FindFirst();
            int remain;
            key.Open("12345678", out remain);
            return key;
        }
    }

    public class UkeyTests
    {
        [Fact]
        public void FindsAndOpensTheKeyOnlyWithItsPin()
        {
            File.Delete(UkeyFile.Path);
            // With no file there is no key, and FindFirst throws instead of returning null.
            Assert.Throws<UkeyNotFoundException>(() => Ukey.FindFirst());

            File.WriteAllBytes(UkeyFile.Path, new byte[0]);
            Ukey key = Ukey.FindFirst();
            // FindAll must list exactly one key, equal to the one FindFirst returned.
            Assert.True(Ukey.FindAll().Single() == key);
            key.Close();
            // A closed key refuses commands with UkeyNotOpenException.
            Assert.Throws<UkeyNotOpenException>(() => key.GenRand());

            int remain = -1;
            // A wrong PIN throws but still fills remain with 4 tries left, and the correct PIN
            // restores the count to 5.
            Assert.Throws<PinErrorException>(() => key.Open("00000000", out remain));
            Assert.Equal(4, remain);
            Assert.True(key.Open("12345678", out remain));
            Assert.Equal(5, remain);
            key.Close();
        }

        [Fact]
        public void ChangesAndReloadsThePin()
        {
            Ukey key = UkeyFile.PlugInNewKey();
            int remain;

            // A three-character new PIN is refused without changing anything, as the successful
            // change with the old PIN on the next line shows.
            Assert.Throws<NewPinTooShortException>(() => key.ChangePin("12345678", "123", out remain));
            Assert.True(key.ChangePin("12345678", "87654321", out remain));
            key.Close();
            Assert.Throws<PinErrorException>(() => key.Open("12345678", out remain));
            Assert.True(key.Open("87654321", out remain));

            // ReloadPin needs no old PIN: it sets the new one and resets the try count to 5.
            Assert.True(key.ReloadPin("11112222", out remain));
            Assert.Equal(5, remain);
            key.Close();
            Assert.True(key.Open("11112222", out remain));
            key.Close();
        }

        [Fact]
        public void SignaturesOfTheKeyVerifyWithItsPublicKey()
        {
            Ukey key = UkeyFile.PlugInNewKey();
            Assert.Equal(8, key.GenRand().Length);
            // Each call draws new bytes, so two calls must not be equal.
            Assert.NotEqual(key.GenRand(), key.GenRand());

            // GenPairKey returns a 128-byte public key, the same modulus form that
            // EncAlg.RsaVerifySignature takes, which implies a 1024-bit pair.
            byte[] publicKey = key.GenPairKey();
            byte[] data = Encoding.ASCII.GetBytes("challenge");
            byte[] signature = key.Signature(data);

            Assert.Equal(128, publicKey.Length);
            Assert.True(key.Verify(data, signature));
            // The key's own check and EncAlg must agree: both accept the untouched data, and both
            // refuse it after one bit changes.
            Assert.True(EncAlg.RsaVerifySignature(data, publicKey, signature));
            data[0] ^= 1;
            Assert.False(key.Verify(data, signature));
            Assert.False(EncAlg.RsaVerifySignature(data, publicKey, signature));
            key.Close();
        }

        [Fact]
        public void InfoAreasKeepWhatIsWritten()
        {
            Ukey key = UkeyFile.PlugInNewKey();
            byte[] data = new byte[300];
            new Random(2).NextBytes(data);

            // The calls take their arguments in different orders: WriteSystemInfo(offset, source,
            // sourceIndex, count), WriteUserInfo(offset, source, count), and the readers (target,
            // targetIndex, offset, count).
            key.WriteSystemInfo(65, data, 0, data.Length);
            key.WriteUserInfo(128, data, data.Length);
            byte[] system = new byte[300];
            byte[] user = new byte[300];
            key.ReadSystemInfo(system, 0, 65, 300);
            key.ReadUserInfo(user, 0, 128, 300);

            Assert.Equal(data, system);
            Assert.Equal(data, user);
            // Overwrites the first 20 bytes of the system area with bytes 100 to 119 of data.
            key.WriteSystemInfo(0, data, 100, 20);
            key.ReadSystemInfo(system, 0, 0, 20);
            Assert.Equal(data.Skip(100).Take(20), system.Take(20));
            // Reading 300 bytes from offset 900 would end at 1200, beyond the user area, so the
            // call throws UkeyFileOverflowException.
            Assert.Throws<UkeyFileOverflowException>(() => key.ReadUserInfo(new byte[300], 0, 900, 300));
            key.Close();
        }

        [Fact]
        public void DeviceChangedIsRaisedWhenTheKeyGoesAndComes()
        {
            File.WriteAllBytes(UkeyFile.Path, new byte[0]);
            List<bool> events = new List<bool>();
            // The handler may run on another thread, so the list is locked both where it is
            // written and where it is read.
            Ukey.UkeyDeviceChangedHandler handler = (inserted, key) => { lock (events) { events.Add(inserted); } };
            Ukey.UkeyDeviceChanged += handler;
            // The pauses let the watcher see the key present, then gone, then back, and the events
            // must be exactly a removal (false) followed by an insertion (true).
            Thread.Sleep(200);

            File.Delete(UkeyFile.Path);
            Thread.Sleep(500);
            File.WriteAllBytes(UkeyFile.Path, new byte[0]);
            Thread.Sleep(500);
            Ukey.UkeyDeviceChanged -= handler;

            lock (events)
            {
                Assert.Equal(new[] { false, true }, events);
            }
        }
    }
}
