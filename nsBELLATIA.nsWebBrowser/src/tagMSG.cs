/*
 * Managed form of the Win32 window message record, using mshtml's point type.
 */
using System;
using mshtml;

namespace nsBELLATIA.nsWebBrowser
{
    public struct tagMSG
    {
    public IntPtr hwnd;
    public uint message;
    public UIntPtr wParam;
    public IntPtr lParam;
    public uint time;
    public tagPOINT pt;
  }
}
