using System;
using System.Timers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using WebSocketSharp.Server;
using WebSocketSharp;
using Finkit.ManicTime.Shared.Logging;
using Finkit.ManicTime.Shared.DocumentTracking;
using Finkit.ManicTime.Shared.Helpers;
using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    /// <summary>
    /// Handles to server part of the chrome interface.
    /// </summary>
    public class DocumentSocketServer
    {
        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="DocumentSocketServer" /> class.
        /// </summary>
        public DocumentSocketServer()
        {
            _port = 9880;
            DocumentCache = new ConcurrentDictionary<string, BrowserMessageContainer>();

            var timer = new System.Timers.Timer
            {
                AutoReset = true,
                Interval = 1100
            };
            timer.Elapsed += OnTimerElapsed;

            timer.Start();
            StartConnection();
        }
        #endregion Constructors

        #region Fields
        private static ConcurrentDictionary<string, BrowserMessageContainer> _documentCache;
        private int _port;
        private WebSocketServer _server;

        //new browsers will need to add new stuff here
        public static Dictionary<string, string> _mapProcessNames = new Dictionary<string, string> { { "google chrome", "chrome" } };
        #endregion Fields

        #region Properties
        /// <summary>
        /// Gets or sets the document cache.
        /// </summary>
        /// <value>
        /// The document cache.
        /// </value>
        public static ConcurrentDictionary<string, BrowserMessageContainer> DocumentCache
        {
            get
            {
                return _documentCache;
            }

            private set
            {
                _documentCache = value;
            }
        }
        #endregion Properties

        public static DocumentInfo GetDocument(string processName)
        {
            string browser = _mapProcessNames.GetValueOrDefault(processName.ToLower());

            if (browser == null)
            {
                browser = processName.ToLower();
            }
            
            BrowserMessageContainer result = DocumentCache.GetValueOrDefault(browser);

            if (result != null && result.BrowserMessage.Url != null && result.IsValid)
            {
                Uri uri = UrlHelper.ExtractUrl(result.BrowserMessage.Url);

                DocumentInfo document = new DocumentInfo()
                {
                    DocumentGroupName = uri.Host,
                    DocumentName = uri.ToString(),
                    DocumentType = DocumentTypes.WebSite,
                    Title = result.BrowserMessage.Title
                };

                return document;
            }

            return null;
        }

        public static bool IsPrivate(string processName)
        {
           string browser = _mapProcessNames.GetValueOrDefault(processName.ToLower());

            if (browser == null)
            {
                browser = processName.ToLower();
            }
            

            BrowserMessageContainer result = DocumentCache.GetValueOrDefault(browser);
            if (result != null && result.IsValid)
            {
                return result.BrowserMessage.IsPrivate == true;
            }

            return false;
        }

        private void OnTimerElapsed(object sender, ElapsedEventArgs e)
        {
            StartConnection();
        }

        private void StartConnection()
        {
            if (_server == null)
            {
                for (int i = 0; i < 100; i++)
                {
                    try
                    {
                        _server = new WebSocketServer($"ws://127.0.0.1:{_port + i}");
                        _server.Log.Level = LogLevel.Fatal;

                        _server.Log.Output = (data, _) => { ApplicationLog.WriteError(new System.Exception(data.ToString())); };

                        _server.AddWebSocketService<DocumentExtension>("/Documents");
                        ApplicationLog.WriteInfo("WebSocket Server running on " + (_port + i));

                        _server.Start();

                        break;

                    }
                    catch (Exception ex)
                    {
                        ApplicationLog.WriteError(ex);
                        _server = null;
                    }
                }
            }
        }
    }
}
