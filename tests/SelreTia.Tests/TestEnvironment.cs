using System.Runtime.CompilerServices;

namespace SelreTia.Tests;

internal static class TestEnvironment
{
    /// <summary>
    /// LocalApplicationData follows XDG_DATA_HOME on Linux: every test of this run uses one fresh
    /// folder for it, set before any code reads the path.
    /// </summary>
    public static readonly string DataHome = Directory.CreateTempSubdirectory("selretia-data").FullName;

    [ModuleInitializer]
    internal static void Init() => Environment.SetEnvironmentVariable("XDG_DATA_HOME", DataHome);
}
