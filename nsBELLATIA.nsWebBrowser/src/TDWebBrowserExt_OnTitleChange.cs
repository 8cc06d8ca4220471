/*
 * Signature for title-change event handlers, passing the new title text and icon.
 */
using System.Drawing;

namespace nsBELLATIA.nsWebBrowser
{
  public delegate void TDWebBrowserExt_OnTitleChange(object sender, string ATitleText, Icon ATitleIcon);
}
