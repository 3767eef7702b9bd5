using System;

namespace Plugins.Socket
{
    public class BrowserMessageContainer
    {
        #region Fields
        private DateTime _retreived;
        private BrowserMessage _browserMessage;
        #endregion Fields

        #region Properties
        public BrowserMessage BrowserMessage
        {
            get
            {
                return this._browserMessage;
            }

            set
            {
                this._browserMessage = value;
            }
        }

        public bool IsValid
        {
            get
            {
                return ((DateTime.Now - this._retreived) < TimeSpan.FromMinutes(2));
            }
        }
        #endregion Properties

        #region Constructors
        public BrowserMessageContainer(BrowserMessage browserMessage)
        {            
            this.BrowserMessage = browserMessage;                
            this._retreived = DateTime.Now;
        }
        #endregion Constructors
    }
}
