using System;
using AxSHDocVw;

namespace nsBELLATIA.nsWebBrowser
{
    /// <summary>
    /// EventArgs für Ereignisbehandlungsroutine OnNewWindow
    /// </summary>
    public class TDWebBrowserExt_OnNewWindowEventArg : System.EventArgs
    {
        /// <summary>
        /// AxSHDocVw.DWebBrowserEvents2_NewWindow2Event
        /// </summary>
        private AxSHDocVw.DWebBrowserEvents2_NewWindow2Event _eEvent;

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="AEventArg">AxSHDocVw.DWebBrowserEvents2_NewWindow2Event</param>
        public TDWebBrowserExt_OnNewWindowEventArg(AxSHDocVw.DWebBrowserEvents2_NewWindow2Event AEventArg)
        {
            // The wrapper stores the event itself, so changes to Cancel and PPDisp are written
            // into the original event and reach the browser.
            _eEvent = AEventArg;
        }

        /// <summary>
        /// Cancel ("OK")
        /// </summary>
        public bool Cancel
        {
            get { return _eEvent.cancel; }
            set { _eEvent.cancel = value; }
        }

        /// <summary>
        /// Object Interface
        /// </summary>
        public object PPDisp
        {
            get { return _eEvent.ppDisp; }
            // Handlers can set their own browser object here as the target for the new window.
            set { _eEvent.ppDisp = value; }
        }
    }
}
