/*
 * Appends timestamped lines to HTMLBrowserFrameworkUpdate.log in the application's startup folder,
 * and shows error message boxes.
 */
using System;
using System.IO;
using System.Windows.Forms;

namespace nsHTMLBrowserFramework {
    class TLogWriter {
		private StreamWriter _swLog;

		/// <summary>
		/// If the log cannot be opened, _swLog stays null and every later write and Close does
		/// nothing.
		/// </summary>
		public TLogWriter() {
			//Im Aktuellen Verzeichnis wird eine Log-Datei angelegt
			try {
                _swLog = new StreamWriter(Application.StartupPath + @"\HTMLBrowserFrameworkUpdate.log", true);
			}
			catch (System.Exception) {
				_swLog = null;
			}
		}

		public void ShowMessage(string AMessage) {
			MessageBox.Show(AMessage, "Fehler");
		}

		public void WriteLog(string AMessage) {
			if (_swLog == null) {
				return;
			}
			//Das aktuelle DateTime+Message in die Datei hängen
			string ds = DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss> ");
			_swLog.WriteLine(ds + AMessage);
		}

		public void WriteErrorLog(string AMessage) {
			if (_swLog == null) {
				return;
			}
			//Das aktuelle DateTime+Message in die Datei hängen
			string ds = DateTime.Now.ToString("dd-MM-yyyy HH-mm-ss> ");
			_swLog.WriteLine(ds + @"------------------------------------------------------------");
			_swLog.WriteLine(ds + @"Fehler: " + AMessage);
			_swLog.WriteLine(ds + @"------------------------------------------------------------");
		}


        public void Close() {
			if (_swLog == null) {
				return;
			}

            _swLog.Close();
			// Setting _swLog to null after closing makes a second Close and any later write do
			// nothing.
			_swLog = null;
        }
    }
}
