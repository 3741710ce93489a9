/*
 * Declares the IDispatch event interface through which COM clients receive ScanResponse callbacks.
 */
using System.Runtime.InteropServices;

namespace SeedTCPlibv4
{
    /// <summary>
    /// Event interface for mSeedTCP
    /// </summary>
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface mSeedTCPEvents
    {
        [DispId(1)]
        void ScanResponse(ref string[] HostFound);
    }
}
