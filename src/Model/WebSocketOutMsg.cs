/*
 * Reply envelope holding a status code, the handler's type name, typed Data and error text.
 */
namespace LocalService.Service.Model
{
    public class WebSocketOutMsg<T>
    {
        public int code { get; set; }
        public string type { get; set; }
        public T Data { get; set; }
        public string errmsg { get; set; }
    }
}
