// Stand-in for SuperWebSocket's WebSocketServer (the package is not served here): only the members
// WebSocketService calls, handing the work on to websocket-sharp's server.
using System;
using SuperSocket.SocketBase;

namespace SuperWebSocket
{
    public class WebSocketServer
    {
        private WebSocketSharp.Server.WebSocketServer server;
        private bool stopping;

        public event Action<WebSocketSession, string> NewMessageReceived;
        public event Action<WebSocketSession> NewSessionConnected;
        public event Action<WebSocketSession, CloseReason> SessionClosed;

        /// <summary>
        /// Always true in this stub; SuperSocket's Setup returns false when the server cannot be
        /// set up.
        /// </summary>
        public bool Setup(int port)
        {
            server = new WebSocketSharp.Server.WebSocketServer(port);
            server.AddWebSocketService<WebSocketSession>("/", session => session.Server = this);
            return true;
        }

        public bool Start()
        {
            stopping = false;
            server.Start();
            return server.IsListening;
        }

        public void Stop()
        {
            stopping = true;
            server.Stop();
        }

        internal void OnSessionConnected(WebSocketSession session)
        {
            NewSessionConnected?.Invoke(session);
        }

        internal void OnMessageReceived(WebSocketSession session, string message)
        {
            NewMessageReceived?.Invoke(session, message);
        }

        internal void OnSessionClosed(WebSocketSession session)
        {
            SessionClosed?.Invoke(session, stopping ? CloseReason.ServerShutdown : CloseReason.ClientClosing);
        }
    }
}
