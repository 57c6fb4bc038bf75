/*
 * Holds a payload together with a success flag and a message.
 */
namespace LocalService.Service.Models
{
    public class JsonResponse
    {
        public object Data { get; set; }

        public bool IsSuccess { get; set; }

        public string Message { get; set; }
    }
}
