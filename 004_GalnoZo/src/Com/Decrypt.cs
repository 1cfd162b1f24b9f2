/*
 * Declares three functions exported by the native CryptDll.dll. Each is called with the cdecl
 * convention, has its strings marshalled per CharSet.Auto, and returns an int.
 */
using GalnoZo.Entity;
using SDLib;
using log4net;
using System.Runtime.InteropServices;
using System.Security.Cryptography;


namespace GalnoZo.Com
{
    public class Decrypt
    {
        //用于解包
        [DllImport("CryptDll.dll", EntryPoint = "AESDecryptFile2", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AESDecryptFile(string dir, string srcName, string toPath, string pwd);

        /// <summary>
        /// A ref byte parameter passes the address of one byte, which lets a caller hand over the
        /// first element of a buffer for the native side to write into.
        /// </summary>
        [DllImport("CryptDll.dll", EntryPoint = "AESGetPwd2", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AESGetPwd(string dir, string srcName, ref byte pwd);

        [DllImport("CryptDll.dll", EntryPoint = "AESDecryptFileToStr", CharSet = CharSet.Auto, CallingConvention = CallingConvention.Cdecl)]
        public static extern int AESDecryptFileToStr(string dir, string srcName, ref byte des, string pwd);//解密密文到str

    }
}
