/*
 * Checks the stateless helpers of PublicMethod against fixed inputs and expected outputs:
 * character and mail-address checks, URL and tag extraction, BCD conversion, serialization,
 * copying to unmanaged memory and array comparison. PublicSearcherDataTests only looks up fixed
 * entries in the static maps of PublicSearcherData.
 */
using System;
using System.Collections.Generic;
using PublicInterface;
using Xunit;

namespace PublicInterface.Tests
{
    public class PublicMethodTests
    {
        [Fact]
        public void InputChecksFindInvalidCharactersAndMailParts()
        {
            // These checks return true when a character is invalid. A space is refused by all
            // three; '.' and '_' pass in an account name; '#' is refused in a mail address but
            // allowed in a password.
            Assert.True(PublicMethod.CheckAccountInvalidChar("bad name"));
            Assert.False(PublicMethod.CheckAccountInvalidChar("good_name.1"));
            Assert.True(PublicMethod.CheckEmailInvalidChar("a#b@example.com"));
            Assert.False(PublicMethod.CheckEmailInvalidChar("a.b@example.com"));
            Assert.True(PublicMethod.CheckPasswordInvalidChar("pass word"));
            Assert.False(PublicMethod.CheckPasswordInvalidChar("p@ss#word!"));

            // The cases rejected below are an empty part before '@', a domain with no dot, and a
            // domain that ends in a dot.
            Assert.True(PublicMethod.CheckMailString("a@b.cn"));
            Assert.False(PublicMethod.CheckMailString("@b.cn"));
            Assert.False(PublicMethod.CheckMailString("ab.cd@ef"));
            Assert.False(PublicMethod.CheckMailString("a@bc."));

            Assert.Equal("example.com", PublicMethod.GetMailDomain("user@example.com"));
            // Nothing after '@' gives null, not an empty string.
            Assert.Null(PublicMethod.GetMailDomain("user@"));
            // The URL is found inside the surrounding text and cut after the first '/' that
            // follows the host. Without a path the whole URL is kept, and text with no URL comes
            // back unchanged.
            Assert.Equal("http://www.example.com/", PublicMethod.GetTopDomain("see http://www.example.com/a/b.html"));
            Assert.Equal("https://example.com", PublicMethod.GetTopDomain("https://example.com"));
            Assert.Equal("no url", PublicMethod.GetTopDomain("no url"));
            // Every tag is removed, the empty pair included, which leaves two spaces between "and"
            // and "text". A '<' with no closing '>' stays in the text.
            Assert.Equal("bold and  text <", PublicMethod.RemoveHtmlTag("<b>bold</b> and <i></i> text <"));
        }

        [Fact]
        public void BcdRoundTripsAndRejectsOutOfRange()
        {
            // BCD keeps the tens digit in the high nibble and the ones digit in the low nibble, so
            // 59 becomes 0x59.
            Assert.Equal(0x59, PublicMethod.IntToBcd(59));
            Assert.Equal(59, PublicMethod.BcdToInt(0x59));
            // Only two decimal digits fit, so 100 is rejected. On the way back, a nibble above 9
            // in either half is rejected, as 0xB1, 0xA1 and 0x1A show.
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.IntToBcd(100));
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.BcdToInt(0xB1));
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.BcdToInt(0xA1));
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.BcdToInt(0x1A));
        }

        [Fact]
        public void SerializeThenDeserializeGivesTheObjectBack()
        {
            List<string> list = new List<string> { "甲", "b" };
            byte[] data = PublicMethod.Serialize(list);

            Assert.Equal(list, (List<string>)PublicMethod.Deserialize(data));
            // Bytes that are not a serialized object give null instead of an exception.
            Assert.Null(PublicMethod.Deserialize(new byte[] { 1, 2, 3 }));
        }

        [Fact]
        public void ArraysCopyThroughIntPtrAndCompare()
        {
            byte[] data = { 1, 2, 3, 4, 5 };
            // Copies the 3 bytes from index 1 into unmanaged memory. The caller owns the block,
            // and this test frees it with Marshal.FreeHGlobal.
            IntPtr ptr = PublicMethod.CopyArrayToIntPtr(data, 1, 3);
            byte[] back = PublicMethod.CopyIntPtrToArray(ptr, 3);
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            Assert.Equal(new byte[] { 2, 3, 4 }, back);
            Assert.True(PublicMethod.ArrayCompare(data, 1, back, 0, 3, (x, y) => x == y));
            // From offset 0 the run is 1,2,3 against 2,3,4, so the comparison fails.
            Assert.False(PublicMethod.ArrayCompare(data, 0, back, 0, 3, (x, y) => x == y));
            // Offset 0 with count 6 runs past the end of the 5-byte array, so the call must throw.
            Assert.Throws<ArgumentOutOfRangeException>(() => PublicMethod.CopyArrayToIntPtr(data, 0, 6));
        }
    }

    public class PublicSearcherDataTests
    {
        [Fact]
        public void MapsHoldTheCodesAndNames()
        {
            Assert.Equal("zh-CN", PublicSearcherData.LanguageMap[Language.CN]);
            Assert.Equal("en", PublicSearcherData.LanguageMap[Language.EN]);
            Assert.Equal("CN", PublicSearcherData.CountryCodeMap[Country.China]);
            Assert.Equal("GB", PublicSearcherData.CountryCodeMap[Country.United_Kingdom]);
            // Country.All maps to a three-character string, unlike the two-letter codes of single
            // countries.
            Assert.Equal(3, PublicSearcherData.CountryCodeMap[Country.All].Length);
            Assert.Equal("美国", PublicSearcherData.CountryNameMap[Country.United_States]);
            Assert.Equal("萨摩亚", PublicSearcherData.CountryNameMap[Country.Samoa]);
            Assert.Equal("Baidu", PublicSearcherData.SearcherNameMap[Searcher.Baidu]);
        }
    }
}
