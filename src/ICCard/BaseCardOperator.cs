using log4net;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace LocalService.Service.ICCard
{
    /// <summary>
    /// base class for IC card operators
    /// </summary>
    public abstract class BaseCardOperator
    {

        private DLD dl = new DLD();
        private ILog log = LogManager.GetLogger(typeof(BaseCardOperator));

        /// <summary>
        /// Loads the named reader DLL from this assembly's directory. A missing file throws, so no
        /// operator exists without its DLL.
        /// </summary>
        public BaseCardOperator(string DLLName)
        {
            string strFile = GetCurDirectory() + "\\" + DLLName;
            if (File.Exists(strFile))
            {
                dl.LoadDll(strFile);
                return;
            }
            else
                throw new Exception("找不到文件：" + strFile);
        }

        /// <summary>
        /// 16进制转字符
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns></returns>
        protected string HexToStr(string hexString)
        {
            // Turns hex pairs into bytes, decodes them as StrToHex encoded them and cuts at the
            // first NUL, e.g. "414200" gives "AB".
            string s = "";
            hexString = hexString.Replace(" ", "");
            if (hexString.Length % 2 != 0)
            {
                hexString += "0";
            }
            byte[] returnBytes = new byte[hexString.Length / 2];
            for (int i = 0; i < returnBytes.Length; i++)
            {
                returnBytes[i] = Convert.ToByte(hexString.Substring(i * 2, 2), 16);
            }
            s = Encoding.Default.GetString(returnBytes);
            if (s.IndexOf('\0') >= 0)
            {
                s = s.Substring(0, s.IndexOf('\0'));
            }
            return s;
        }

        #region   字符串到16进制
        /// <summary>
        /// Empty input gives 32 zeros. Otherwise each byte is written as two hex digits; short
        /// results are right-padded with "0" to 32 characters, and longer ones are not cut.
        /// </summary>
        protected string StrToHex(string str)
        {
            string str1 = "";
            if (str == "")
            {
                return "00000000000000000000000000000000";
            }
            else
            {
                byte[] bj = Encoding.Default.GetBytes(str);
                for (int i = 0; i < bj.Length; i++)
                {
                    str1 = str1 + bj[i].ToString("X2");
                }
                for (int j = str1.Length; j < 32; j++)
                {
                    str1 = str1 + "0";
                }
            }
            return str1;
        }
        #endregion
        /// <summary>
        /// Returns 1 if any character is not a hex digit, 2 if the length is not 6, and 0
        /// otherwise.
        /// </summary>
        protected int StringHex(string str)
        {
            for (int i = 0; i < str.Length; i++)
            {

                if (!Uri.IsHexDigit(str[i]))
                    return 1;
            }
            if (str.Length != 6)
                return 2;
            return 0;
        }

        /// <summary>
        /// Returns null when the export cannot be resolved; the YLE280 wrappers turn that into
        /// status 100.
        /// </summary>
        protected Delegate Invoke(string fun, Type t)
        {
            return dl.Invoke(fun, t);
        }

        protected void UnLoadDll()
        {
            dl.UnLoadDll();
            log.Info("关闭释放dll");
        }

        public bool IsBeep { get; set; }

        public string Port;
        public int CardArea;         //1~15
        public string CardPassword;     //"FFFFFFFFFF" , “000000”, 

        public static string GetCurDirectory()
        {
            string strFile = Assembly.GetExecutingAssembly().CodeBase;
            strFile = new Uri(strFile).LocalPath;
            return Path.GetDirectoryName(strFile);
        }

        abstract public bool Read(ref string cardStr1,ref string cardStr2,ref string cardStr3);
        abstract public bool Write(string cardStr1, string cardStr2, string cardStr3);
        abstract public bool Sendout(string cardStr1, string cardStr2, string cardStr3);
        abstract public bool Clear();
    }
}
