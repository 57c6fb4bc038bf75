/*
 * Runs a WebSocket server in which each text message is a JSON command. Its type field names a
 * public method on WebSocketController, Data is passed as that method's single argument, and the
 * return value is sent back as JSON on the same session. Parsing and dispatch run on a task rather
 * than the receive handler, and a new controller instance serves each message. Start binds the
 * port given to the constructor. Connections and disconnections are only logged.
 */
using log4net;
using LocalService.Service.Model;
using LocalService.Service.Service;
using Newtonsoft.Json;
using System;
using System.Reflection;
using System.Threading.Tasks;
using SuperSocket.SocketBase;
using SuperWebSocket;

namespace LocalService.Service.WebSocket
{
    public class WebSocketService
    {
        private int fPort;
        private WebSocketServer ws;
        private ILog log = null;

        public WebSocketService(int port)
        {
            log = LogManager.GetLogger(GetType());
            fPort = port;
            ws = new WebSocketServer();
            ws.NewMessageReceived += Ws_NewMessageReceived;
            ws.NewSessionConnected += Ws_NewSessionConnected;
            ws.SessionClosed += Ws_SessionClosed;
        }

        private void Ws_NewMessageReceived(WebSocketSession session, string value)
        {
            // Drops messages that are exactly "1" before they are logged or parsed.
            if ("1".Equals(value))
            {
                return;
            }

            log.Info("websocket服务接收消息：" + value);
            // Dispatch runs off the receive thread, so the task's exceptions are logged here, and
            // replies to one session may go out in a different order than its requests came in.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    var msg = JsonConvert.DeserializeObject<WebSocketMsg>(value);
                    NewMessageReceived(session, msg);
                }
                catch (Exception ex)
                {
                    log.Error("Ws_NewMessageReceived", ex);
                }
            });
        }

        private void NewMessageReceived(WebSocketSession session, WebSocketMsg msg)
        {
            if (msg == null || string.IsNullOrEmpty(msg.type))
            {
                log.Info("找不到类型：" + (msg == null ? null : msg.type));
                return;
            }

            try
            {
                // Each message gets a fresh controller, so no instance state carries over from one
                // message to the next.
                var instance = Activator.CreateInstance(typeof(WebSocketController)) as WebSocketController;

                // Looks up the name case-sensitively among public methods only, and a name with
                // several overloads throws AmbiguousMatchException, which is logged below.
                var methinfo = typeof(WebSocketController).GetMethod(msg.type);
                log.Info("meth：" + (methinfo == null ? null : methinfo.Name));
                if (methinfo == null)
                {
                    log.Info("无法找到方法：" + msg.type);
                    return;
                }

                // The target method must accept a single argument compatible with Data, or Invoke
                // throws and no reply is sent.
                var ret = methinfo.Invoke(instance, new object[] { msg.Data });
                // A method that returns void or null leaves ret null, so this line throws and the
                // session gets no reply.
                log.Info("Ret：" + ret.GetType().Name);
                var res = JsonConvert.SerializeObject(ret);

                log.Info("websocket服务返回消息：" + res);

                session.Send(res);
            }
            catch (Exception ex)
            {
                log.Error("NewMessageReceived", ex);
            }
        }

        private void Ws_NewSessionConnected(WebSocketSession session)
        {
            log.Info("websocket服务有客户连接：" + session.SessionID);
        }

        private void Ws_SessionClosed(WebSocketSession session, CloseReason value)
        {
            log.Info("websocket服务有客户断开链接：" + session.SessionID);
        }

        public void Stop()
        {
            log.Info("websocket服务已停止  1");
            ws.Stop();
            log.Info("websocket服务已停止   2");
        }

        public void Start()
        {
            log.Info("websocket服务已启动  1");
            // If Setup fails for the port, Start is skipped, and the only sign of it is that
            // "ws.Start() " is missing from the log.
            if (ws.Setup(fPort))
            {
                log.Info("ws.Start() ");
                ws.Start();
            }
            log.Info("websocket服务已启动  2");
        }
    }
}
