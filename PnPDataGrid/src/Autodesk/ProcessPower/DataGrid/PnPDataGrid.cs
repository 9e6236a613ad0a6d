using System;

namespace Autodesk.ProcessPower.DataGrid
{

    /// <summary>
    /// Represents the method that will handle enum call back.
    /// </summary>
    public delegate bool CallBack(nint hwnd, int lParam);
    
}
