/*
 * Checks the EncAlg primitives and the pack and file helpers of PublicMethod by round trips. Data
 * goes through an encrypt, sign, compress or save step and back through its inverse, and the
 * result must equal the input. Each case then damages one bit or byte (a key, a signature, a saved
 * file) or passes a buffer that is too short, and expects the reverse step to refuse it or to give
 * back something other than the input.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using PublicInterface;
using Xunit;

namespace PublicInterface.Tests
{
    public class EncAlgTests
    {
        [Fact]
        public void ComputeMd5GivesTheKnownDigest()
        {
            // Offset 1 and count 3 select only the bytes "abc" of "xabcx", so the digest must be
            // that of those three bytes and not of the whole buffer.
            byte[] md5 = EncAlg.ComputeMd5(Encoding.ASCII.GetBytes("xabcx"), 1, 3);

            // The expected value is written as uppercase hex digits with no separators, which is
            // the form this assertion expects BytesToHexString to return.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", HX_Base.Hx_Convert.BytesToHexString(md5));
        }

        [Fact]
        public void DesAndTripleDesRoundTripWithAGeneratedKey()
        {
            // Ten CJK characters encode to 30 UTF-8 bytes, which is not a multiple of the 8-byte
            // DES block, so the length check below shows that the last block was padded.
            byte[] plain = Encoding.UTF8.GetBytes("十六个字节以内的明文");
            // A null key passed by ref asks Encrypt_Des to generate one and hand it back, and that
            // same key must then decrypt.
            byte[] key = null;
            byte[] cipher = EncAlg.Encrypt_Des(plain, ref key);
            Assert.Equal(8, key.Length);
            Assert.Equal(0, cipher.Length % 8);
            Assert.Equal(plain, EncAlg.Decrypt_Des(cipher, key));

            byte[] key3 = null;
            byte[] cipher3 = EncAlg.Encrypt_3Des(plain, ref key3);
            // Triple DES here returns a 16-byte key, twice the length of the single DES key.
            Assert.Equal(16, key3.Length);
            Assert.Equal(plain, EncAlg.Decrypt_3Des(cipher3, key3));

            // DES ignores the lowest bit of each key byte, so the top bit is flipped to make the
            // key really differ.
            key[0] ^= 0x80;
            byte[] wrong = EncAlg.Decrypt_Des(cipher, key);
            // Decrypting with the wrong key may fail as null or yield other bytes, and either
            // outcome passes; only getting the plaintext back fails the test.
            Assert.True(wrong == null || !wrong.AsSpan().SequenceEqual(plain));
        }

        [Fact]
        public void RsaVerifySignatureAcceptsOnlyTheSignedData()
        {
            byte[] data = Encoding.ASCII.GetBytes("challenge");
            // A 1024-bit key gives a 128-byte modulus, and the modulus is all of the public key
            // that RsaVerifySignature receives.
            using (RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(1024))
            {
                byte[] signature = rsa.SignData(data, new SHA1CryptoServiceProvider());
                byte[] modulus = rsa.ExportParameters(false).Modulus;

                Assert.True(EncAlg.RsaVerifySignature(data, modulus, signature));
                // One flipped bit in the signature must make verification of the same data fail.
                signature[5] ^= 1;
                Assert.False(EncAlg.RsaVerifySignature(data, modulus, signature));
            }
        }
    }

    public class PacketAndFileTests
    {
        [Fact]
        public void CompressThenExtractGivesThePackBack()
        {
            // Seed 1 makes the 128 signature bytes the same on every run.
            byte[] signature = new byte[128];
            new Random(1).NextBytes(signature);
            // Both shapes of a pack are checked: without a signature, where Signature is null, and
            // with one.
            foreach (bool signed in new[] { false, true })
            {
                TransPack pack = new TransPack();
                pack.Command = (byte)BussinessCommand.BC_SYNC_TIME;
                pack.Argument = new byte[] { 1, 2, 3 };
                pack.TimeStamp = new DateTime(2026, 12, 10, 8, 30, 15);
                pack.HasSignature = signed;
                pack.Signature = signed ? signature : null;

                byte[] plain;
                TransPack back;
                PublicMethod.Extract(PublicMethod.Compress(pack), out plain, out back);

                Assert.Equal(pack.Command, back.Command);
                Assert.Equal(pack.Argument, back.Argument);
                Assert.Equal(pack.TimeStamp, back.TimeStamp);
                Assert.Equal(signed, back.HasSignature);
                Assert.Equal(pack.Signature, back.Signature);
            }

            byte[] shortPlain;
            TransPack shortPack;
            // Fifteen bytes are too few to hold a pack, and Extract must throw
            // ArgumentOutOfRangeException for them.
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.Extract(new byte[15], out shortPlain, out shortPack));
        }

        [Fact]
        public void SavedFileLoadsAndVerifiesUntilDamaged()
        {
            string path = Path.GetTempFileName();
            PublicMethod.SaveFileText(path, "授权文件 license");

            Assert.Equal("授权文件 license", PublicMethod.LoadFileText(path));
            Assert.True(PublicMethod.VerifyFile(path));

            byte[] bytes = File.ReadAllBytes(path);
            // Inverting one byte 200 from the end keeps the file the same length but changes its
            // content, and VerifyFile must notice the change.
            bytes[bytes.Length - 200] ^= 0xFF;
            File.WriteAllBytes(path, bytes);
            Assert.False(PublicMethod.VerifyFile(path));

            // A five-byte file is cut short. LoadFileBytes must throw exactly Exception, because
            // Assert.Throws matches the exact type and not a subclass, and the message must carry
            // the damaged-file text.
            File.WriteAllBytes(path, new byte[] { 1, 0, 0, 0, 0 });
            Exception cut = Assert.Throws<Exception>(() => PublicMethod.LoadFileBytes(path));
            Assert.Contains("文件已损坏", cut.Message);
            File.Delete(path);
        }
    }
}
