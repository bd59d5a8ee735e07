/*
 * Hashes text or bytes into a byte array and turns such arrays into lowercase hexadecimal text.
 * The string overloads first encode the text with the given Encoding or with UTF-8. They then hash
 * it with the given HashAlgorithm or, when none is given, with a new MD5 instance. EftToHexString
 * formats any of these results as text. The class holds no state, so one instance can serve any
 * number of calls.
 */
namespace Node.DEAdapter.Cryptography 
{
    using System;
    using System.Text;
    using System.Security.Cryptography;
    /// <summary>
    /// Summary description for ClsCryptography.
    /// </summary>
    public class ClsCryptography
    {
        public ClsCryptography()
        {
        }

        /// <summary>
        /// 使用指定的编码对象和散列方式相hashString进行散列，生成一个byte数组。
        /// </summary>
        /// <param name="hashString"></param>
        /// <param name="hasher"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public byte[] EftComputHash(String hashString, HashAlgorithm hasher,Encoding encoding)
        {            
            // The encoding changes the result: the same text hashed as UTF-8 and as UTF-16 gives
            // different bytes and so a different hash.
            return hasher.ComputeHash(encoding.GetBytes(hashString));
        }


        /// <summary>
        /// 使用指定的散列方式对bufferString进行散列，生成一个byte数组。
        /// </summary>
        /// <param name="bufferString"></param>
        /// <param name="hasher"></param>
        /// <param name="encoding"></param>
        /// <returns></returns>
        public byte[] EftComputHash(byte[] bufferString, HashAlgorithm hasher, Encoding encoding)
        {
            return hasher.ComputeHash(bufferString);
        }


        /// <summary>
        /// 使用UTF8编码和指定的散列方式相hashString进行散列，生成一个byte数组。
        /// </summary>
        /// <param name="hashString"></param>
        /// <param name="hasher"></param>
        /// <returns></returns>
        public byte[] EftComputHash(String hashString, HashAlgorithm hasher)
        {

            return hasher.ComputeHash(Encoding.UTF8.GetBytes(hashString));
        }


        /// <summary>
        /// 使用MD5散列方法生成一个散列值。
        /// </summary>
        /// <param name="hashString"></param>
        /// <returns></returns>
        public byte[] EftComputHash(String hashString)
        {
            // A fresh MD5 instance is created on each call, so separate calls share no hasher
            // state.
            HashAlgorithm hasher = MD5.Create();
            try
            {
                return hasher.ComputeHash(Encoding.UTF8.GetBytes(hashString));
            }
            finally
            {
                hasher = null;
            }
        }

        /// <summary>
        /// 使用指定编码类型在MD5散列方式下进行散列，生成一个byte数组。
        /// </summary>
        /// <param name="hashString"></param> 
        /// <param name="encoding"></param>
        /// <returns></returns>
        public byte[] EftComputHash(String hashString,Encoding encoding)
        {
            HashAlgorithm hasher = MD5.Create();
            try
            {
                return hasher.ComputeHash(encoding.GetBytes(hashString));
            }
            finally
            {
                hasher = null;
            }
        }

        /// <summary>
        /// 将每个byte转换成2位的16进制数，然后接起来构成一个新的string。
        /// </summary>
        /// <param name="byteArray"></param>
        /// <returns></returns>
        public String EftToHexString(byte[] byteArray)
        {
            String hashString = "" ;

            foreach (byte b in byteArray)
            {
                // "x2" pads every byte to two lowercase digits, so {0x0A, 0xFF} gives "0aff" and
                // the result is always twice the array length; an empty array gives "".
                hashString += String.Format("{0:x2}", b);
            }

            return hashString;
        }
    
    }
}
