/*
 * Signature for new-window event handlers, receiving the sender and event details.
 */
namespace nsBELLATIA.nsWebBrowser
{
  public delegate void TDWebBrowserExt_OnNewWindowHandler(
    object sender,
    TDWebBrowserExt_OnNewWindowEventArg e);
}
