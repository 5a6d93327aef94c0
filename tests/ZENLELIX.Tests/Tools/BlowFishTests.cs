/*
 * Checks that EncryptPassword yields uppercase hex in whole 16-digit groups, at least one group
 * even for an empty password, and that DecryptPassword restores the password from either case.
 */
using Xunit;
using ZENLELIX.Tools;

namespace ZENLELIX.Tests.Tools
{
    public class BlowFishTests
    {
        [Theory]
        [InlineData("")]
        [InlineData("secret pässword")]
        public void EncryptedPassword_IsHexAndDecryptsInEitherCase(string password)
        {
            string encrypted = BlowFish.Instance.EncryptPassword(password);

            Assert.Matches("^([0-9A-F]{16})+$", encrypted);
            Assert.NotEqual(password, encrypted);
            Assert.Equal(password, BlowFish.Instance.DecryptPassword(encrypted));
            Assert.Equal(password, BlowFish.Instance.DecryptPassword(encrypted.ToLowerInvariant()));
        }
    }
}
