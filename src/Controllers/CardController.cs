/*
 * Exposes HTTP POST endpoints that read, write, send out and clear a card through a
 * device-specific operator. Each action first runs CheckRequest and, on failure, returns a
 * JsonResponse with IsSuccess false and the validation message without touching any device.
 * Otherwise it asks CardOperatorFactory for an operator keyed by DeviceType, copies the password,
 * port, sector and beep flag onto it, and then calls one operation. Any exception is caught and
 * its message returned with IsSuccess false. No state is kept between requests; a new operator is
 * built per call.
 */
using System.Collections.Generic;
using System.Web.Http;
using LocalService.Service.ICCard;
using LocalService.Service.Models.Card;
using LocalService.Service.Models;

namespace LocalService.Service.Controllers
{
    /// <summary>
    /// 实现ICC-IDCARD卡接口
    /// </summary>
    public class CardController : ApiController
    {
        /// <summary>
        /// Validates the fields shared by all card requests, in a fixed order, and stops at the
        /// first failure; on success the out message is an empty string.
        /// </summary>
        private bool CheckRequest(BaseCardRequest request, out string message)
        {
            // A null request is caught here and reports the sector message. The sector range is
            // inclusive, so 1 and 15 pass while 0 and 16 fail.
            if (request == null || request.CardArea < 1 || request.CardArea > 15)
            {
                message = "扇区必须是[1~15]之间的数字";
                return false;
            }
            // Device types are compared as exact strings, so "1" to "7" pass while "8", " 1" or
            // null fail.
            var deviceTypes = new List<string> { "1", "2", "3", "4", "5", "6", "7" };
            if (!deviceTypes.Contains(request.DeviceType))
            {
                message = "未支持的设备类型标识";
                return false;
            }
            var specialDeviceTypes = new List<string> { "7" };
            // An empty or null password is allowed only for device type "7"; every other type must
            // supply one.
            if (string.IsNullOrEmpty(request.CardPassword) && !specialDeviceTypes.Contains(request.DeviceType))
            {
                message = "密码参数不能为空";
                return false;
            }
            // Ports are also exact strings "0" to "4"; a value such as "5" or "01" is rejected.
            var ports = new List<string> { "0", "1", "2", "3", "4" };
            if (!ports.Contains(request.Port))
            {
                message = "错误的端口设置（0~4）";
                return false;
            }

            message = string.Empty;
            return true;
        }
        [HttpPost]
        public JsonResponse Read(ReadCardRequest request)
        {
            JsonResponse response = new JsonResponse();
            string message;
            if (!CheckRequest(request, out message))
            {
                response.IsSuccess = false;
                response.Message = message;
                return response;
            }

            try
            {
                // The operator must be configured before Read is called, because the read uses the
                // password, port, sector and beep flag set on it.
                BaseCardOperator cardOperator = CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;
                string card1 = null, card2 = null, card3 = null;
                // The three strings start as null and are filled by reference. Data is set even
                // when Read returns false, holding whatever the operator left in them. If Read
                // throws, Data is never set.
                response.IsSuccess = cardOperator.Read(ref card1, ref card2, ref card3);
                response.Data = new { CardStr1 = card1, CardStr2 = card2, CardStr3 = card3 };
            }
            catch (System.Exception ex)
            {
                // The exception text becomes the response message, so device errors reach the
                // caller as text rather than as an HTTP error.
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }
        [HttpPost]
        public JsonResponse Write(WriteCardRequest request)
        {
            JsonResponse response = new JsonResponse();

            string message;
            if (!CheckRequest(request, out message))
            {
                response.IsSuccess = false;
                response.Message = message;
                return response;
            }

            try
            {
                BaseCardOperator cardOperator = CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;
                // The three card strings are passed to the operator as they are; the success flag
                // is the operator's return value, and no Data is set.
                response.IsSuccess = cardOperator.Write(request.CardStr1, request.CardStr2, request.CardStr3);
            }
            catch (System.Exception ex)
            {
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }
        /// <summary>
        /// Takes the same request shape as Write and follows the same steps, but calls the
        /// operator's Sendout instead of Write.
        /// </summary>
        [HttpPost]
        public JsonResponse Sendout(WriteCardRequest request)
        {
            JsonResponse response = new JsonResponse();

            string message;
            if (!CheckRequest(request, out message))
            {
                response.IsSuccess = false;
                response.Message = message;
                return response;
            }

            try
            {
                BaseCardOperator cardOperator = CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;
                response.IsSuccess = cardOperator.Sendout(request.CardStr1, request.CardStr2, request.CardStr3);
            }
            catch (System.Exception ex)
            {
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }
        [HttpPost]
        public JsonResponse Clear(ClearCardRequest request)
        {
            JsonResponse response = new JsonResponse();

            string message;
            if (!CheckRequest(request, out message))
            {
                response.IsSuccess = false;
                response.Message = message;
                return response;
            }

            try
            {
                BaseCardOperator cardOperator = CardOperatorFactory.Create(request.DeviceType);
                cardOperator.CardPassword = request.CardPassword;
                cardOperator.Port = request.Port;
                cardOperator.CardArea = request.CardArea;
                cardOperator.IsBeep = request.IsBeep;
                // Clear needs no card strings; only the validated connection settings configured
                // above are used.
                response.IsSuccess = cardOperator.Clear();
            }
            catch (System.Exception ex)
            {
                response.IsSuccess = false;
                response.Message = ex.Message;
            }

            return response;
        }
    }
}
