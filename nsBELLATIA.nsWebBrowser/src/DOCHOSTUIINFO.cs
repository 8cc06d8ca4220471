/*
 * Native host UI information record, marshalled field by field in declared order.
 */
using System.Runtime.InteropServices;

namespace nsBELLATIA.nsWebBrowser
{
    public struct DOCHOSTUIINFO
    {
    public uint cbSize;
    public uint dwFlags;
    public uint dwDoubleClick;
    /// <summary>
    /// Both strings are marshalled as COM BSTRs.
    /// </summary>
    [MarshalAs(UnmanagedType.BStr)]
    public string pchHostCss;
    [MarshalAs(UnmanagedType.BStr)]
    public string pchHostNS;
  }
}
