/*
 * P/Invoke entry points in authAES.dll. Each takes a key, an input array and an output array,
 * writes its result into the caller's output array, and returns success as a Win32 BOOL marshalled
 * to bool.
 */
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Security;

namespace Pritatro.Common.Communication
{
    static class NativeMethods
    {
        [DllImport("authAES.dll", EntryPoint = "encrypt_function")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool encrypt_function(byte[] key, byte[] plainPwd, byte[] encryptedPwd);

        /// <summary>
        /// block_num goes with buffers that AESEncrypt_Ex and AESDecrypt_Ex size as 16 * block_num
        /// bytes.
        /// </summary>
        [DllImport("authAES.dll", EntryPoint = "encrypt_function_ex")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool encrypt_function_ex(byte[] key, byte[] plainPwd, byte[] encryptedPwd, int block_num);

        [DllImport("authAES.dll", EntryPoint = "decrypt_function")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool decrypt_function(byte[] key, byte[] encryptedPwd, byte[] plainPwd);

        [DllImport("authAES.dll", EntryPoint = "decrypt_function_ex")]
        [return: MarshalAs(UnmanagedType.Bool)]
        internal static extern bool decrypt_function_ex(byte[] key, byte[] encryptedPwd, byte[] plainPwd, int block_num);

    }
}
