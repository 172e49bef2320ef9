/*
 * Tests IDInterfaceInvoke.ReadCardId against a card record file. Each test writes card.bin with
 * PutCard and then checks either the Hashtable that comes back or the exception that is thrown.
 */
using System;
using System.Collections;
using System.IO;
using System.Text;
using Xunit;

namespace IdFenbeza.Tests
{
    // The stand-in reader sits on LPT1 and reads card.bin in the current directory; every test
    // shares that file, so they stay in this one class.
    public class ReadCardIdTests
    {
        readonly IDInterfaceInvoke reader = new IDInterfaceInvoke();

        // Writes the fields ReadCardId reads into a 192-byte base record, GB2312, padded with NUL bytes.
        static void PutCard(string sex, string birthday)
        {
            byte[] card = new byte[192];
            string[] fields = { "王小明", sex, "汉", birthday, "上海市黄浦区测试路8号", "123456199003150013" };
            // Start bytes of name, sex, nation, birthday, address and certificate number. The
            // GB2312 name takes 6 bytes and the birthday takes 44 to 51, so no field overlaps the
            // next one.
            int[] offsets = { 0, 31, 34, 44, 53, 124 };
            for (int i = 0; i < fields.Length; i++)
                Encoding.GetEncoding("gb2312").GetBytes(fields[i], 0, fields[i].Length, card, offsets[i]);
            File.WriteAllBytes("card.bin", card);
        }

        [Theory]
        [InlineData("男", 1)]
        [InlineData("女", 0)]
        public void ReadsTheCard(string sex, short expectedSex)
        {
            PutCard(sex, "19900315");

            Hashtable ht;
            Assert.Equal("Success", reader.ReadCardId("LPT1", out ht));
            Assert.Equal("王小明", ht["Name"]);
            Assert.Equal(expectedSex, ht["Sex"]);
            Assert.Equal("123456199003150013", ht["CertNo"]);
            Assert.Equal(new DateTime(1990, 3, 15), ht["Birthday"]);
            Assert.Equal("上海市黄浦区测试路8号", ht["Address"]);
            Assert.True(ht.ContainsKey("Photo"));
            Assert.Null(ht["Photo"]);
        }

        [Theory]
        [InlineData("LPT2", 192, "初始化失败")]
        [InlineData("LPT1", -1, "卡认证失败")]
        [InlineData("LPT1", 100, "读取身份证的基本信息失败")]
        public void ReaderFailureThrowsItsMessage(string port, int cardLength, string message)
        {
            PutCard("男", "19900315");
            // A value of -1 deletes the file. A length under 192 writes an all-zero short record.
            // 192 keeps the full card, so LPT2 fails only at initialisation.
            if (cardLength < 0)
                File.Delete("card.bin");
            else if (cardLength < 192)
                File.WriteAllBytes("card.bin", new byte[cardLength]);

            Hashtable ht;
            // Throws<Exception> needs exactly Exception, not a subclass.
            Assert.Equal(message, Assert.Throws<Exception>(() => reader.ReadCardId(port, out ht)).Message);
        }

        [Fact]
        public void ShortBirthdayThrows()
        {
            // Only four birthday digits are written, so bytes 48 to 51 stay zero.
            PutCard("男", "1990");

            Hashtable ht;
            Assert.Throws<Exception>(() => reader.ReadCardId("LPT1", out ht));
        }

        [Fact]
        public void PortThatIsNoLptPortThrows()
        {
            PutCard("男", "19900315");

            Hashtable ht;
            // ThrowsAny also accepts derived exceptions such as ArgumentException.
            Assert.ThrowsAny<Exception>(() => reader.ReadCardId("COM1", out ht));
        }
    }
}
