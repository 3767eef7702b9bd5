using ManicTime.Client.Tracker.EventTracking.Publishers.ApplicationTracking;

namespace Plugins.Socket
{
    public class SocketDocumentRetreiver  : IDocumentRetreiver
    {
        #region Fields
        private DocumentSocketServer _documentSocketServer;
        #endregion Fields

        #region Constructors        
        /// <summary>
        /// Initializes a new instance of the <see cref="SocketDocumentRetreiver" /> class.
        /// </summary>
        public SocketDocumentRetreiver()
        {
            this._documentSocketServer = new DocumentSocketServer();
        }
        #endregion Constructors

        //Retrieves the document information if possible.
        public DocumentInfo GetDocument(ApplicationInfo application)
        {
            return DocumentSocketServer.GetDocument(application.ProcessName);
        }
    }   
}
