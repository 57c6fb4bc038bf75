/*
 * Handles card and host requests given as untyped objects and answers each with a WebSocketOutMsg
 * whose type names the handler. Read, Write, Sendout and Clear share one path. DataMapper turns
 * the object into a request model, CheckRequest validates it, CardOperatorFactory builds the
 * operator for DeviceType, the settings are copied onto it and one operation runs. code is 0 on
 * success and 1 on a false result, a failed check or an exception, and errmsg is set in the last
 * two cases.
 */
using LocalService.Service.Model;
using LocalService.Service.Models.Card;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace LocalService.Service.Service
{
    /// <summary>
    /// 用于浏览器交互的控制器
    /// </summary>
    public class WebSocketController
    {
        ILog log = LogManager.GetLogger(typeof(WebSocketController));

        /// <summary>
        /// 清理工作集空间
        /// </summary>
        /// <param name="process"></param>
        /// <param name="minSize"></param>
        /// <param name="maxSize"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        public static extern int SetProcessWorkingSetSize(IntPtr process, int minSize, int maxSize);

        /// <summary>
        /// 获取本地的MAC地址，若有多个则选择最大值
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public WebSocketOutMsg<string> GetMacAddress(object obj)
        {
            // Data becomes the largest formatted address, or "unknown" if anything in the try
            // throws.
            WebSocketOutMsg<string> result = new WebSocketOutMsg<string>();

            result.type = "GetMacAddress";

            try
            {
                string MacAddress = "";

                List<string> macAddList = new List<string>();

                NetworkInterface[] adapters = NetworkInterface.GetAllNetworkInterfaces();

                foreach (NetworkInterface adapter in adapters)
                {
                    //获取物理地址
                    string physicalAddress = adapter.GetPhysicalAddress().ToString();
                    // PhysicalAddress.ToString gives hex digits without separators, so 12
                    // characters means a six-byte address; adapters with an empty address are
                    // skipped.
                    if (physicalAddress.Length == 12)
                    {
                        //拼接Mac字符串
                        string str1 = physicalAddress.Substring(0, 2);
                        string str2 = physicalAddress.Substring(2, 2);
                        string str3 = physicalAddress.Substring(4, 2);
                        string str4 = physicalAddress.Substring(6, 2);
                        string str5 = physicalAddress.Substring(8, 2);
                        string str6 = physicalAddress.Substring(10, 2);

                        // For example, "001A2B3C4D5E" becomes "00-1A-2B-3C-4D-5E".
                        macAddList.Add($"{str1}-{str2}-{str3}-{str4}-{str5}-{str6}");
                    }
                }

                // Descending string order puts an address like "F0-..." before "00-...". When no
                // adapter qualified, First throws on the empty list and the catch sets Data to
                // "unknown".
                if (macAddList != null)
                {
                    //先按照降序排列，然后取最大值
                    MacAddress = macAddList.OrderByDescending(a => a).First();
                }

                result.Data = MacAddress;

                log.Info("GetMacAddress获取完成" + MacAddress);
            }
            catch (Exception err)
            {
                log.Error("GetMacAddress获取错误", err);
                result.Data = "unknown";
            }

            return result;
        }

        /// <summary>
        /// Returns a fixed version string and ignores its argument.
        /// </summary>
        public WebSocketOutMsg<string> Version(object obj)
        {
            return new WebSocketOutMsg<string>
            {
                type="Version",
                Data="1.0.0.2"
            };
        }

        /// <summary>
        /// 读磁道
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public WebSocketOutMsg<object> Read(object obj)
        {
            // DataMapper runs before the try block, so a mapping exception leaves this method
            // instead of becoming code 1.
            ReadCardRequest request = DataMapper<ReadCardRequest>(obj);

            WebSocketOutMsg<object> result = new WebSocketOutMsg<object>();
            result.type = "Read";

            log.Info("开始读取卡设备");

            string msg = string.Empty;

            // A failed check returns code 1 without building an operator or touching a device.
            if (!CheckRequest(request, out msg))
            {
                result.code = 1;
                result.errmsg = msg;
                log.Error("请求参数检查失败：" + msg);

                return result;
            }

            try
            {
                // CheckRequest's type list matches the factory's cases, so Create's
                // ArgumentException is not reached from here. Constructing the operator can still
                // throw, for example when its DLL file is missing, and that lands in the catch
                // below.
                var cardOperator = LocalService.Service.ICCard.CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;

                string cardStr1 = null, cardStr2 = null, cardStr3 = null;

                // The three strings stay null unless Read fills them; after an exception, Data is
                // never set.
                result.code = cardOperator.Read(ref cardStr1, ref cardStr2, ref cardStr3) ? 0 : 1;

                result.Data = new
                {
                    cardStr1= cardStr1,
                    cardStr2= cardStr2,
                    cardStr3= cardStr3
                };

                log.Info(string.Format("读卡成功：cardStr1->{0},cardStr2->{1},cardStr3->{2}", cardStr1, cardStr2, cardStr3));

                //释放
                cardOperator = null;
                // Runs only after the operation returned, since an exception skips it.
                // SetProcessWorkingSetSize with -1, -1 asks Windows to remove as many pages as
                // possible from the working set.
                System.GC.Collect();
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            catch (Exception err)
            {
                result.code = 1;
                result.errmsg = err.Message;
            }

            return result;
        }

        /// <summary>
        /// Same path as Read, with the three strings taken from WriteCardRequest. Unlike Sendout
        /// and Clear, it also logs the caught exception.
        /// </summary>
        public WebSocketOutMsg<string> Write(object obj)
        {
            WriteCardRequest request = DataMapper<WriteCardRequest>(obj);

            WebSocketOutMsg<string> result = new WebSocketOutMsg<string>();
            result.type = "Write";

            log.Info("开始读取卡设备");

            string msg = string.Empty;

            if (!CheckRequest(request, out msg))
            {
                result.code = 1;
                result.errmsg = msg;
                log.Error("请求参数检查失败：" + msg);

                return result;
            }

            try
            {
                var cardOperator = LocalService.Service.ICCard.CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;

                result.code = cardOperator.Write(request.CardStr1, request.CardStr2, request.CardStr3) ? 0 : 1;

                //释放
                cardOperator = null;
                System.GC.Collect();
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            catch (Exception err)
            {
                result.code = 1;
                result.errmsg = err.Message;

                log.Error("写卡错误",err);
            }

            // Logged after both success and failure.
            log.Info("写卡完成");

            return result;
        }

        /// <summary>
        /// Uses WriteCardRequest for its three strings. For device type 5 the operator throws
        /// NotSupportedException, which becomes code 1 with that message.
        /// </summary>
        public WebSocketOutMsg<string> Sendout(object obj)
        {
            WriteCardRequest request = DataMapper<WriteCardRequest>(obj);

            WebSocketOutMsg<string> result = new WebSocketOutMsg<string>();
            result.type = "Sendout";

            log.Info("开始读取卡设备");

            string msg = string.Empty;

            if (!CheckRequest(request, out msg))
            {
                result.code = 1;
                result.errmsg = msg;
                log.Error("请求参数检查失败：" + msg);

                return result;
            }

            try
            {
                var cardOperator = LocalService.Service.ICCard.CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;

                result.code = cardOperator.Sendout(request.CardStr1, request.CardStr2, request.CardStr3) ? 0 : 1;

                //释放
                cardOperator = null;
                System.GC.Collect();
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            catch (Exception err)
            {
                result.code = 1;
                result.errmsg = err.Message;
            }

            log.Error("发卡完成");

            return result;
        }

        /// <summary>
        /// ClearCardRequest carries only the shared settings. What clearing writes is up to each
        /// operator; for type 5 it is three empty blocks.
        /// </summary>
        public WebSocketOutMsg<string> Clear(object obj)
        {
            ClearCardRequest request = DataMapper<ClearCardRequest>(obj);

            WebSocketOutMsg<string> result = new WebSocketOutMsg<string>();
            result.type = "Clear";

            log.Info("开始读取卡设备");

            string msg = string.Empty;

            if (!CheckRequest(request, out msg))
            {
                result.code = 1;
                result.errmsg = msg;
                log.Error("请求参数检查失败：" + msg);

                return result;
            }

            try
            {
                var cardOperator = LocalService.Service.ICCard.CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;

                result.code = cardOperator.Clear() ? 0 : 1;

                //释放
                cardOperator = null;
                System.GC.Collect();
                SetProcessWorkingSetSize(System.Diagnostics.Process.GetCurrentProcess().Handle, -1, -1);
            }
            catch (Exception err)
            {
                result.code = 1;
                result.errmsg = err.Message;
            }

            log.Error("清空完成");

            return result;
        }

        /// <summary>
        /// The first failing check sets message. The checks run in order: area 1 to 15 (a null
        /// request fails here), a listed DeviceType, a non-empty password unless the type is "7",
        /// and Port as one of "0" to "4", so a null Port fails. For example, type "7", area 3, no
        /// password and port "1" pass.
        /// </summary>
        private bool CheckRequest(BaseCardRequest request, out string message)
        {
            if (request == null || request.CardArea < 1 || request.CardArea > 15)
            {
                message = "扇区必须是[1~15]之间的数字";
                return false;
            }

            if (!new List<string>() { "1", "2", "3", "4", "5", "6","7" }.Contains(request.DeviceType))
            {
                message = "未支持的设备类型标识";
                return false;
            }
            List<string> noPassCid = new List<string> { "7" };


            if (string.IsNullOrEmpty(request.CardPassword) && !noPassCid.Contains(request.DeviceType))
            {
                message = "密码参数不能为空";
                return false;
            }

            if (!new List<string>() { "0", "1", "2", "3", "4" }.Contains(request.Port))
            {
                message = "错误的端口设置（0~4）";
                return false;
            }

            message = string.Empty;
            return true;
        }

        /// <summary>
        /// Serializes the incoming object and deserializes it as T, so matching JSON property names
        /// map across. Missing properties keep their defaults, for example CardArea 0, which
        /// CheckRequest then rejects.
        /// </summary>
        private T DataMapper<T>(object indata)
        {
            //尴尬，json库输入反序列化的时候只能转string，不支持其他类型
            string tmp = Newtonsoft.Json.JsonConvert.SerializeObject(indata);

            return Newtonsoft.Json.JsonConvert.DeserializeObject<T>(tmp);
        }
    }
}
