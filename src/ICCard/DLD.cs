/*
 * Loads a native library by path through kernel32 and wraps its exports, found by name, as
 * delegates of a type the caller gives. The module handle is the only state: LoadDll sets it,
 * Invoke looks exports up in it, and UnLoadDll frees and clears it.
 */
using System;
using System.Runtime.InteropServices;

namespace LocalService.Service.ICCard
{
    /// <summary>
    /// 动态加载读卡器dll，按函数名取出导出函数
    /// </summary>
    public class DLD
    {
        [DllImport("kernel32.dll")]
        private static extern IntPtr LoadLibrary(string lpFileName);

        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr hModule, string lpProcName);

        [DllImport("kernel32.dll")]
        private static extern bool FreeLibrary(IntPtr hModule);

        private IntPtr hModule = IntPtr.Zero;

        public void LoadDll(string path)
        {
            hModule = LoadLibrary(path);
            if (hModule == IntPtr.Zero)
            {
                throw new Exception("不能载入dll：" + path);
            }
        }

        /// <summary>
        /// Returns null when the export is not found, or when no DLL is loaded.
        /// </summary>
        public Delegate Invoke(string fun, Type t)
        {
            IntPtr address = GetProcAddress(hModule, fun);
            if (address == IntPtr.Zero)
            {
                return null;
            }
            // t must be a non-generic delegate type, or Marshal throws; its signature decides how
            // arguments and the result are marshalled on each call.
            return Marshal.GetDelegateForFunctionPointer(address, t);
        }

        public void UnLoadDll()
        {
            FreeLibrary(hModule);
            hModule = IntPtr.Zero;
        }
    }
}
