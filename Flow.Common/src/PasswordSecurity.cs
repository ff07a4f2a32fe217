using System;
using System.Security.Cryptography;
using System.Web;
using System.Linq;
using System.Collections.Generic;
using System.Text;

namespace Flow.Common
{
    /// <summary>
    /// Salted PBKDF2-SHA1 password hashes, stored as "version;iterations;salt;hash".
    /// </summary>
    public class PasswordSecurity
    {
        /// <summary>
        /// Size of salt.
        /// </summary>
        public const int SaltByteSize = 16;

        /// <summary>
        /// Size of hash.
        /// </summary>
        public const int HashByteSize = 20;

        /// <summary>
        /// The 802.11 Password standard suggests 4096
        /// PBKDF2 = Password Based Key Derivation Function v.2
        /// </summary>
        public const int Pbkdf2Iterations = 10000;

        /// <summary>
        /// Positions of the fields in the stored string, in the order "V01;iterations;salt;hash".
        /// </summary>
        public const int VersionIndex = 0;

        /// <summary>
        /// The numbers of iterations used during password hashing stored in header
        /// </summary>
        public const int IterationIndex = 1;

        /// <summary>
        /// The saved salt string in header
        /// </summary>
        public const int SaltIndex = 2;

        /// <summary>
        /// The user saved password hash string in header
        /// </summary>
        public const int Pbkdf2Index = 3;

        /// <summary>
        /// Matches the version prefix, e.g. "V01;".
        /// </summary>
        public static string VersionPattern = @"^V\d\d" + delimiter;
        const char delimiter = ';';

        /// <summary>
        /// Creates a password hash and it's header information. Splits into this format using a delimiter
        /// VERSION ; ITERATION ; SALT ; USER PASS 
        /// Example: V01;10000;XoxvsBgk0Xsyzc9wYyWaMA==;mc5rHJRqjC7gkado2Ruioprb2wM=
        /// </summary>
        /// <param name="password"></param>
        /// <returns></returns>
        public static string HashPassword(string password)
        {
            byte[] salt = new byte[SaltByteSize];
            using (RNGCryptoServiceProvider csp = new RNGCryptoServiceProvider())
            {
                csp.GetBytes(salt);
            }
            {
                var hash = PBKDF2(password, salt, Pbkdf2Iterations, HashByteSize);

                // The iteration count is stored with the hash, so changing Pbkdf2Iterations later
                // leaves existing hashes valid.
                return "V01" + delimiter + Pbkdf2Iterations + delimiter +
                    Convert.ToBase64String(salt) + delimiter + Convert.ToBase64String(hash);
            }
        }

        /// <summary>
        /// Validates user's password by comparing with the existing user password
        /// </summary>
        /// <param name="password">The user password requiring validation</param>
        /// <param name="correctHash">The delimited password header stored in database</param>
        /// <returns></returns>
        public static bool ValidatePassword(string password, string correctHash)
        {
            bool ret = false;

            // Extract the parameters from the hash
            char[] delimiter = { ';' };
            // A stored value with fewer than four fields throws IndexOutOfRangeException; a bad
            // number or bad base64 throws FormatException.
            string[] split = correctHash.Split(delimiter);

            // Drops the leading 'V', so "V01" gives version 1.
            int version = int.Parse(split[VersionIndex].Substring(1));
            int iterations = int.Parse(split[IterationIndex]);

            byte[] salt = Convert.FromBase64String(split[SaltIndex]);
            byte[] hash = Convert.FromBase64String(split[Pbkdf2Index]);

            // Unknown versions return false.
            if (version == 1)
            {
                var testHash = PBKDF2(password, salt, iterations, hash.Length);
                ret = SlowEquals(hash, testHash);
            }

            return ret;
        }

        /// <summary>
        /// Compares every byte without stopping early, so the time taken does not depend on where
        /// the first difference is. A difference in length alone also makes the result false.
        /// </summary>
        private static bool SlowEquals(IList<byte> a, IList<byte> b)
        {
            uint diff = (uint)a.Count ^ (uint)b.Count;
            for (int i = 0; i < a.Count && i < b.Count; i++)
                diff |= (uint)a[i] ^ (uint)b[i];
            return diff == 0;
        }

        /// <summary>
        /// Computes the PBKDF2-SHA1 hash of a password.
        /// </summary>
        /// <param name="password">Password to be used in computing the hash.</param>
        /// <param name="salt">The salt</param>
        /// <param name="iterations">The number of iterations.</param>
        /// <param name="outputBytes">The length of the hash to generate, in bytes.</param>
        private static byte[] PBKDF2(string password, byte[] salt, int iterations, int outputBytes)
        {
            using (var pbkdf2 = new Rfc2898DeriveBytes(password, salt))
            {
                pbkdf2.IterationCount = iterations;
                return pbkdf2.GetBytes(outputBytes);
            }
        }
    }
}
