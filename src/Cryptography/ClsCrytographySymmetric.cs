namespace Node.DEAdapter.Cryptography
{
	using System;
	using System.IO;
	using System.Text;
	using System.Security.Cryptography;

	/// <summary> 
	///		Symmetric encryption and decryption of strings.
	/// </summary> 
	public class ClsCrytographySymmetric
	{
        /// <summary>
        /// Key and IV on this instance are overwritten on every Encrypting and Decrypting call, so
        /// one instance must not run two calls at once.
        /// </summary>
        private SymmetricAlgorithm mobjCryptoService;
        private string eftKey = "<secret-key>";

        /// <summary>
        /// Null Constructor
        /// </summary>
        public ClsCrytographySymmetric()
        {
            // Initialize to Rijndael
            this.mobjCryptoService = new RijndaelManaged();
        }

        /// <summary>
        /// Define by self-mode
        /// </summary>
        /// <param name="ServiceProvider">System.Security.Cryptography.SymmetricAlgorithm</param>
        public ClsCrytographySymmetric(SymmetricAlgorithm ServiceProvider)
        {
            // The given algorithm is used as is; its own Key and IV are replaced on the first
            // call.
            mobjCryptoService = ServiceProvider;
        }

        #region Public Methods

        /// <summary>
        /// Builds a new encryption/decryption Public
        /// </summary>
        /// <param name="NetSelected">SymmProvEnum</param>
        public ClsCrytographySymmetric(SymmProvEnum NetSelected)
        {
            // Only the three enum values set an algorithm; any other value leaves
            // mobjCryptoService null, and a later call then throws.
            switch (NetSelected)
            {
                case SymmProvEnum.DES:
                    mobjCryptoService = new DESCryptoServiceProvider();
                    break;
                case SymmProvEnum.RC2:
                    mobjCryptoService = new RC2CryptoServiceProvider();
                    break;
                case SymmProvEnum.Rijndael:
                    mobjCryptoService = new RijndaelManaged();
                    break;
            }
        }

        /// <summary>
        /// Takes a string and encrypts it
        /// </summary>
        /// <param name="Source">Source String</param>
        /// <returns>Base-64 encoded string of encrypted data</returns>
        public string Encrypting(string Source)
        {
            // Uses the class's own key field, so the result decrypts only through
            // Decrypting(string) or with that same key.
            return (Encrypting(Source, eftKey));
        }

        #endregion Public Methods

        #region Protected Methods

        /// <summary>
        /// Takes a string and encrypts it
        /// </summary>
        /// <param name="Source">Source String</param>
        /// <param name="Key">Key</param>
        /// <returns>Base-64 encoded string of encrypted data</returns>
        protected string Encrypting(string Source, string Key)
        {
            // Null or empty input returns an empty string instead of throwing, and Decrypting does
            // the same, so an empty result can mean either case.
            if (Source == null || Key == null
                || Source.Length == 0 || Key.Length == 0)
                return "";

            byte[] buffer = Encoding.UTF8.GetBytes(Source);

            MemoryStream stream = new MemoryStream();
            //CryptoStream can't be read or seek while write,so we add memorystream between them.
            byte[] bKey = GetLegalKey(Key);
            mobjCryptoService.Key = bKey;
            mobjCryptoService.IV = GetLegalIV(bKey);
            ICryptoTransform encryptor = mobjCryptoService.CreateEncryptor();
            CryptoStream cs = new CryptoStream(stream, encryptor, CryptoStreamMode.Write);
            cs.Write(buffer, 0, buffer.Length);
            // Writes the padded last block; without this the trailing bytes would be missing from
            // the stream.
            cs.FlushFinalBlock();

            // GetBuffer returns the whole backing array, which may be longer than the data, so
            // only stream.Length bytes are encoded.
            byte[] res = stream.GetBuffer();

            int i = (int)stream.Length;
            //Return Base-64 representation of bytes
            return Convert.ToBase64String(res, 0, i);
        }

        /// <summary>
        /// Takes a Base-64 string and decrypts it
        /// </summary>
        /// <param name="Source">Base-64 encoded string of encrypted data</param>
        /// <returns>Clear text</returns>
        public string Decrypting(string Source)
        {
            return (Decrypting(Source, eftKey));
        }

        /// <summary>
        /// Takes a Base-64 string and decrypts it
        /// </summary>
        /// <param name="Source">Base-64 encoded string of encrypted data</param>
        /// <param name="Key">Key</param>
        /// <returns>Clear text</returns>
        protected string Decrypting(string Source, string Key)
        {
            if (Source == null || Key == null
                || Source.Length == 0 || Key.Length == 0)
                return "";
            // Bytes to temp stream 
            byte[] buffer = Convert.FromBase64String(Source);
            // A Source that is not valid base-64 has already thrown FormatException in the
            // conversion above.
            MemoryStream stream = new MemoryStream(buffer, 0, buffer.Length);

            byte[] bKey = GetLegalKey(Key);
            mobjCryptoService.Key = bKey;
            mobjCryptoService.IV = GetLegalIV(bKey);
            ICryptoTransform encryptor = mobjCryptoService.CreateDecryptor();
            // Decryption happens as the reader pulls bytes; a wrong key usually surfaces as a
            // CryptographicException on padding.
            CryptoStream decStream = new CryptoStream(stream, encryptor, CryptoStreamMode.Read);

            // Decrypted result
            StreamReader sr = new StreamReader(decStream);

            // StreamReader defaults to UTF-8, matching the encoding Encrypting used for the plain
            // text.
            return sr.ReadToEnd();
        }

        #endregion Protected Methods

        /// <summary>
        /// Legalize the Key
        /// </summary>
        /// <param name="Key">String</param>
        /// <returns>Byte array</returns>
        private byte[] GetLegalKey(string Key)
        {
            string sTemp;
            // Length of array
            if (mobjCryptoService.LegalKeySizes.Length > 0)
            {
                // For Rijndael (128 to 256 bits, step 64), a 20-character key is 160 bits, so the
                // size goes 128 to 192 and the key is padded to 24 characters; a 40-character key
                // stops at 256 and is cut to 32. DES has one size, so the loop never runs.
                int keySize = mobjCryptoService.LegalKeySizes[0].MinSize;
                // The size grows by the legal step up to the largest legal size, where a longer
                // key is cut.
                while (Key.Length * 8 > keySize && keySize < mobjCryptoService.LegalKeySizes[0].MaxSize)
                {
                    keySize += mobjCryptoService.LegalKeySizes[0].SkipSize;
                }
                sTemp = Key.PadRight(keySize / 8, ' ').Substring(0, keySize / 8);
            }
            else
                sTemp = Key;

            // ASCII gives one byte per character, so the byte length matches keySize / 8;
            // non-ASCII characters become '?'.
            return Encoding.ASCII.GetBytes(sTemp);
        }

        /// <summary>
        /// The IV is the start of the key, one block long
        /// </summary>
        /// <param name="bKey">legal key</param>
        /// <returns>Byte array</returns>
        private byte[] GetLegalIV(byte[] bKey)
        {
            // Rijndael's 128-bit block gives a 16-byte IV, and DES's 64-bit block gives 8 bytes.
            byte[] bIV = new byte[mobjCryptoService.BlockSize / 8];
            // If the key is shorter than a block, the rest of the IV stays zero.
            Array.Copy(bKey, bIV, Math.Min(bKey.Length, bIV.Length));
            return bIV;
        }

        /// <summary>
        /// This enumerator defines the available Symmetric providers
        /// </summary>
        public enum SymmProvEnum : int
        {
            /// <summary> DES Crypto Provider </summary>
            DES			 = 0,
            /// <summary> RC2 Crypto Provider </summary>
            RC2			 = 1,
            /// <summary> Rijndael  Crypto Provider </summary>
            Rijndael	 = 2
        }
    }

}
