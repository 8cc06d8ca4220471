using System;
using mshtml;
using System.Windows.Forms;

namespace nsBELLATIA.nsWebBrowser
{
    /// <summary>
    /// Enthält die Daten für ein Formular-Feld
    /// </summary>
    public class TFormFieldInfo
    {
        /// <summary>
        /// Name der Eingabevariablen
        /// </summary>
        private string _sName = string.Empty;
        /// <summary>
        /// Wert der Eingabevariablen
        /// </summary>
        private string _sValue;
        /// <summary>
        /// Gibt an, ob es sich bei dem Formularfeld um ein FileUpload-Control handelt
        /// </summary>
        private bool _bIsFile;

        internal TFormFieldInfo(string AName, string AValue, bool AIsFile)
        {
            _sName = AName;
            _sValue = AValue;
            _bIsFile = AIsFile;
        }

        /// <summary>
        /// Liest die Werte der Formularfelder aus
        /// </summary>
        /// <param name="AHTMLElement">mshtml.IHTMLElement</param>
        /// <returns>TFormFieldInfo oder null</returns>
        internal static TFormFieldInfo CreateFormFieldInfo(IHTMLDocument2 AHTMLDocument, IHTMLElement AHTMLElement)
        {
            if (AHTMLElement == null) return null;
            try
            {
                IHTMLInputElement inpEl = AHTMLElement as IHTMLInputElement;
                if (inpEl != null)
                {
                    string strType = inpEl.type;
                    if (string.IsNullOrEmpty(strType))
                    {
                        // An input without a type attribute is captured as a plain text field.
                        return new TFormFieldInfo(inpEl.name, inpEl.value, false);
                    }

                    strType = strType.Trim().ToUpper();
                    if (strType == "CHECKBOX")
                    {
                        // Only checked checkboxes are submitted, and they submit their default
                        // value.
                        if (!inpEl.@checked) return null;
                        return new TFormFieldInfo(inpEl.name, inpEl.defaultValue, false);
                    }
                    else if (strType == "FILE")
                    {
                        return new TFormFieldInfo(inpEl.name, inpEl.value, true);
                    }
                    else if (strType == "TEXT" || strType == "HIDDEN" || strType == "PASSWORD")
                    {
                        return new TFormFieldInfo(inpEl.name, inpEl.value, false);
                    }
                    // Submit- oder ImageButton der anderen Schaltknöpfe, die mit submit senden
                    // Nur nehmen, wenn mit ihm das Formular gesendet wird
                    else if (strType == "SUBMIT" || strType == "BUTTON" || strType == "RESET" || strType == "IMAGE")
                    {
                        // A button counts only when it is the focused element, meaning the one
                        // that sent the form. With no document, every button is taken.
                        if (AHTMLDocument == null || AHTMLDocument.activeElement == AHTMLElement)
                        {
                            return new TFormFieldInfo(inpEl.name, inpEl.value, false);
                        }
                    }
                }
                IHTMLSelectElement selEl = AHTMLElement as IHTMLSelectElement;
                if (selEl != null)
                {
                    int intSelIndex = selEl.selectedIndex;
                    // A select element with nothing selected (index -1) contributes no field.
                    if (intSelIndex < 0) return null;
                    IHTMLOptionElement selOption = selEl.item(intSelIndex, null) as IHTMLOptionElement;
                    if (selOption != null)
                    {
                        // we dont want the real name here, because the asp webforms combobox-viewstate-mechanism
                        // parses the formfields from new post
                        return new TFormFieldInfo(selEl.name, selOption.text, false);
                    }
                }
                IHTMLTextAreaElement taEl = AHTMLElement as IHTMLTextAreaElement;
                if (taEl != null)
                {
                    return new TFormFieldInfo(taEl.name, taEl.value, false);
                }
            }
            catch { }
            return null;
        }

        public string Name
        {
            get { return _sName; }
        }

        public string Value
        {
            get { return _sValue; }
        }

        public bool IsFile
        {
            get { return _bIsFile; }
        }

    }
}
