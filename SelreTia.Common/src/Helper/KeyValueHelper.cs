/*
 * Holds one process-wide IKeyValueHelper, which startup code must register through
 * SetImplementation before Instance is read. IsInitialized lets callers check for it without the
 * exception.
 */
namespace SelreTia.Common.Helper;

using SelreTia.Common.Interfaces;

public static class KeyValueHelper
{
    private static IKeyValueHelper? _implementation;

    public static void SetImplementation(IKeyValueHelper implementation)
    {
        // A later call replaces the earlier implementation, and null is rejected.
        _implementation = implementation ?? throw new ArgumentNullException(nameof(implementation));
    }

    public static IKeyValueHelper Instance
    {
        get
        {
            if (_implementation == null)
                throw new InvalidOperationException("No KeyValueHelper implementation has been set. Call KeyValueHelper.SetImplementation() during application startup.");
            return _implementation;
        }
    }

    public static bool IsInitialized => _implementation is not null;
}
