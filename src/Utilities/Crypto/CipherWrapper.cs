/*
 * Builds a new KeyedCipher from the key on every call and returns its APdxtBP1lD result for the
 * data.
 */
using pfyMHF9iLbEH9CfoZSS;

namespace Utilities.Crypto
{
    internal class CipherWrapper
    {
        public static byte[] ProcessWithKey(string key, byte[] data)
        {
            return new LicenseProviderType.KeyedCipher(key).APdxtBP1lD(data);
        }
    }
}
