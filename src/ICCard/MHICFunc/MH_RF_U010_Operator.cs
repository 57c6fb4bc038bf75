/*
 * Reads and writes three data blocks of one sector of a contactless card through a USB reader
 * whose functions are resolved by name from an external library. Read and Write each call Init
 * first, which opens the reader, selects a card and authenticates the sector given by CardArea.
 * They then work on the blocks and close the reader in a finally block. The icdev field carries
 * the handle from Init to the block calls and to that close. Closing also unloads the library, so
 * each operation runs a full open, authenticate and close cycle.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace LocalService.Service.ICCard.MHICFunc
{
    public class MH_RF_U010_Operator : BaseCardOperator
    {
        /// <summary>
        /// Handle from rf_usbopen. Only values above 0 count as an open reader, and it keeps its
        /// last value after close.
        /// </summary>
        private int icdev;

        #region 定义delegate方法及声明

        //初始化USB
        private delegate int MH_RF_U010_rf_usbopenDelegate();
        private MH_RF_U010_rf_usbopenDelegate MH_RF_U010_rf_usbopen;

        private delegate short MH_RF_U010_rf_beepDelegate(int icdev, int msec);
        private MH_RF_U010_rf_beepDelegate MH_RF_U010_rf_beep;

        //验卡
        private delegate short MH_RF_U010_rf_cardDelegate(int icdev,int mode,byte[] snr);
        private MH_RF_U010_rf_cardDelegate MH_RF_U010_rf_card;

        //字符和十六进制转换
        private delegate short MH_RF_U010_a_hexDelegate(byte[] asc, byte[] hex, int len);
        private MH_RF_U010_a_hexDelegate MH_RF_U010_a_hex;

        //关闭USB
        private delegate short MH_RF_U010_rf_usbcloseDelegate(int icdev);
        private MH_RF_U010_rf_usbcloseDelegate MH_RF_U010_rf_usbclose;

        //验证卡密输入
        private delegate short MH_RF_U010_rf_load_keyDelegate(int icdev,int mode,int secnr,byte[] keybuff);
        private MH_RF_U010_rf_load_keyDelegate MH_RF_U010_rf_load_key;

        //卡片验证
        private delegate short MH_RF_U010_rf_authenticationDelegate(int icdev,int mode,int secnr);
        private MH_RF_U010_rf_authenticationDelegate MH_RF_U010_rf_authentication;

        //读卡
        private delegate short MH_RF_U010_rf_readDelegate(int icdev, int blocknr, byte[] databuff);
        private MH_RF_U010_rf_readDelegate MH_RF_U010_rf_read;

        //十六进制和字符互转
        private delegate short MH_RF_U010_hex_aDelegate(byte[] hex, byte[] asc, int len);
        private MH_RF_U010_hex_aDelegate MH_RF_U010_hex_a;

        //写卡
        private delegate short MH_RF_U010_rf_writeDelegate(int icdev,int blocknr,byte[] databuff);
        private MH_RF_U010_rf_writeDelegate MH_RF_U010_rf_write;

        #endregion

        public MH_RF_U010_Operator() : base("mwhrf_bj.dll"){ }

        /// <summary>
        /// A derived class can pass another library name here and override rf_usbopen and
        /// rf_usbclose.
        /// </summary>
        protected MH_RF_U010_Operator(string dllName) : base(dllName) { }

        /// <summary>
        /// Returns true or throws and never returns false. If it throws once icdev is above 0, the
        /// reader is still closed by the caller's finally block.
        /// </summary>
        private bool Init()
        {
            try
            {
                //1. 打开USB口
                icdev = rf_usbopen();
                if (icdev <= 0)
                {
                    throw new Exception("打开USB口失败,请检查端口是否占用!");
                }
                if (IsBeep) rf_beep(icdev, 5);
                short result;
                byte mode = 0x01;
                byte[] snr = new byte[5];
                // A non-zero result from rf_card means no card answered, and the whole operation
                // stops here.
                result = rf_card(icdev, mode, snr);
                if (result != 0)
                {
                    throw new Exception("请求失败,请确认卡片放在读卡器的感应范围内。");
                }
                byte[] buffer = new byte[7];
                // a_hex packs the 12 hex characters into the key buffer. The results of
                // rf_load_key are not checked, and only rf_authentication decides.
                byte[] key = Encoding.ASCII.GetBytes("ffffffffffff");
                a_hex(key, buffer, 12);
                //3. 装载密码
                rf_load_key(icdev, 0, CardArea, buffer);
                result = rf_authentication(icdev, 0x00, CardArea);
                if (result != 0) //如果用第一区的id密码装载失败，则用自定义的密码
                {
                    byte[] buffer1 = new byte[7];
                    // CardPassword is read as hex text and packed the same way, with 12 characters
                    // passed to a_hex.
                    byte[] key1 = Encoding.ASCII.GetBytes(CardPassword);
                    a_hex(key1, buffer1, 12);
                    // The card is requested again before the second key is loaded, so the retry
                    // starts from a new selection.
                    rf_card(icdev, mode, snr);
                    rf_load_key(icdev, 0, CardArea, buffer1);
                    result = rf_authentication(icdev, 0x00, CardArea);
                    if (result != 0)
                    {
                        throw new Exception("IC卡密码错误!");
                    }
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return true;
        }

        public override bool Read(ref string cardStr1, ref string cardStr2, ref string cardStr3)
        {
            bool flag = false;
            try
            {
                if (Init()) {
                    // Block numbers derive from CardArea times 4. For CardArea 2 the blocks are 8,
                    // 9 and 10, and block CardArea*4+3 is not read.
                    List<int> areaList = new List<int>();
                    areaList.Add(CardArea * 4);
                    areaList.Add(CardArea * 4 + 1);
                    areaList.Add(CardArea * 4 + 2);
                    List<string> cardStrList = new List<string>();
                    foreach (int area in areaList)
                    {
                        int i = 0;
                        byte[] buff = new byte[16]; 
                        byte[] nbuff = new byte[32];  
                        for (i = 0; i < 16; i++) buff[i] = 0x00;
                        for (i = 0; i < 32; i++) nbuff[i] = 0x00; 
                        // Any non-zero result ends the whole read. Blocks already decoded are
                        // dropped, because the ref arguments are set only after all three succeed.
                        if (rf_read(icdev, area, buff)!= 0) 
                        {
                            throw new Exception("读数据失败!"); 
                        } 

                        // hex_a spreads the 16 raw bytes into 32 ASCII hex characters, which
                        // HexToStr turns into the block's text. List order follows block order, so
                        // the results map to cardStr1 through cardStr3.
                        hex_a(buff, nbuff, 16);
                        string ss = Encoding.ASCII.GetString(nbuff);
                        cardStrList.Add(HexToStr(ss));

                    }
                    cardStr1 = cardStrList[0];
                    cardStr2 = cardStrList[1];
                    cardStr3 = cardStrList[2];
                    flag = true;
                } 
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Runs after success and failure alike once icdev is positive. rf_usbclose also
                // unloads the library.
                if (icdev > 0)
                {
                    rf_usbclose(icdev);
                }
            }
            return flag;
        }

        public override bool Write(string cardStr1, string cardStr2, string cardStr3)
        {
            bool flag = false;
            try
            {
                if (Init()) {
                    Dictionary<int, string> dict = new Dictionary<int, string>();
                    // Null strings become empty strings before StrToHex. Block numbers follow the
                    // same scheme as Read.
                    dict.Add(CardArea * 4, cardStr1 == null ? "" : cardStr1);
                    dict.Add(CardArea * 4 + 1, cardStr2 == null ? "" : cardStr2);
                    dict.Add(CardArea * 4 + 2, cardStr3 == null ? "" : cardStr3);
                    foreach (int k in dict.Keys)
                    {
                        int i = 0;
                        byte[] buff = new byte[16];
                        //字符串角默认为空
                        string hex = StrToHex(dict[k]);
                        // Each hex form must have at least 32 characters. a_hex below converts
                        // only the first 32 into the 16 bytes of a block, so longer input is cut.
                        // A failure here or in rf_write can leave other blocks already written.
                        if (hex.Length < 32)
                        {
                            
                            throw new Exception("请正确输入数据，数据长度不对。");
                        }
                        for (i = 0; i < hex.Length; i++)
                        {
                        }
                        if (i != hex.Length)
                        {
                            throw new Exception("数据必须为十六进制数。");
                        }
                        //十六进制的字符串转换为十六进制数
                        byte[] nbuff = Encoding.ASCII.GetBytes(hex);
                        a_hex(nbuff, buff, 32);
                        if (rf_write(icdev, k, buff) != 0)
                        {
                            throw new Exception("写数据失败");
                        }
                    }
                    flag = true;
                } 
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                if (icdev > 0)
                {
                    rf_usbclose(icdev);
                }
            }
            return flag;
        }

        /// <summary>
        /// Writes three empty strings, so it succeeds only if StrToHex of an empty string gives at
        /// least 32 hex characters.
        /// </summary>
        public override bool Clear()
        {
            return Write("","","");
        }

        public override bool Sendout(string cardStr1, string cardStr2, string cardStr3)
        {
            // Send-out is not available here, and every call throws.
            throw new NotSupportedException();
        }

        #region 调用dll的方法
        /// <summary>
        /// Like the other wrappers, it resolves its delegate by name on each call and returns 100
        /// when no delegate is obtained.
        /// </summary>
        protected virtual int rf_usbopen()
        {
            MH_RF_U010_rf_usbopen = Invoke("rf_usbopen", typeof(MH_RF_U010_rf_usbopenDelegate)) as MH_RF_U010_rf_usbopenDelegate;
            if (MH_RF_U010_rf_usbopen != null) return MH_RF_U010_rf_usbopen();
            return 100;
        }
        private short rf_beep(int icdev, int msec)
        {
            MH_RF_U010_rf_beep = Invoke("rf_beep", typeof(MH_RF_U010_rf_beepDelegate)) as MH_RF_U010_rf_beepDelegate;
            if (MH_RF_U010_rf_beep != null) return MH_RF_U010_rf_beep(icdev, msec);
            return 100;
        }
        private short rf_card(int icdev,int mode,byte[] snr)
        {
            MH_RF_U010_rf_card = Invoke("rf_card", typeof(MH_RF_U010_rf_cardDelegate)) as MH_RF_U010_rf_cardDelegate;
            if (MH_RF_U010_rf_card != null) return MH_RF_U010_rf_card(icdev,mode,snr);
            return 100;
        }
        private short a_hex(byte[] asc, byte[] hex, int len)
        {
            MH_RF_U010_a_hex = Invoke("a_hex", typeof(MH_RF_U010_a_hexDelegate)) as MH_RF_U010_a_hexDelegate;
            if (MH_RF_U010_a_hex != null) return MH_RF_U010_a_hex(asc, hex, len);
            return 100;
        }
        /// <summary>
        /// Calls UnLoadDll after the close call even when no close delegate is obtained. The next
        /// operation's wrappers then call Invoke again.
        /// </summary>
        protected virtual short rf_usbclose(int icdev)
        {
            short result = 100;
            MH_RF_U010_rf_usbclose = Invoke("rf_usbclose", typeof(MH_RF_U010_rf_usbcloseDelegate)) as MH_RF_U010_rf_usbcloseDelegate;
            if (MH_RF_U010_rf_usbclose != null) result= MH_RF_U010_rf_usbclose(icdev);
            UnLoadDll();
            return result;
        }
        private short rf_load_key(int icdev,int mode,int secnr,byte[] keybuff)
        {
            MH_RF_U010_rf_load_key = Invoke("rf_load_key", typeof(MH_RF_U010_rf_load_keyDelegate)) as MH_RF_U010_rf_load_keyDelegate;
            if (MH_RF_U010_rf_load_key != null) return MH_RF_U010_rf_load_key(icdev,mode,secnr,keybuff);
            return 100;
        }
        private short rf_authentication(int icdev,int mode,int secnr)
        {
            MH_RF_U010_rf_authentication = Invoke("rf_authentication", typeof(MH_RF_U010_rf_authenticationDelegate)) as MH_RF_U010_rf_authenticationDelegate;
            if (MH_RF_U010_rf_authentication != null) return MH_RF_U010_rf_authentication(icdev,mode,secnr);
            return 100;
        }
        private short rf_read(int icdev, int blocknr, byte[] databuff)
        {
            MH_RF_U010_rf_read = Invoke("rf_read", typeof(MH_RF_U010_rf_readDelegate)) as MH_RF_U010_rf_readDelegate;
            if (MH_RF_U010_rf_read != null) return MH_RF_U010_rf_read(icdev,blocknr,databuff);
            return 100;
        }
        private short hex_a(byte[] hex, byte[] asc, int len)
        {
            MH_RF_U010_hex_a = Invoke("hex_a", typeof(MH_RF_U010_hex_aDelegate)) as MH_RF_U010_hex_aDelegate;
            if (MH_RF_U010_hex_a != null) return MH_RF_U010_hex_a(hex,asc,len);
            return 100;
        }
        private short rf_write(int icdev, int blocknr, byte[] databuff)
        {
            MH_RF_U010_rf_write = Invoke("rf_write", typeof(MH_RF_U010_rf_writeDelegate)) as MH_RF_U010_rf_writeDelegate;
            if (MH_RF_U010_rf_write != null) return MH_RF_U010_rf_write(icdev,blocknr,databuff);
            return 100;
        }
        #endregion
    }
}
