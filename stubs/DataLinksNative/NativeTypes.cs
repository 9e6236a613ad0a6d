// Stand-in for the native data-links engine's pointer types. The native engine cannot be had: behind
// each pointer type is a small struct holding an int handle into a static table of managed state.
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

[assembly: InternalsVisibleTo("Stub.Host")]
[assembly: InternalsVisibleTo("Tests")]

/// <summary>The native manager's implementation object.</summary>
public struct AcPpDataLinksManagerImp { internal int Id; }

/// <summary>The native manager; it shares its state with its implementation object.</summary>
internal struct AcPpDataLinksManager { internal int Id; }

/// <summary>A drawing database; the pointer is the CAD stand-in's handle to the managed Database and is never read.</summary>
internal struct AcDbDatabase { }

/// <summary>The native listener that calls back into a managed DataLinksManager.</summary>
internal struct DataLinksOperationListener { internal int Id; }

internal enum _EPpDataLinksStatus
{
    ePpDataLinksStatus_Success = 0,
    ePpDataLinksStatus_Failed = 1,
    ePpDataLinksStatus_NullPointer = 2,
    ePpDataLinksStatus_InvalidArgument = 3,
    ePpDataLinksStatus_NotFound = 4,
    ePpDataLinksStatus_DrawingNotEnlisted = 5,
    ePpDataLinksStatus_ReadOnlyDrawing = 6,
    ePpDataLinksStatus_AlreadyLinked = 7,
    ePpDataLinksStatus_DuplicatedTag = 8,
}

internal enum _EPpTagRegistryAction
{
    ePpTagRegistryAction_Undefined = 0,
    ePpTagRegistryAction_AssignButCandidateTag = 1,
}

/// <summary>The table of managed state behind the native pointers.</summary>
internal static unsafe class NativeHandles
{
    private static readonly Dictionary<int, object> s_table = new Dictionary<int, object>();
    private static int s_next = 1;

    internal static int* Alloc(object state)
    {
        int* p = (int*)Marshal.AllocHGlobal(sizeof(int));
        lock (s_table)
        {
            *p = s_next++;
            s_table[*p] = state;
        }
        return p;
    }

    internal static object Get(void* p)
    {
        if (p == null)
            return null;
        lock (s_table)
        {
            object state;
            return s_table.TryGetValue(*(int*)p, out state) ? state : null;
        }
    }

    internal static void Free(void* p)
    {
        if (p == null)
            return;
        lock (s_table)
            s_table.Remove(*(int*)p);
        Marshal.FreeHGlobal((IntPtr)p);
    }
}
