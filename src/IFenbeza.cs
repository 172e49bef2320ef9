/*
 * P/Invoke bindings to the native sdtapi reader library. ReadBaseMsg writes into a buffer the
 * caller allocates and can update len by reference.
 */
using System.Runtime.InteropServices;

namespace IdFenbeza.Comm
{
    /// <summary>
    /// 读卡器动态库(sdtapi.dll, 此处为libsdtapi.so)的调用,每个函数成功时返回1
    /// </summary>
    public static class IFenbeza
    {
        [DllImport("sdtapi")]
        public static extern int InitComm(int port);

        [DllImport("sdtapi")]
        public static extern int Authenticate();

        [DllImport("sdtapi")]
        public static extern int ReadBaseMsg(byte[] msg, ref int len);

        [DllImport("sdtapi")]
        public static extern int CloseComm();
    }
}
