/*
 * Turns a password into uppercase hex of its Blowfish-encrypted UTF-8 bytes, and back again,
 * through one shared instance. Both directions go through Run, which builds a fresh padded cipher
 * with the same static key on each call, so no cipher state carries over between calls.
 */
using System;
using System.Text;
using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;

namespace ZENLELIX.Tools
{
    /// <summary>
    /// Encrypts passwords with Blowfish (ECB, PKCS7 padding) over UTF-8 text; the encrypted text is
    /// uppercase hex, and either case of hex is read back.
    /// </summary>
    public class BlowFish
    {
        static readonly byte[] Key = Encoding.ASCII.GetBytes("ZENLELIX.Tools.BlowFish");

        static readonly BlowFish instance = new BlowFish();

        public static BlowFish Instance
        {
            get { return instance; }
        }

        public string EncryptPassword(string password)
        {
            byte[] data = Run(true, Encoding.UTF8.GetBytes(password));
            var sb = new StringBuilder(data.Length * 2);
            foreach (byte b in data)
                sb.Append(b.ToString("X2"));
            return sb.ToString();
        }

        public string DecryptPassword(string encrypted)
        {
            if (string.IsNullOrEmpty(encrypted))
                return "";
            // Two hex digits make one byte, so "0A1B" gives {0x0A, 0x1B}. An odd trailing digit is
            // dropped, and a non-hex pair makes Convert.ToByte throw.
            byte[] data = new byte[encrypted.Length / 2];
            for (int i = 0; i < data.Length; i++)
                data[i] = Convert.ToByte(encrypted.Substring(i * 2, 2), 16);
            return Encoding.UTF8.GetString(Run(false, data));
        }

        static byte[] Run(bool encrypt, byte[] input)
        {
            // PKCS7 pads up to Blowfish's 8-byte block, so 5 input bytes encrypt to 8 and an
            // 8-byte input encrypts to 16; DoFinal strips the padding again when decrypting.
            var cipher = new PaddedBufferedBlockCipher(new BlowfishEngine(), new Pkcs7Padding());
            cipher.Init(encrypt, new KeyParameter(Key));
            return cipher.DoFinal(input);
        }
    }
}
