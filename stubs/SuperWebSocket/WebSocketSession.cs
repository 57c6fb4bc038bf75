// Stand-in for SuperWebSocket's WebSocketSession (the package is not served here): one connected
// client, as a websocket-sharp behaviour that reports to the WebSocketServer stand-in.
using WebSocketSharp;
using WebSocketSharp.Server;

namespace SuperWebSocket
{
    public class WebSocketSession : WebSocketBehavior
    {
        internal WebSocketServer Server { get; set; }

        public string SessionID
        {
            get { return ID; }
        }

        public new void Send(string message)
        {
            base.Send(message);
        }

        protected override void OnOpen()
        {
            Server.OnSessionConnected(this);
        }

        protected override void OnMessage(MessageEventArgs e)
        {
            if (e.IsText)
            {
                Server.OnMessageReceived(this, e.Data);
            }
        }

        protected override void OnClose(CloseEventArgs e)
        {
            Server.OnSessionClosed(this);
        }
    }
}
