namespace EvvaVik.ZalriNia.Framework.Security
{
    #region Using Directives

    using System;
    using System.Security.Cryptography;
    using System.Text;
    using EvvaVik.ZalriNia.Framework.Text;

    #endregion

    /// <summary>
    /// Hashing helpers of the web library.
    /// </summary>
    public static class SecurityUtility
    {
        #region Public Methods

        /// <summary>
        /// Returns the SHA-1 hash of the UTF-8 bytes of the text as hexadecimal digits, so equal
        /// texts always give equal values.
        /// </summary>
        public static String HashData(String data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }

            using (SHA1 algorithm = SHA1.Create())
            {
                return TextUtility.ConvertToHexString(algorithm.ComputeHash(Encoding.UTF8.GetBytes(data)));
            }
        }

        #endregion
    }
}
