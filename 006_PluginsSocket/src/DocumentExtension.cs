using System;
using WebSocketSharp.Server;
using Newtonsoft.Json;
using WebSocketSharp;

namespace Plugins.Socket
{
    /// <summary>
    /// This class is used to handle the messaged send from the chrome plugin.
    /// </summary>
    public class DocumentExtension : WebSocketBehavior
    {
        public DocumentExtension()
        {
            IgnoreExtensions = true;
        }

        //Handles the incoming data from the chrome plugin.
        protected override void OnMessage(MessageEventArgs e)
        {
            BrowserMessage message = JsonConvert.DeserializeObject<BrowserMessage>(e.Data); 
            DocumentSocketServer.DocumentCache[message.ProcessName.ToLower()] = new BrowserMessageContainer(message);
        }

        protected override void OnOpen()
        {
        }

        protected override void OnClose(CloseEventArgs e)
        {
        }

        protected override void OnError(ErrorEventArgs e)
        {
        }
    }
}
