/*
 * Pairs a message type name with an untyped payload.
 */
namespace LocalService.Service.Model
{
    public class WebSocketMsg
    {
        public string type { get; set; }
        public object Data { get; set; }
    }
}
