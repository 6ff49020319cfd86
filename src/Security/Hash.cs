using System.Text;

namespace CYBEZA.Security
{
    public class Hash
    {
        /// <summary>
        /// The PJW hash of the text, as used by the legacy password column.
        /// </summary>
        public static int HashPJW(string text)
        {
            uint hash = 0;
            foreach (char c in text)
            {
                hash = (hash << 4) + c;
                uint high = hash & 0xF0000000;
                if (high != 0)
                {
                    hash ^= high >> 24;
                    hash &= ~high;
                }
            }
            return (int)hash;
        }

        /// <summary>
        /// The SHA-1 of the UTF-8 bytes of the text as a lower-case hex string.
        /// </summary>
        public static string SHA1(string text)
        {
            StringBuilder result = new StringBuilder();
            using (System.Security.Cryptography.SHA1 sha1 = System.Security.Cryptography.SHA1.Create())
            {
                foreach (byte b in sha1.ComputeHash(Encoding.UTF8.GetBytes(text)))
                {
                    result.Append(b.ToString("x2"));
                }
            }
            return result.ToString();
        }
    }
}
