// Platzhalter für SHDocVw.tagREADYSTATE aus der Interop des Internet Explorers. Der Internet
// Explorer ist hier nicht vorhanden.
namespace SHDocVw
{
  public enum tagREADYSTATE
  {
    READYSTATE_UNINITIALIZED = 0,
    READYSTATE_LOADING = 1,
    READYSTATE_LOADED = 2,
    READYSTATE_INTERACTIVE = 3,
    READYSTATE_COMPLETE = 4,
  }
}
