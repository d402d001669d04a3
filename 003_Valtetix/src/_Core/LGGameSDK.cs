using System;
using System.Runtime.InteropServices;

namespace _Core
{
    /// <summary>
    /// Entry points of the Lenovo PC game SDK; the callbacks are kept here so the GC cannot collect
    /// them while the native side holds them.
    /// </summary>
    public static class LGGameSDK
    {
        private const string DllName = "LGGameSDK";

        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        public delegate bool LGCallback(IntPtr jsonAnsi);

        private static LGCallback initCallback;
        private static LGCallback payCallback;

        [DllImport(DllName, EntryPoint = "LGSDKInit", CallingConvention = CallingConvention.Cdecl)]
        private static extern int Init(LGCallback cb);

        [DllImport(DllName, EntryPoint = "LGSDKSetPayCallback", CallingConvention = CallingConvention.Cdecl)]
        private static extern int SetPayCallback(LGCallback cb);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int LGSDKLogin(string json);

        [DllImport(DllName, CallingConvention = CallingConvention.Cdecl, CharSet = CharSet.Ansi)]
        public static extern int LGSDKPay(string json);

        public static int LGSDKInit(LGCallback cb)
        {
            initCallback = cb;
            return Init(cb);
        }

        public static int LGSDKSetPayCallback(LGCallback cb)
        {
            payCallback = cb;
            return SetPayCallback(cb);
        }
    }
}
