using System.Text;

namespace NetSpeedMonitor.Core.Diagnostics;

/// <summary>
/// Tiny file logger for rare, actionable problems (storage that could not be read, a refresh
/// that kept failing). Never throws — logging must not be able to break monitoring or startup.
/// The file is rotated once it grows beyond ~512 KB.
/// </summary>
public static class Logger
{
    private const long MaxBytes = 512 * 1024;
    private static readonly object Gate = new();

    /// <summary>Full path of the log file. Useful for pointing users at it.</summary>
    public static string LogFile => Path.Combine(AppPaths.DataDirectory, "error.log");

    /// <summary>Appends one diagnosed problem. Safe to call from any thread.</summary>
    public static void Error(string message, Exception? ex = null)
    {
        try
        {
            // One lock covers rotation and append so two threads can't both rotate the file, or
            // write into it while it is being moved.
            lock (Gate)
            {
                Directory.CreateDirectory(AppPaths.DataDirectory);
                var file = new FileInfo(LogFile);
                // Rotation keeps at most one older file, so disk use stays near twice MaxBytes.
                // The check runs before the write, so the current file can briefly grow past the
                // limit by one entry.
                if (file.Exists && file.Length > MaxBytes)
                {
                    string rotated = LogFile + ".old";
                    // File.Delete does not throw when the file is absent, and File.Move would fail
                    // if the ".old" target still existed.
                    File.Delete(rotated);
                    File.Move(LogFile, rotated);
                }

                var sb = new StringBuilder();
                sb.Append(DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")).Append("  ").AppendLine(message);
                if (ex != null)
                    sb.AppendLine(ex.ToString());
                // Any failure here, whether the folder can't be created, the file is locked or the
                // disk is full, is swallowed by the catch below, and that message is lost.
                File.AppendAllText(LogFile, sb.ToString(), Encoding.UTF8);
            }
        }
        catch
        {
            // Logging is best-effort by definition.
        }
    }
}
