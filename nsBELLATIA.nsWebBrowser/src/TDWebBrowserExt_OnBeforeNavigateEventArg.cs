using System;
using System.Collections.Generic;
using System.Text;
using AxSHDocVw;
using mshtml;

namespace nsBELLATIA.nsWebBrowser
{
    /// <summary>
    /// EventArgs für Ereignisbehandlungsroutinen OnBeforeNavigate
    /// </summary>
    public class TDWebBrowserExt_OnBeforeNavigateEventArg : System.EventArgs
    {
        /// <summary>
        /// AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event
        /// </summary>
        private AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event _eEvent;
        /// <summary>
        /// Encoding zur Umwandlung der Postdata
        /// </summary>
        private Encoding _encCharset;
        /// <summary>
        /// Aktuelles Document
        /// </summary>
        private IHTMLDocument2 _htmlDoc2;

        /// <summary>
        /// Extrahiert die Id des Formulars aus den PostData. 
        /// </summary>
        /// <remarks>
        /// Da der Internet Explorer keine eindeutige FormId angibt, wann eine
        /// Seite per Submit aufgerufen wurde, wird, sprich wann die Seite per Link
        /// aufgerufen wurde, müssen die FormIds aus den PostData ausgelesen werden.
        /// </remarks>
        /// <param name="APostData">Die Postdata</param>
        /// <returns>Die Id des Formulars oder null</returns>
        private string GetFormIdFromPostData(string APostData) {
            if (APostData == null || APostData == string.Empty) return null;
            // The search is case-insensitive for "FORMID". The value is taken from the line after
            // the next blank line. For example, in ...name="FormId"\r\n\r\nf1\r\n the value is
            // "f1".
            int intPos = APostData.ToUpper().IndexOf("FORMID");
            if (intPos < 0) return null;

            int intPosStart = APostData.IndexOf("\r\n\r\n", intPos);
            if (intPosStart < 0) return null;
            // \r\n\r\n muss ebenfalls berücksichtigt werden
            intPosStart += 4;

            int intPosEnd = APostData.IndexOf("\r\n", intPosStart);
            if (intPosEnd < 0) return null;

            string strFormId = APostData.Substring(intPosStart, intPosEnd - intPosStart).Trim(new char[] { '"' });
            strFormId = strFormId.Trim();
            if (strFormId == null || strFormId == string.Empty) return null;

            return strFormId;
        }

        /// <summary>
        /// Ermittelt das gesendete Formular bei einem MultiPart-Request anhand
        /// der in den Postdata gesendeten FormId
        /// </summary>
        /// <returns></returns>
        private IHTMLFormElement GetSubmittedMultiPartForm()
        {
            string strFormId = GetFormIdFromPostData(PostData);
            if (strFormId == null) return null;
            return GetFormByElementId(strFormId);
        }

        /// <summary>
        /// Liefert alle Formularfelder des übergebenen Formulars
        /// </summary>
        /// <param name="AForm">mshtml.IHTMLFormElement</param>
        /// <returns>Array Of TFormFieldInfo</returns>
        private TFormFieldInfo[] ExtractFormFields(IHTMLFormElement AForm)
        {
            List<TFormFieldInfo> lstFormFields = new List<TFormFieldInfo>();
            if (AForm == null) return lstFormFields.ToArray();

            bool bActiveElementAsFormField = false;
            // Alle Formularfelder durchforsten
            for (int i = 0; i < AForm.length; i++)
            {
                IHTMLElement he = AForm.item(i, null) as IHTMLElement;

                if (he != null)
                {
                    // Records whether the focused element belongs to the form, so it is not added
                    // twice below.
                    if (_htmlDoc2 != null && _htmlDoc2.activeElement == he)
                    {
                        bActiveElementAsFormField = true;
                    }

                    TFormFieldInfo o = TFormFieldInfo.CreateFormFieldInfo(_htmlDoc2, he);
                    if (o != null)
                    {
                        lstFormFields.Add(o);
                    }
                }
            }

            // ActiveElement ist oft kein Element im Formular!?
            if (!bActiveElementAsFormField && _htmlDoc2 != null && _htmlDoc2.activeElement != null)
            {
                TFormFieldInfo o = TFormFieldInfo.CreateFormFieldInfo(_htmlDoc2, _htmlDoc2.activeElement);
                if (o != null)
                {
                    lstFormFields.Add(o);
                }
            }

            // Liste in Array of TFormFieldInfo wandeln
            return lstFormFields.ToArray();
        }


        /// <summary>
        /// Ermittelt das gesendete Formular anhand des uebergebenen Elementnamen
        /// </summary>
        /// <param name="AFormId">Elementname, von dem das Formular zu ermitteln ist</param>
        /// <returns>IHTMLFormElement</returns>
        private IHTMLFormElement GetFormByElementId(string AFormId)
        {
            if (AFormId == null || AFormId == string.Empty) return null;

            IHTMLDocument3 document3 = _htmlDoc2 as IHTMLDocument3;
            if (document3 == null) return null;
            return document3.getElementById(AFormId) as IHTMLFormElement;
        }

        /// <summary>
        /// Konstruktor
        /// </summary>
        /// <param name="AEventArg">AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event</param>
        /// <param name="ACharset">Charset, u.a. für Umwandlung der Postdata</param>
        /// <param name="AHTMLDoc">Document</param>
        public TDWebBrowserExt_OnBeforeNavigateEventArg(AxSHDocVw.DWebBrowserEvents2_BeforeNavigate2Event AEventArg, string ACharset, IHTMLDocument2 AHTMLDoc)
        {
            _eEvent = AEventArg;
            _htmlDoc2 = AHTMLDoc;

            // Postdata enhalten UTF8-Bytes, daher imm#Fall die Direktumwandlung implementieren
            if (ACharset == null || ACharset == "" 
              || ACharset.ToUpper().Trim() == "UNICODE" 
              || ACharset.ToUpper().Trim() == "UTF-16")
            {
                _encCharset = System.Text.Encoding.UTF8;
            }
            else
            {
                _encCharset = System.Text.Encoding.GetEncoding(ACharset);
            }
        }

        /// <summary>
        /// Formularfelder auslesen
        /// </summary>
        /// <returns></returns>
        public TFormFieldInfo[] ReadFormFields()
        {
            // Returns null for requests that are not multipart. Multipart requests whose form
            // cannot be found return an empty array.
            if (!IsMultiPartFormData) return null;
            if (_htmlDoc2 == null) return new TFormFieldInfo[0];

            IHTMLFormElement form = GetSubmittedMultiPartForm();
            if (form == null) return new TFormFieldInfo[0];
            return ExtractFormFields(form);
        }

        /// <summary>
        /// Cancel (OK)
        /// </summary>
        public bool Cancel
        {
            get { return _eEvent.cancel; }
            set { _eEvent.cancel = value; }
        }

        /// <summary>
        /// Ziel-Url
        /// </summary>
        public UriBuilder Url
        {
            get
            {
                string strUrl = _eEvent.uRL as string;
                if (strUrl != null)
                {
                    // Diese Urls haben Probleme wenn sie weiter an System.Uri-Konstruktor übergeben werden...
                    if (strUrl.ToUpper().IndexOf("ABOUT:BLANK") > -1) return null;

                    // Bei (Applikations-)Downloads angewand: Dabei wird die Datei u.U. im Temp-Verzeichnis gespeichert
                    // Diese erhält einen Namen mit einem "___" im Namen
                    // Bei Übergabe an UriBuilder gibt es dann einen Fehler (Ungültige Url), also "komischen Pfad" vorher abschneiden!
                    int intPosMaske = strUrl.IndexOf("___");
                    if (intPosMaske > -1) strUrl = "file:///" + strUrl.Substring(intPosMaske + 3);
                }

                try
                {
                    // A null uRL reaches this point and throws, and the catch then returns null.
                    return new UriBuilder(strUrl);
                }
                catch (Exception)
                {
                    // Wenn eine fehlerhafte Url übergeben wurde (zB über "Downloadassistent bzw. Windows-Firewall")
                    // gibt es Probleme, daher ist hier abzufangen
                    return null;
                }
            }
        }

        /// <summary>
        /// Ziel-Url Ankername
        /// </summary>
        public string AnchorName
        {
            get
            {
                string strAnchorname = "";
                string strUrl = _eEvent.uRL as string;
                if (strUrl != null)
                {
                    // The anchor is the text after the last "#", or empty when the address has no
                    // "#".
                    int intPos = strUrl.LastIndexOf("#");
                    if (intPos > -1)
                    {
                        strAnchorname = strUrl.Substring(intPos + 1);
                    }
                }
                return strAnchorname;
            }
        }

        /// <summary>
        /// Ziel (-Frame) wo Page geöffnet werden soll
        /// </summary>
        public string TargetFrameName
        {
            get { return _eEvent.targetFrameName as string; }
        }

        /// <summary>
        /// HTTP-Postheader
        /// </summary>
        public string Headers
        {
            get { return _eEvent.headers as string; }
        }

        /// <summary>
        /// HTTP-Postdata
        /// </summary>
        public string PostData
        {
            get
            {
                byte[] bRawPostData = _eEvent.postData as byte[];
                if (bRawPostData == null) return string.Empty;
                // '\0'-Zeichen entfernen, die vom Mozilla-Wert eingebaut werden (vorne und am Ende oder bei Formbasierung?)
                string strRawPostData = _encCharset.GetString(bRawPostData);
                // Strips every NUL character, including any inside the body.
                strRawPostData = strRawPostData.Replace("\0", "");
                return strRawPostData;
            }
        }

        public System.Text.Encoding PostDataEncoding
        {
            get { return _encCharset; }
        }

        /// <summary>
        /// Ist true, falls es sich um MultiPart-Form-Data-Request handelt
        /// </summary>
        public bool IsMultiPartFormData
        {
            get
            {
                string strHeaders = _eEvent.headers as string;
                // Kodierung steht im Header
                if (string.IsNullOrEmpty(strHeaders) || strHeaders.ToUpper().IndexOf("MULTIPART/FORM-DATA") < 0)
                {
                    return false;
                }
                return true;
            }
        }

    }
}
