// Stand-in for SuperSocket.SocketBase's CloseReason (the package is not served here): why a session ended.
namespace SuperSocket.SocketBase
{
    public enum CloseReason
    {
        ServerShutdown,
        ClientClosing
    }
}
