using System;
using System.Data;
using DAL;
using Extensions;
using MyDashBoardNS;
using Xunit;

namespace Dashboard.Tests
{
    public class RuleTests
    {
        [Fact]
        public void ToSQLString_QuotesTextAndGivesNullForNull()
        {
            // Single quotes are doubled and an N prefix is added. Null gives the unquoted keyword
            // NULL.
            Assert.Equal("N'O''Brien''s'", "O'Brien's".ToSQLString());
            Assert.Equal("NULL", ((string)null).ToSQLString());
        }

        [Fact]
        public void Decrypt_UndoesEncryptAndKeepsPlainText()
        {
            string secret = "my bank pin: 4321".Encrypt();
            Assert.NotEqual("my bank pin: 4321", secret);
            Assert.Equal("my bank pin: 4321", secret.Decrypt());
            // Text that is not ciphertext comes back unchanged, even a valid Base64 string.
            Assert.Equal("plain content", "plain content".Decrypt());
            Assert.Equal("QUJDREVGR0hJSktMTU5PUFFSU1RVVldYWVphYmNkZWY=", "QUJDREVGR0hJSktMTU5PUFFSU1RVVldYWVphYmNkZWY=".Decrypt());
        }

        [Fact]
        public void Conversions_FallBackForMissingOrBadValues()
        {
            // Bad or DBNull input falls back to DateTime.MinValue, 0, false or "" instead of
            // throwing.
            Assert.Equal(DateTime.MinValue, "not a date".ToDateTime());
            Assert.Equal(DateTime.MinValue, DBNull.Value.ToDateTime());
            Assert.Equal(new DateTime(2026, 3, 9), ((DateTime?)new DateTime(2026, 3, 9)).ToDateTime());
            Assert.Equal(0, "abc".ToInt());
            Assert.True(((bool?)true).ToBool());
            Assert.True(1.ToBool());
            Assert.False(DBNull.Value.ToBool());
            Assert.False(DBNull.Value.IsNotNullAndEmpty());
            Assert.Equal("", DBNull.Value.ToStringFromObject());
        }

        [Fact]
        public void IsInArray_MatchesExactText()
        {
            Assert.True("completed".IsInArray("Pending", "completed"));
            // The match is case-sensitive, and a null element never matches.
            Assert.False("Completed".IsInArray("completed"));
            Assert.False("secret".IsInArray((string)null));
        }

        [Fact]
        public void OldPwd_DecryptsTheStoredPassword()
        {
            // The setter decrypts ciphertext and keeps plain text as it is.
            UserInfo.OldPwd = "secret1".Encrypt();
            Assert.Equal("secret1", UserInfo.OldPwd);
            UserInfo.OldPwd = "secret2";
            Assert.Equal("secret2", UserInfo.OldPwd);
        }
    }

    public class DacTests : StandInTest
    {
        [Fact]
        public void Select_OfBadSqlFailsAndKeepsTheLastView()
        {
            var dac = new DAC();
            Assert.True(dac.Save("insert into Settings([Column],[Value]) values ('YourName','Asha')"), dac.ErrorMsg);
            Assert.True(dac.Select("select [Column],[Value] from Settings"), dac.ErrorMsg);
            // The connection must be closed again after Select returns.
            Assert.Equal(ConnectionState.Closed, dac._dbConnection.State);
            var view = dac.dvData;

            // A failed Select leaves dvData as the same earlier view and puts the server's error,
            // which names the table, in ErrorMsg.
            Assert.False(dac.Select("select * from NoSuchTable"));
            Assert.Contains("NoSuchTable", dac.ErrorMsg);
            Assert.Same(view, dac.dvData);
        }
    }
}
