/*
 * Drives the running service's card commands over the WebSocket with Client.Ask and checks the
 * replies: code 0 on success, code 1 with errmsg on a refusal, and Data holding cardStr1 to
 * cardStr3 after a Read. All test classes of the service collection share one service and one
 * simulated card file, and reader types 1, 3, 4 and 6 reach the same card. The tests that compare
 * data therefore keep to their own sector or track and write before they read.
 */
using System;
using Xunit;

namespace LocalService.Tests
{
    /// <summary>
    /// Read, Write, Sendout and Clear over the WebSocket, on the readers and the simulated card.
    /// </summary>
    [Collection("service")]
    public class CardTests
    {
        [Theory]
        [InlineData("5", 1)]
        [InlineData("6", 2)]
        [InlineData("2", 5)]
        public void Write_then_Read_gives_the_three_strings_back(string deviceType, int sector)
        {
            // cardStr1 has exactly 16 characters, the size of one block of the test card, so it
            // fills a block.
            var written = Client.Ask("Write", Client.Card(deviceType, sector, cardStr1: "a whole block 16", cardStr2: "beta two", cardStr3: "gamma"));
            var read = Client.Ask("Read", Client.Card(deviceType, sector));

            Assert.Equal(0, (int)written["code"]);
            Assert.Equal(0, (int)read["code"]);
            Assert.Equal("a whole block 16", (string)read["Data"]["cardStr1"]);
            Assert.Equal("beta two", (string)read["Data"]["cardStr2"]);
            Assert.Equal("gamma", (string)read["Data"]["cardStr3"]);
        }

        [Theory]
        [InlineData("1")]
        [InlineData("3")]
        [InlineData("4")]
        public void A_card_written_through_type_6_reads_back_through_another_reader(string deviceType)
        {
            // Only type 6 writes sector 6, and reading through types 1, 3 and 4 shows that they
            // see the same card. cardStr2 is written empty and is not checked.
            Client.Ask("Write", Client.Card("6", 6, cardStr1: "for type " + deviceType, cardStr2: "", cardStr3: "end"));
            var read = Client.Ask("Read", Client.Card(deviceType, 6));

            Assert.Equal(0, (int)read["code"]);
            Assert.Equal("for type " + deviceType, (string)read["Data"]["cardStr1"]);
            Assert.Equal("end", (string)read["Data"]["cardStr3"]);
        }

        [Fact]
        public void Write_then_Read_on_the_magnetic_reader_gives_the_track_back()
        {
            // Type 7 takes no CardPassword, so password is null. The sector argument goes out as
            // CardArea and picks track 2, and the whole track text comes back in cardStr1.
            var written = Client.Ask("Write", Client.Card("7", 2, password: null, cardStr1: "track two;1234"));
            var read = Client.Ask("Read", Client.Card("7", 2, password: null));

            Assert.Equal(0, (int)written["code"]);
            Assert.Equal(0, (int)read["code"]);
            Assert.Equal("track two;1234", (string)read["Data"]["cardStr1"]);
            Assert.Equal("", (string)read["Data"]["cardStr2"]);
        }

        [Theory]
        [InlineData("5", 3)]
        [InlineData("6", 4)]
        public void Clear_empties_the_three_blocks(string deviceType, int sector)
        {
            // Non-empty strings go in first, so the empty strings read afterwards can only come
            // from Clear.
            Client.Ask("Write", Client.Card(deviceType, sector, cardStr1: "one", cardStr2: "two", cardStr3: "three"));
            var cleared = Client.Ask("Clear", Client.Card(deviceType, sector));
            var read = Client.Ask("Read", Client.Card(deviceType, sector));

            Assert.Equal(0, (int)cleared["code"]);
            Assert.Equal("", (string)read["Data"]["cardStr1"]);
            Assert.Equal("", (string)read["Data"]["cardStr2"]);
            Assert.Equal("", (string)read["Data"]["cardStr3"]);
        }

        [Fact]
        public void Sendout_works_on_the_magnetic_reader_and_is_refused_by_an_M1_reader()
        {
            var magnetic = Client.Ask("Sendout", Client.Card("7", 1, password: null));
            var m1 = Client.Ask("Sendout", Client.Card("5", 1));

            Assert.Equal(0, (int)magnetic["code"]);
            Assert.Equal(1, (int)m1["code"]);
            // The refusal is compared with the message of a new NotSupportedException rather than
            // with fixed text, because that message comes from the runtime.
            Assert.Equal(new NotSupportedException().Message, (string)m1["errmsg"]);
        }

        [Theory]
        [InlineData("6", 0, "ffffffffffff", "0", "扇区必须是[1~15]之间的数字")]
        [InlineData("8", 1, "ffffffffffff", "0", "未支持的设备类型标识")]
        [InlineData("6", 1, "", "0", "密码参数不能为空")]
        [InlineData("6", 1, "ffffffffffff", "5", "错误的端口设置（0~4）")]
        public void CheckRequest_refuses_a_bad_request(string deviceType, int sector, string password, string port, string message)
        {
            var reply = Client.Ask("Read", Client.Card(deviceType, sector, password, port));

            Assert.Equal(1, (int)reply["code"]);
            Assert.Equal(message, (string)reply["errmsg"]);
        }

        [Theory]
        [InlineData("Read", "6", "ffffffffffff", "IC卡密码错误!")]
        [InlineData("Read", "6", ServiceFixture.LockedKey, null)]
        [InlineData("Read", "5", "ffffffffffff", "IC卡密码校验错误!异常状态：1")]
        [InlineData("Write", "5", "ffffffffffff", "IC卡密码校验错误!异常状态：1")]
        [InlineData("Read", "5", "zzzzzz", "读卡密码不符合规则，密码必须在0 ~ 9, a ~ f范围内。")]
        public void A_sector_with_its_own_key_opens_only_with_that_CardPassword(string type, string deviceType, string password, string message)
        {
            // In the test card only sector 15 has a key A other than FFFFFFFFFFFF. Types 6 and 5
            // word a wrong key differently, and a password that is not hex digits gets its own
            // message. The read with LockedKey checks that the sector still opens after each
            // attempt.
            var reply = Client.Ask(type, Client.Card(deviceType, ServiceFixture.LockedSector, password));
            var after = Client.Ask("Read", Client.Card(deviceType, ServiceFixture.LockedSector, ServiceFixture.LockedKey));

            // Code is 0 exactly in the case with no expected message, the one that uses LockedKey
            // itself.
            Assert.Equal(message == null ? 0 : 1, (int)reply["code"]);
            Assert.Equal(message, (string)reply["errmsg"]);
            Assert.Equal(0, (int)after["code"]);
        }

        [Fact]
        public void A_sector_with_the_default_key_opens_whatever_the_CardPassword()
        {
            // Sector 9 keeps the default key, and the read succeeds with a CardPassword that is
            // not that key.
            var reply = Client.Ask("Read", Client.Card("6", 9, "000000000000"));

            Assert.Equal(0, (int)reply["code"]);
        }

        [Theory]
        [InlineData("4", 1, "串口错误")]
        [InlineData("0", 4, "读卡失败,错误的调用参数")]
        public void The_magnetic_reader_refuses_port_4_and_a_track_past_3(string port, int track, string message)
        {
            // For type 7, port 4 fails at the port even though CheckRequest accepts 0 to 4, and
            // track 4 is refused as past the three tracks.
            var reply = Client.Ask("Read", Client.Card("7", track, password: null, port: port));

            Assert.Equal(1, (int)reply["code"]);
            Assert.Equal(message, (string)reply["errmsg"]);
        }
    }
}
