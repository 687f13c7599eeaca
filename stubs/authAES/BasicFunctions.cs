// Stand-in for the authAES library (outside code, not served by a registry): its check of a
// decrypted PIN/password.
namespace authAES
{
    public static class BasicFunctions
    {
        /// <summary>
        /// A PIN/password is 1 to 24 printable ASCII characters (what AESEncrypt takes); text
        /// decrypted under the wrong key fails this check.
        /// </summary>
        public static bool IsPinPasswordValid(string password)
        {
            if (string.IsNullOrEmpty(password) || password.Length > 24)
            {
                return false;
            }
            foreach (char c in password)
            {
                if (c < ' ' || c > '~')
                {
                    return false;
                }
            }
            return true;
        }
    }
}
