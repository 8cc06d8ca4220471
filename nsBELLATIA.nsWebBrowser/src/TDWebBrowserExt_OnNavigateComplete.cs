/*
 * Signature for navigation-complete event handlers; only the sender is passed.
 */
namespace nsBELLATIA.nsWebBrowser
{
  public delegate void TDWebBrowserExt_OnNavigateComplete(object sender);
}
