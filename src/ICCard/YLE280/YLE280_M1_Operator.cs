/*
 * Drives a YLE280 reader through exports of YLE280_API.dll, which the base constructor loads, to
 * read, write and clear three data blocks of one card sector. Each public call runs Init: open,
 * serial number, select, optional beep, then key authentication with a default key and, if that
 * fails, with CardPassword. It then does its block work and, in finally, halts the card and
 * closes, which also unloads the DLL. Every export is looked up again by name through a private
 * wrapper on each call. Failures surface as exceptions that carry the device status.
 */
using System;

namespace LocalService.Service.ICCard.YLE280
{
    public class YLE280_M1_Operator : BaseCardOperator
    {
        /// <summary>
        /// Signatures of the library's exports; each is paired with a field below that holds the
        /// delegate last looked up for it.
        /// </summary>
        private delegate int YLE280_M1_UB_Hex2StrDelegate(byte[] inHex, int inLen, byte[] outStr);
        private delegate int YLE280_M1_UB_Str2HexDelegate(byte[] inStr, byte[] outHex);
        private delegate int YLE280_M1_YLE280_AuthenticationDelegate(int inSectorNo, int inBlockNo, int inMode);
        private delegate int YLE280_M1_YLE280_CloseDelegate();
        private delegate int YLE280_M1_YLE280_GetSerialNoDelegate(byte[] serialNoBuff);
        private delegate int YLE280_M1_YLE280_HaltCardDelegate();
        private delegate int YLE280_M1_YLE280_OpenDelegate(int inComPort);
        private delegate int YLE280_M1_YLE280_PlayBuzzerDelegate(int inTime);
        private delegate int YLE280_M1_YLE280_ReadBlockDelegate(int inBlockNo, byte[] readBuff, int inMode);
        private delegate int YLE280_M1_YLE280_SelectCardDelegate(byte[] serialNoBuff);
        private delegate int YLE280_M1_YLE280_TransKeyDelegate(int inSectorNo, byte[] inKeybuff);
        private delegate int YLE280_M1_YLE280_WriteBlockDelegate(int inBlockNo, byte[] writeBuff, int inMode);
        /// <summary>
        /// Holds the status returned by YLE280_Open in Init; zero means the open succeeded.
        /// </summary>
        private int icdev;
        /// <summary>
        /// Last device status, shared by Init and WriteBlock and overwritten by each call that sets
        /// it.
        /// </summary>
        private int st;
        private YLE280_M1_UB_Hex2StrDelegate YLE280_M1_UB_Hex2Str;
        private YLE280_M1_UB_Str2HexDelegate YLE280_M1_UB_Str2Hex;
        private YLE280_M1_YLE280_AuthenticationDelegate YLE280_M1_YLE280_Authentication;
        private YLE280_M1_YLE280_CloseDelegate YLE280_M1_YLE280_Close;
        private YLE280_M1_YLE280_GetSerialNoDelegate YLE280_M1_YLE280_GetSerialNo;
        private YLE280_M1_YLE280_HaltCardDelegate YLE280_M1_YLE280_HaltCard;
        private YLE280_M1_YLE280_OpenDelegate YLE280_M1_YLE280_Open;
        private YLE280_M1_YLE280_PlayBuzzerDelegate YLE280_M1_YLE280_PlayBuzzer;
        private YLE280_M1_YLE280_ReadBlockDelegate YLE280_M1_YLE280_ReadBlock;
        private YLE280_M1_YLE280_SelectCardDelegate YLE280_M1_YLE280_SelectCard;
        private YLE280_M1_YLE280_TransKeyDelegate YLE280_M1_YLE280_TransKey;
        private YLE280_M1_YLE280_WriteBlockDelegate YLE280_M1_YLE280_WriteBlock;
        /// <summary>
        /// The base constructor loads YLE280_API.dll from the assembly's directory and throws if
        /// the file is not there, so construction fails before any card access.
        /// </summary>
        public YLE280_M1_Operator() : base("YLE280_API.dll")
        {
        }

        /// <summary>
        /// Returns true or throws; no path returns false. The steps run in this order because
        /// authentication comes after open and select, and the block reads and writes that follow
        /// depend on that authentication.
        /// </summary>
        private bool Init()
        {
            try
            {
                // A nonzero status throws here, and the caller's finally still calls HaltCard and
                // Close.
                icdev = YLE280_Open(0);
                if (icdev != 0)
                {
                    throw new Exception("初始化失败！异常状态：" + icdev);
                }
                // Only the zero status matters; the serial number bytes are not used afterwards.
                byte[] serialNo = new byte[10];
                st = YLE280_GetSerialNo(serialNo);
                if (st != 0)
                {
                    throw new Exception("读取卡序列号失败!异常状态：" + st);
                }
                byte[] cardSize = new byte[10];
                int selectResult = YLE280_SelectCard(cardSize);
                if (selectResult != 0)
                {
                    throw new Exception("选择卡类型失败!异常状态：" + selectResult);
                }
                // IsBeep is copied from the request by the controller, and 10 is passed as the
                // buzzer time.
                if (IsBeep)
                {
                    YLE280_PlayBuzzer(10);
                }
                // First attempt: the default key text goes through UB_Str2Hex into the six-byte
                // buffer loaded for the sector.
                byte[] defaultKey = new byte[6];
                byte[] defaultKeyBytes = System.Text.Encoding.Default.GetBytes("FFFFFFFFFFFF");
                UB_Str2Hex(defaultKeyBytes, defaultKey);
                YLE280_TransKey(CardArea, defaultKey);
                // Authenticates against the sector's fourth block, CardArea * 4 + 3. For CardArea
                // 2 that is block 11, while blocks 8, 9 and 10 hold the three strings.
                st = YLE280_Authentication(CardArea, CardArea * 4 + 3, 0);
                if (st != 0)
                {
                    // Only the non-hex result stops here; a password whose length is not 6 still
                    // goes on to the second attempt.
                    if (StringHex(CardPassword) == 1)
                    {
                        throw new Exception("读卡密码不符合规则，密码必须在0 ~ 9, a ~ f范围内。");
                    }
                    // This is the second and last attempt. A nonzero status now throws, and
                    // finally still halts the card. Only the first 12 characters of the password
                    // are converted, so the key fits its six bytes.
                    byte[] passwordKey = new byte[6];
                    byte[] passwordBytes = System.Text.Encoding.Default.GetBytes(CardPassword.Substring(0, Math.Min(CardPassword.Length, 12)) + "\0");
                    UB_Str2Hex(passwordBytes, passwordKey);
                    YLE280_TransKey(CardArea, passwordKey);
                    st = YLE280_Authentication(CardArea, CardArea * 4 + 3, 0);
                    if (st != 0)
                    {
                        throw new Exception("IC卡密码校验错误!异常状态：" + st);
                    }
                }
            }
            catch (Exception ex)
            {
                // Rethrows to Read or Write, whose finally halts and closes the device.
                throw ex;
            }
            return true;
        }

        /// <summary>
        /// Reads blocks CardArea * 4 to CardArea * 4 + 2 in that order (4, 5 and 6 for area 1) and
        /// returns true. Any failed step throws rather than returning false.
        /// </summary>
        public override bool Read(ref string cardStr1, ref string cardStr2, ref string cardStr3)
        {
            try
            {
                if (Init())
                {
                    cardStr1 = ReadBlock(CardArea * 4);
                    cardStr2 = ReadBlock(CardArea * 4 + 1);
                    cardStr3 = ReadBlock(CardArea * 4 + 2);
                    return true;
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Close, and with it UnLoadDll, runs whatever halting returns, on success and on
                // exceptions.
                YLE280_HaltCard();
                YLE280_Close();
            }
            return false;
        }

        /// <summary>
        /// Writes to the same three blocks Read uses. WriteBlock throws on a nonzero status, so a
        /// failure stops the later blocks and leaves earlier ones already written.
        /// </summary>
        public override bool Write(string cardStr1, string cardStr2, string cardStr3)
        {
            try
            {
                if (Init())
                {
                    return WriteBlock(CardArea * 4, cardStr1) && WriteBlock(CardArea * 4 + 1, cardStr2) && WriteBlock(CardArea * 4 + 2, cardStr3);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                // Same cleanup as Read, so the DLL is unloaded after every write attempt.
                YLE280_HaltCard();
                YLE280_Close();
            }
            return false;
        }

        /// <summary>
        /// Three empty strings make each of the three blocks 16 NUL bytes, which Read then returns
        /// as empty strings.
        /// </summary>
        public override bool Clear()
        {
            return Write("", "", "");
        }

        private string ReadBlock(int blockNo)
        {
            // The 30-byte read buffer becomes 60 characters of hex text by UB_Hex2Str, read as
            // ASCII and decoded by HexToStr, which stops at the first NUL.
            byte[] readBuff = new byte[30];
            int status = YLE280_ReadBlock(blockNo, readBuff, 0);
            // A nonzero status throws before any conversion, so no partial text is returned.
            if (status != 0)
            {
                throw new Exception("读数据失败!异常状态：" + status);
            }
            byte[] hex = new byte[60];
            UB_Hex2Str(readBuff, 30, hex);
            string hexText = System.Text.Encoding.ASCII.GetString(hex);
            // The NUL padding from WriteBlock ends the text here. For example, a block written as
            // "AB" reads back as "AB", and Trim also drops surrounding whitespace.
            return HexToStr(hexText).Trim();
        }

        /// <summary>
        /// A null value is written as empty, and surrounding spaces are trimmed before encoding.
        /// The reader takes a whole 16-byte block, so a shorter value is padded with NULs to one.
        /// </summary>
        private bool WriteBlock(int blockNo, string value)
        {
            value = ((value == null) ? "" : value);
            // PadRight only lengthens, so a value of 16 or more characters is sent at its full
            // encoded length.
            byte[] writeBuff = System.Text.Encoding.Default.GetBytes(value.Trim().PadRight(16, '\0'));
            st = YLE280_WriteBlock(blockNo, writeBuff, 0);
            if (st != 0)
            {
                throw new Exception("写数据错误异常状态：" + st);
            }
            return true;
        }

        /// <summary>
        /// Throws on every call; the controller catches the exception and reports its message with
        /// code 1.
        /// </summary>
        public override bool Sendout(string cardStr1, string cardStr2, string cardStr3)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Each wrapper looks its export up by name on every call. It returns 100 when the lookup
        /// gives no delegate, and callers treat that like any other nonzero status.
        /// </summary>
        private int YLE280_Open(int inComPort)
        {
            YLE280_M1_YLE280_Open = (Invoke("YLE280_Open", typeof(YLE280_M1_YLE280_OpenDelegate)) as YLE280_M1_YLE280_OpenDelegate);
            if (YLE280_M1_YLE280_Open != null)
            {
                return YLE280_M1_YLE280_Open(inComPort);
            }
            return 100;
        }

        /// <summary>
        /// Unlike the other wrappers, this one always unloads the DLL, after calling the close
        /// export if one was found.
        /// </summary>
        private int YLE280_Close()
        {
            int result = 100;
            YLE280_M1_YLE280_Close = (Invoke("YLE280_Close", typeof(YLE280_M1_YLE280_CloseDelegate)) as YLE280_M1_YLE280_CloseDelegate);
            if (YLE280_M1_YLE280_Close != null)
            {
                result = YLE280_M1_YLE280_Close();
            }
            UnLoadDll();
            return result;
        }

        private int YLE280_GetSerialNo(byte[] serialNoBuff)
        {
            YLE280_M1_YLE280_GetSerialNo = (Invoke("YLE280_GetSerialNo", typeof(YLE280_M1_YLE280_GetSerialNoDelegate)) as YLE280_M1_YLE280_GetSerialNoDelegate);
            if (YLE280_M1_YLE280_GetSerialNo != null)
            {
                return YLE280_M1_YLE280_GetSerialNo(serialNoBuff);
            }
            return 100;
        }

        private int YLE280_SelectCard(byte[] serialNoBuff)
        {
            YLE280_M1_YLE280_SelectCard = (Invoke("YLE280_SelectCard", typeof(YLE280_M1_YLE280_SelectCardDelegate)) as YLE280_M1_YLE280_SelectCardDelegate);
            if (YLE280_M1_YLE280_SelectCard != null)
            {
                return YLE280_M1_YLE280_SelectCard(serialNoBuff);
            }
            return 100;
        }

        private int YLE280_PlayBuzzer(int inTime)
        {
            YLE280_M1_YLE280_PlayBuzzer = (Invoke("YLE280_PlayBuzzer", typeof(YLE280_M1_YLE280_PlayBuzzerDelegate)) as YLE280_M1_YLE280_PlayBuzzerDelegate);
            if (YLE280_M1_YLE280_PlayBuzzer != null)
            {
                return YLE280_M1_YLE280_PlayBuzzer(inTime);
            }
            return 100;
        }

        /// <summary>
        /// Init uses this to fill the six-byte key buffers passed to YLE280_TransKey.
        /// </summary>
        private int UB_Str2Hex(byte[] inStr, byte[] outHex)
        {
            YLE280_M1_UB_Str2Hex = (Invoke("UB_Str2Hex", typeof(YLE280_M1_UB_Str2HexDelegate)) as YLE280_M1_UB_Str2HexDelegate);
            if (YLE280_M1_UB_Str2Hex != null)
            {
                return YLE280_M1_UB_Str2Hex(inStr, outHex);
            }
            return 100;
        }

        /// <summary>
        /// Init ignores this status; only the authentication that follows is checked.
        /// </summary>
        private int YLE280_TransKey(int inSectorNo, byte[] inKeybuff)
        {
            YLE280_M1_YLE280_TransKey = (Invoke("YLE280_TransKey", typeof(YLE280_M1_YLE280_TransKeyDelegate)) as YLE280_M1_YLE280_TransKeyDelegate);
            if (YLE280_M1_YLE280_TransKey != null)
            {
                return YLE280_M1_YLE280_TransKey(inSectorNo, inKeybuff);
            }
            return 100;
        }

        private int YLE280_Authentication(int inSectorNo, int inBlockNo, int inMode)
        {
            YLE280_M1_YLE280_Authentication = (Invoke("YLE280_Authentication", typeof(YLE280_M1_YLE280_AuthenticationDelegate)) as YLE280_M1_YLE280_AuthenticationDelegate);
            if (YLE280_M1_YLE280_Authentication != null)
            {
                return YLE280_M1_YLE280_Authentication(inSectorNo, inBlockNo, inMode);
            }
            return 100;
        }

        private int YLE280_HaltCard()
        {
            YLE280_M1_YLE280_HaltCard = (Invoke("YLE280_HaltCard", typeof(YLE280_M1_YLE280_HaltCardDelegate)) as YLE280_M1_YLE280_HaltCardDelegate);
            if (YLE280_M1_YLE280_HaltCard != null)
            {
                return YLE280_M1_YLE280_HaltCard();
            }
            return 100;
        }

        private int YLE280_ReadBlock(int inBlockNo, byte[] readBuff, int inMode)
        {
            YLE280_M1_YLE280_ReadBlock = (Invoke("YLE280_ReadBlock", typeof(YLE280_M1_YLE280_ReadBlockDelegate)) as YLE280_M1_YLE280_ReadBlockDelegate);
            if (YLE280_M1_YLE280_ReadBlock != null)
            {
                return YLE280_M1_YLE280_ReadBlock(inBlockNo, readBuff, inMode);
            }
            return 100;
        }

        /// <summary>
        /// ReadBlock passes 30 input bytes and a 60-byte output, twice the input length.
        /// </summary>
        private int UB_Hex2Str(byte[] inHex, int inLen, byte[] outStr)
        {
            YLE280_M1_UB_Hex2Str = (Invoke("UB_Hex2Str", typeof(YLE280_M1_UB_Hex2StrDelegate)) as YLE280_M1_UB_Hex2StrDelegate);
            if (YLE280_M1_UB_Hex2Str != null)
            {
                return YLE280_M1_UB_Hex2Str(inHex, inLen, outStr);
            }
            return 100;
        }

        private int YLE280_WriteBlock(int inBlockNo, byte[] writeBuff, int inMode)
        {
            YLE280_M1_YLE280_WriteBlock = (Invoke("YLE280_WriteBlock", typeof(YLE280_M1_YLE280_WriteBlockDelegate)) as YLE280_M1_YLE280_WriteBlockDelegate);
            if (YLE280_M1_YLE280_WriteBlock != null)
            {
                return YLE280_M1_YLE280_WriteBlock(inBlockNo, writeBuff, inMode);
            }
            return 100;
        }
    }
}
