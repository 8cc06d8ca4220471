/*
 * Signature for pre-navigation event handlers, receiving the sender and event details.
 */
namespace nsBELLATIA.nsWebBrowser
{
  public delegate void TDWebBrowserExt_OnBeforeNavigateHandler(
    object sender,
    TDWebBrowserExt_OnBeforeNavigateEventArg e);
}
