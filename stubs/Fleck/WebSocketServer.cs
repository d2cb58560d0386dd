// Stand-in for the Fleck WebSocket server (not served here): only the members VEHandler calls.
// The WebSocket work is handed to WebSocketSharp's server.
using System;
using WebSocketSharp;
using WebSocketSharp.Server;

namespace Fleck
{
    /// <summary>
    /// A client connected to the WebSocketServer.
    /// </summary>
    public interface IWebSocketConnection
    {
        Action OnOpen { get; set; }
        Action OnClose { get; set; }
        Action<string> OnMessage { get; set; }
        void Send(string message);
        void Close();
    }

    /// <summary>
    /// Listens on a ws:// location and hands each new connection to the Start callback.
    /// </summary>
    public class WebSocketServer : IDisposable
    {
        private readonly WebSocketSharp.Server.WebSocketServer server;

        public WebSocketServer(string location)
        {
            server = new WebSocketSharp.Server.WebSocketServer(location);
        }

        public void Start(Action<IWebSocketConnection> config)
        {
            server.AddWebSocketService<Connection>("/", connection => config(connection));
            server.Start();
        }

        public void Dispose()
        {
            server.Stop();
        }

        private class Connection : WebSocketBehavior, IWebSocketConnection
        {
            private Action onOpen, onClose;
            private Action<string> onMessage;

            Action IWebSocketConnection.OnOpen { get { return onOpen; } set { onOpen = value; } }
            Action IWebSocketConnection.OnClose { get { return onClose; } set { onClose = value; } }
            Action<string> IWebSocketConnection.OnMessage { get { return onMessage; } set { onMessage = value; } }

            void IWebSocketConnection.Send(string message) => Send(message);
            void IWebSocketConnection.Close() => Sessions.CloseSession(ID);

            protected override void OnOpen() => onOpen?.Invoke();
            protected override void OnClose(CloseEventArgs e) => onClose?.Invoke();
            protected override void OnMessage(MessageEventArgs e) => onMessage?.Invoke(e.Data);
        }
    }
}
