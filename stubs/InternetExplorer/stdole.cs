// Platzhalter für stdole.IDispatch aus der OLE-Automation-Interop des Internet Explorers: eine
// leere Schnittstelle. Der Internet Explorer ist hier nicht vorhanden.
namespace stdole
{
  public interface IDispatch
  {
  }
}
