/*
 * Checks that DecryptLogin undoes EncryptLogin for text with accented letters and symbols, and
 * that it throws FormatException for text that is not Base64.
 */
using System;
using RALBETO.Client.Common;
using Xunit;

namespace RALBETO.Tests.Common
{
    public class EncryptionTests
    {
        [Fact]
        public void EncryptLogin_RoundTripsThroughDecryptLogin()
        {
            const string login = "josé.pérez@school.example|pa$$wörd";

            var encrypted = Encryption.EncryptLogin(login);

            Assert.NotEqual(login, encrypted);
            Assert.Equal(login, Encryption.DecryptLogin(encrypted));
        }

        [Fact]
        public void DecryptLogin_ThrowsOnTextThatIsNotBase64()
        {
            Assert.Throws<FormatException>(() => Encryption.DecryptLogin("not base64 at all!"));
        }
    }
}
