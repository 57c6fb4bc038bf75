/*
 * Drives a serial magnetic card reader through functions looked up by name in an external library.
 * Every public operation runs through Handle, which maps the Port setting to a device port, opens
 * the device, runs one callback and closes the device again. Close also unloads the library, so a
 * device session lasts only one Handle call. IsSuccess turns each native return code into a
 * Message text that callers add to their exception messages.
 */
using System;
using System.Text;

namespace LocalService.Service.ICCard.HCE300
{
    public class HCE300_Operator : BaseCardOperator
    {
        /// <summary>
        /// Set by IsSuccess as a side effect and holds the text for the code it checked last, so it
        /// must be read right after that check.
        /// </summary>
        string Message = "";
        private log4net.ILog log = log4net.LogManager.GetLogger(typeof(HCE300_Operator));

        #region 定义delegate方法及声明


        //打开设备
        private delegate int HCE300_OpenDelegate(int port);
        private HCE300_OpenDelegate HCE300_Open;

        //关闭设备
        private delegate int HCE300_CloseDelegate();
        private HCE300_CloseDelegate HCE300_Close;

        //读卡
        private delegate int HCE300_ReadDelegate(int TrackNo,byte[] ReadData);
        private HCE300_ReadDelegate HCE300_Read;

        //写卡
        private delegate int HCE300_WriteDelegate(int TrackNo,byte[] WriteData);
        private HCE300_WriteDelegate HCE300_Write;

        #endregion

        public HCE300_Operator() : base("HCE300_API.dll") { }

        /// <summary>
        /// Returns true only for 0. Codes not listed, including the 100 the wrappers return when no
        /// delegate is obtained, get the default text.
        /// </summary>
        private bool IsSuccess(int res)
        {
            switch(res)
            {
                case 0:
                    Message = "操作成功";
                    break;
                case -1:
                    Message = "操作错误";
                    break;
                case -10:
                    Message = "设备未打开";
                    break;
                case -11:
                    Message = "设备已经打开";
                    break;
                case -12:
                    Message = "磁卡读写机未联机";
                    break;
                case -13:
                    Message = "错误的调用参数";
                    break;
                case -14:
                    Message = "操作已超时";
                    break;
                case -15:
                    Message = "用户中断";
                    break;
                case -16:
                    Message = "用户按下ESC键中断操作";
                    break;
                case -17:
                    Message = "空的输入缓冲区";
                    break;
                case -100:
                    Message = "当前设备忙";
                    break;
                default:
                    Message = "未知错误";
                    break;
                
            }
            return res == 0;
        }

        /// <summary>
        /// The callback runs only after a successful open, so it always receives 0, and its return
        /// value becomes the operation's result. Exceptions from the open, the callback or a native
        /// call reach the caller.
        /// </summary>
        private bool Handle(Func<int, bool> func)
        {
            int mPort = 0;
            // Port "0" to "3" map to device ports 1 to 4, so "2" opens port 3. Any other value
            // leaves mPort at 0 and throws before the device is touched.
            switch (Port)
            {
                case "0" :
                    mPort = 1;
                    break;
                case "1":
                    mPort = 2;
                    break;
                case "2":
                    mPort = 3;
                    break;
                case "3":
                    mPort = 4;
                    break;
            }
            if(mPort==0)
            {
                throw new Exception("串口错误");
            }
            int icdev=0;
            try
            {
                log.Info("打开设备：" + mPort.ToString());
                icdev= Open(mPort);
                // -11 means the device is already open. It is closed, which also unloads the
                // library, and opened once more. A second failure falls through to the check
                // below.
                if (icdev == -11)
                {
                    log.Info("设备已经打开了，现在关闭设备再打开;");
                    Close();
                    icdev = Open(mPort);
                    log.Info("设备打开状态：" + icdev.ToString());
                }
                if (!IsSuccess(icdev)) throw new Exception("打开串口失败,"+Message);
                return func.Invoke(icdev);
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Closes only after a successful open, since a failed open leaves icdev non-zero.
                if (icdev == 0) Close();
            }
        }

        public override bool Read(ref string cardStr1, ref string cardStr2, ref string cardStr3)
        {
            string _cardStr1 = string.Empty;
            string _cardStr2 = string.Empty;
            string _cardStr3 = string.Empty;
            // The lambda can't capture ref parameters, so results go through locals. They are
            // copied out only when Handle returns, so an exception leaves the caller's strings
            // unchanged.
            bool flag=Handle(icdev =>
            {
                byte[] buff = new byte[250];
                int res1 = Read(CardArea, buff);
                if (!IsSuccess(res1)) throw new Exception("读卡失败,"+Message);
                //.Net中的字符串是以Unicode编码方式存放的
                string ss = Encoding.ASCII.GetString(buff);
                // Cutting at the first NUL keeps only the filled part of the 250 characters, so
                // "1234\0\0..." becomes "1234" before trimming. Only cardStr1 gets data, and the
                // other two come back empty.
                int firstNullIndex = ss.IndexOf('\0');
                if (firstNullIndex >= 0)
                {
                    ss = ss.Substring(0, firstNullIndex);
                }
                _cardStr1 = ss.Trim();
                return true;
            });
            cardStr1 = _cardStr1;
            cardStr2 = _cardStr2;
            cardStr3 = _cardStr3;
            return flag;
        }

        public override bool Write(string cardStr1, string cardStr2, string cardStr3)
        {
            return Handle(icdev =>
            {
                // Only cardStr1 is written, to track CardArea, and the other strings are ignored.
                // A null cardStr1 makes GetBytes throw ArgumentNullException. The reader takes the
                // buffer as text up to its NUL, so one more zero byte ends it.
                byte[] trackData = Encoding.Default.GetBytes(cardStr1);
                Array.Resize(ref trackData, trackData.Length + 1);
                // This assignment changes only the lambda parameter, not the icdev that Handle's
                // finally block checks, so the device is still closed.
                icdev = Write(CardArea, trackData);
                if (!IsSuccess(icdev)) throw new Exception("写卡失败,"+Message);
                return true;
            }); 
        }

        /// <summary>
        /// Clear and Sendout only open and close the device and report true. No data reaches the
        /// card.
        /// </summary>
        public override bool Clear()
        {
            return Handle(icdev =>
            {
                return true;
            });
        }

        public override bool Sendout(string cardStr1, string cardStr2, string cardStr3)
        {
            return Handle(icdev =>
            {
                return true;
            });
        }

        #region 调用dll的方法
        private int Open(int port)
        {
            HCE300_Open = Invoke("HCE300_Open", typeof(HCE300_OpenDelegate)) as HCE300_OpenDelegate;
            if (HCE300_Open != null) return HCE300_Open(port);
            return 100;
        }
        /// <summary>
        /// The library is unloaded even when no close delegate is obtained, and the close result is
        /// returned as it is.
        /// </summary>
        private int Close()
        {
            int result = 100;
            HCE300_Close = Invoke("HCE300_Close", typeof(HCE300_CloseDelegate)) as HCE300_CloseDelegate;
            if (HCE300_Close != null) result= HCE300_Close();
            UnLoadDll(); log.Info("关闭释放dll");
            return result;
        }
        private int Read(int TrackNo,byte[] ReadData)
        {
            HCE300_Read = Invoke("HCE300_Read", typeof(HCE300_ReadDelegate)) as HCE300_ReadDelegate;
            if (HCE300_Read != null) return HCE300_Read(TrackNo, ReadData);
            return 100;
        }
        private int Write(int TrackNo, byte[] WriteData)
        {
            HCE300_Write = Invoke("HCE300_Write", typeof(HCE300_WriteDelegate)) as HCE300_WriteDelegate;
            if (HCE300_Write != null) return HCE300_Write(TrackNo, WriteData);
            return 100;
        }
        #endregion
    }
}
