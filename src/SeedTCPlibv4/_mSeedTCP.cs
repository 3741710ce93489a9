/*
 * Declares the IDispatch-only COM interface through which late-bound clients call the library's
 * TCP methods, most of them keyed by a connection index. Each method is reached through the fixed
 * DispId placed above it.
 */
using System.Runtime.InteropServices;

namespace SeedTCPlibv4
{
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface _mSeedTCP
    {
        [DispId(2)]
        int Init(int MaxNrConnections);
        /// <summary>
        /// HostList is passed by reference, so COM marshals the array both ways.
        /// </summary>
        [DispId(3)]
        string[] Scan(ref string[] HostList, int Port, int msTimeout, bool Blocking);
        [DispId(4)]
        int Connect(int ConnectionIndex, string Host, int Port, int msTimeout);
        [DispId(5)]
        int WriteCommand(int ConnectionIndex, ref byte[] cmdBuf);
        [DispId(6)]
        int ReadCommandResponse(int ConnectionIndex, ref byte[] cmdBuf, int msTimeout);
        [DispId(7)]
        int Disconnect(int ConnectionIndex);
        [DispId(8)]
        bool IsConnected(int ConnectionIndex);
        [DispId(9)]
        string[] HostAddresses();
    }
}
