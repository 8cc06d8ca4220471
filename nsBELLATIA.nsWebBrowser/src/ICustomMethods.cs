/*
 * Dispatch-based interface exposing one parameterless method, windowclosevent, to callers.
 */
namespace nsBELLATIA.nsWebBrowser
{
  public interface ICustomMethods : stdole.IDispatch
  {
    void windowclosevent();
  }
}
