/*
 * Generates random strings of uppercase letters and digits from a cryptographic random number
 * generator, 32 characters by default. Each character uses four fresh random bytes, read as an
 * unsigned integer and reduced modulo the alphabet size to pick an index.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace taldario.LicenseValidator.LicenseServerContact
{
    internal class Nonce : INonce
    {
        public string GenerateRandomString()
        {
            return GenerateRandomString(32);
        }

        public string GenerateRandomString(int length)
        {
            // The generator is disposed when the block ends; ToArray forces the lazy Select to run
            // before that happens.
            using (var random = RandomNumberGenerator.Create())
            {
                var characters = "ABCDEFGHIJKLMNOPQRSTUVWXYZ0123456789";

                return new string(
                    Enumerable.Repeat(characters, length)
                        .Select(s => s[NextIndex(random, s.Length)])
                        .ToArray());
            }
        }

        private static int NextIndex(RandomNumberGenerator random, int maxValue)
        {
            var buffer = new byte[4];
            random.GetBytes(buffer);
            // With 36 characters, a random value of 100 gives index 100 % 36 = 28, which is the
            // character '2'.
            return (int)(BitConverter.ToUInt32(buffer, 0) % (uint)maxValue);
        }
    }
}
