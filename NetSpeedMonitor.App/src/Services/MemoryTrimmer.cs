using System.Diagnostics;

namespace NetSpeedMonitor.App.Services;

/// <summary>Hands the idle widget's working set back to Windows; pages come back on demand.</summary>
public static class MemoryTrimmer
{
    public static void Trim()
    {
        try
        {
            using var process = Process.GetCurrentProcess();
            // -1 for both sizes asks Windows to page out as much of the process as it can.
            Native.SetProcessWorkingSetSize(process.Handle, new IntPtr(-1), new IntPtr(-1));
        }
        catch
        {
            // Trimming is only an optimisation.
        }
    }
}
