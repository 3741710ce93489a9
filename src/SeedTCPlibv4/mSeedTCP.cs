/*
 * Exposes the library to COM clients as one object that holds a fixed table of SeedTCP links
 * addressed by index, plus host scanning and a local address lookup. Init builds the table, and
 * every per-link method forwards to Connx[ConnectionIndex]. So Init must come first, and indexes
 * must stay below its count, or the array access throws. Scan creates a new SeedScan each time and
 * either waits for it or forwards its Completed event as ScanResponse.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Net;

namespace SeedTCPlibv4
{
    /// <summary>
    /// ClassInterfaceType.None means COM gets no generated class interface, so clients reach the
    /// methods through _mSeedTCP; ComSourceInterfaces publishes the events through mSeedTCPEvents.
    /// </summary>
    [ComSourceInterfaces(typeof(mSeedTCPEvents)), ClassInterface(ClassInterfaceType.None)]
    public class mSeedTCP : _mSeedTCP
    {

        // Event handlers declaration
        public delegate void ScanResponseEventHandler(ref string[] HostFound);

        // Events declaration
        private ScanResponseEventHandler ScanResponseEvent;
        public event ScanResponseEventHandler ScanResponse
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { ScanResponseEvent = (ScanResponseEventHandler)System.Delegate.Combine(this.ScanResponseEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { ScanResponseEvent = (ScanResponseEventHandler)System.Delegate.Remove(this.ScanResponseEvent, value); }
        }

        const int INIT_SUCCESS = 0;
        const int INIT_FAILED = 1;

        private SeedTCP[] Connx;

        // Default constructor
        public mSeedTCP()
        {
        }

        public int Init(int MaxNrConnections)
        {
            // With MaxNrConnections 1, as in the example, only index 0 is valid.
            Connx = new SeedTCP[MaxNrConnections];
            for (int i = 0; i < Connx.Length; i++)
                Connx[i] = new SeedTCP();
            return INIT_SUCCESS;
        }

        public string[] Scan(ref string[] HostList, int Port, int msTimeout, bool Blocking)
        {
            SeedScan Scn = new SeedScan();
            // The handler is attached before the thread starts, so a fast scan cannot finish
            // unseen; blocking scans raise no ScanResponse.
            if (!Blocking)
                Scn.Completed += new SeedScan.CompletedEventHandler(ScanCompletionHandler);
            Scn.StartAsync(HostList, Port, msTimeout);
            if (Blocking)
                return Scn.WaitScanCompletion();
            else
            {
                // The real host list arrives later through ScanResponse, raised on the scan
                // thread.
                return new string[] { "SCAN_IN_PROGRESS" };
            }
        }

        public int Connect(int ConnectionIndex, string Host, int Port, int msTimeout)
        {
            return Connx[ConnectionIndex].Connect(Host, Port, msTimeout);
        }

        public int Disconnect(int ConnectionIndex)
        {
            return Connx[ConnectionIndex].Disconnect();
        }

        public bool IsConnected(int ConnectionIndex)
        {
            return Connx[ConnectionIndex].IsConnected();
        }

        public int WriteCommand(int ConnectionIndex, ref byte[] cmdBuf)
        {
            return Connx[ConnectionIndex].WriteCommand(ref cmdBuf);
        }

        public int ReadCommandResponse(int ConnectionIndex, ref byte[] cmdBuf, int msTimeout)
        {
            return Connx[ConnectionIndex].ReadCommandResponse(ref cmdBuf, msTimeout);
        }

        public string[] HostAddresses()
        {
            // Resolves this machine's own name and returns every address it maps to, as strings.
            IPHostEntry entry = Dns.GetHostByName(Dns.GetHostName());
            IPAddress[] hostAddresses = entry.AddressList;
            string[] HostAddr = new string[hostAddresses.Length];
            for (int i = 0; i < hostAddresses.Length; i++)
                HostAddr[i] = hostAddresses[i].ToString();
            return HostAddr;
        }

        private void ScanCompletionHandler(ref string[] HostFound)
        {
            if (ScanResponseEvent != null)
            {
                ScanResponseEvent(ref HostFound);
            }
        }
    }
}
