/*
 * Signature for window-close event handlers; only the sender is passed.
 */
namespace nsBELLATIA.nsWebBrowser
{
  public delegate void TOnWindowClose(object sender);
}
