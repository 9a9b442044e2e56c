namespace EvvaVik.ZalriNia.Framework.Security
{
    #region Using Directives

    using System;
    using System.Security.Cryptography;
    using System.Text;
    using System.Web.Configuration;
    using System.Web.Security;
    using EvvaVik.ZalriNia.Framework.Text;
    using EvvaVik.ZalriNia.Framework.Web.Properties;

    #endregion

    /// <summary>
    /// Hashing and password encoding helpers of the web library.
    /// </summary>
    public static class SecurityUtility
    {
        #region Private Fields

        /// <summary>
        /// Marks a hashed password: the prefix is followed by the hash algorithm name, the salt and
        /// the hash, separated by '$', e.g. "{Hashed}HMACSHA256$salt$hash" (both in Base64).
        /// </summary>
        private const String HashedPrefix = "{Hashed}";

        /// <summary>
        /// Marks an encrypted password: the prefix is followed by the machine key protected bytes
        /// in Base64. A password without either prefix is a clear password.
        /// </summary>
        private const String EncryptedPrefix = "{Encrypted}";

        private const Int32 SaltSize = 16;

        private static readonly String ProtectPurpose = typeof(SecurityUtility).FullName;

        #endregion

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

        /// <summary>
        /// Encodes a password in the given format: a clear password is returned as it is, a hashed
        /// one is salted and hashed with the machine key's validation algorithm, an encrypted one
        /// is protected with the machine key.
        /// </summary>
        public static String EncodePassword(String password, MembershipPasswordFormat format)
        {
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            switch (format)
            {
                case MembershipPasswordFormat.Hashed:
                    String algorithmName = GetHashAlgorithmName();
                    Byte[] salt = new Byte[SaltSize];
                    using (RandomNumberGenerator random = RandomNumberGenerator.Create())
                    {
                        random.GetBytes(salt);
                    }
                    return HashedPrefix + algorithmName + "$" + Convert.ToBase64String(salt) + "$" + Convert.ToBase64String(HashPassword(password, salt, algorithmName));
                case MembershipPasswordFormat.Encrypted:
                    return EncryptedPrefix + Convert.ToBase64String(MachineKey.Protect(Encoding.UTF8.GetBytes(password), ProtectPurpose));
                default:
                    return password;
            }
        }

        /// <summary>
        /// Decodes an encoded password: an encrypted password is unprotected with the machine key,
        /// a clear one is returned as it is. A hashed password cannot be decoded.
        /// </summary>
        public static String DecodePassword(String encodedPassword)
        {
            if (encodedPassword == null)
            {
                throw new ArgumentNullException("encodedPassword");
            }

            if (encodedPassword.StartsWith(HashedPrefix, StringComparison.Ordinal))
            {
                throw new NotSupportedException(Resources.NotSupported_SecurityUtility_CannotDecodeHashedPassword);
            }
            if (encodedPassword.StartsWith(EncryptedPrefix, StringComparison.Ordinal))
            {
                return Encoding.UTF8.GetString(MachineKey.Unprotect(Convert.FromBase64String(encodedPassword.Substring(EncryptedPrefix.Length)), ProtectPurpose));
            }
            return encodedPassword;
        }

        /// <summary>
        /// Compares a raw password with an encoded password of any format: a hashed password is
        /// compared by hashing the raw password with the stored algorithm and salt.
        /// </summary>
        public static Boolean ComparePassword(String rawPassword, String encodedPassword)
        {
            if (rawPassword == null)
            {
                throw new ArgumentNullException("rawPassword");
            }
            if (encodedPassword == null)
            {
                throw new ArgumentNullException("encodedPassword");
            }

            if (encodedPassword.StartsWith(HashedPrefix, StringComparison.Ordinal))
            {
                String[] parts = encodedPassword.Substring(HashedPrefix.Length).Split('$');
                return parts.Length == 3 && parts[2] == Convert.ToBase64String(HashPassword(rawPassword, Convert.FromBase64String(parts[1]), parts[0]));
            }
            return String.Equals(rawPassword, DecodePassword(encodedPassword), StringComparison.Ordinal);
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// The machine key's validation algorithm; the validation values that name an encryption
        /// algorithm (3DES, AES) hash with SHA1.
        /// </summary>
        private static String GetHashAlgorithmName()
        {
            MachineKeySection section = (MachineKeySection)WebConfigurationManager.GetSection("system.web/machineKey");
            String name = section.ValidationAlgorithm;
            return CryptoConfig.CreateFromName(name) is HashAlgorithm ? name : "SHA1";
        }

        /// <summary>
        /// A keyed algorithm (HMAC) takes the salt as its key; any other hashes the salt followed
        /// by the password.
        /// </summary>
        private static Byte[] HashPassword(String password, Byte[] salt, String algorithmName)
        {
            Byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
            using (HashAlgorithm algorithm = HashAlgorithm.Create(algorithmName))
            {
                KeyedHashAlgorithm keyedAlgorithm = algorithm as KeyedHashAlgorithm;
                if (keyedAlgorithm != null)
                {
                    keyedAlgorithm.Key = salt;
                    return keyedAlgorithm.ComputeHash(passwordBytes);
                }
                Byte[] data = new Byte[salt.Length + passwordBytes.Length];
                Buffer.BlockCopy(salt, 0, data, 0, salt.Length);
                Buffer.BlockCopy(passwordBytes, 0, data, salt.Length, passwordBytes.Length);
                return algorithm.ComputeHash(data);
            }
        }

        #endregion
    }
}

