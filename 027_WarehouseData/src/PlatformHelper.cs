using System.Diagnostics;
using System.Text;

namespace Warehouse.Data;

/// <summary>
/// The operating system the program runs on.
/// </summary>
public enum PlatformTypes
{
    Windows,
    Linux,
    MacOSX,
    // Other names of the systems above, with the same value.
    Win = Windows,
    Win32 = Windows,
    Unix = Linux,
    Mac = MacOSX,
    MacOS = MacOSX,
    macOS = MacOSX,
    MacOs = MacOSX,
    MacOsX = MacOSX,
    MacOX = MacOSX,
    OSX = MacOSX,
    OsX = MacOSX,
    OS_X = MacOSX,
    OS = MacOSX,
}

/// <summary>
/// Which system the program runs on, its version, and running other programs on it.
/// </summary>
public static class PlatformHelper
{
    /// <summary>The kernel version of macOS 11 (Big Sur), as <see cref="PlatformVersion"/> reports it there.</summary>
    public static readonly Version BigSur = new Version(20, 0);

    public static PlatformTypes Platform { get; } =
        Environment.OSVersion.Platform is PlatformID.Win32NT or PlatformID.Win32Windows or PlatformID.Win32S or PlatformID.WinCE ? PlatformTypes.Windows :
        Environment.OSVersion.Platform == PlatformID.MacOSX || Directory.Exists("/System/Library/CoreServices") ? PlatformTypes.MacOSX : PlatformTypes.Linux;

    public static bool IsWindows => Platform == PlatformTypes.Windows;

    public static Version PlatformVersion => Environment.OSVersion.Version;

    public static string PlatformVersionString => Environment.OSVersion.VersionString;

    /// <summary>
    /// Starts the program with the arguments in the folder (the current one when empty). With
    /// <paramref name="waitForExit"/> it waits for the program to end, appends what it wrote to
    /// <paramref name="output"/> when given, and returns its last line written; otherwise null.
    /// </summary>
    public static string RunApplication(string fileName, string arguments, bool useShellExecute, string workingDirectory, StringBuilder output, bool waitForExit)
    {
        bool capture = waitForExit && !useShellExecute;
        var info = new ProcessStartInfo(fileName, arguments ?? string.Empty) {
            UseShellExecute = useShellExecute,
            RedirectStandardOutput = capture,
            WorkingDirectory = string.IsNullOrEmpty(workingDirectory) ? Environment.CurrentDirectory : workingDirectory
        };
        using Process process = Process.Start(info);
        if (!waitForExit || process == null)
            return null;

        string written = capture ? process.StandardOutput.ReadToEnd() : string.Empty;
        process.WaitForExit();
        output?.Append(written);
        return written.Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).LastOrDefault();
    }
}
