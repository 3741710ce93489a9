/*
 * Finds, on a background thread, which hosts in a list accept TCP connections on a port. Scan
 * first fires an asynchronous ping at every host, with each reply stored in PingedList under
 * PingLock. It then polls until the shared counter reaches the list length and tries a timed TCP
 * connect to every host that answered. The hosts that accepted go into Result, which Completed
 * receives and WaitScanCompletion returns once the thread ends. StartAsync must run before
 * WaitScanCompletion. HostFoundList keeps its entries across scans, so mSeedTCP creates a new
 * instance for each scan.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Net.Sockets;

namespace SeedTCPlibv4
{
    public class SeedScan
    {
        public delegate void CompletedEventHandler(ref string[] HostFound);
        // Event declaration
        private CompletedEventHandler CompletedEvent;
        public event CompletedEventHandler Completed
        {
            [MethodImpl(MethodImplOptions.Synchronized)]
            add { CompletedEvent = (CompletedEventHandler)System.Delegate.Combine(this.CompletedEvent, value); }
            [MethodImpl(MethodImplOptions.Synchronized)]
            remove { CompletedEvent = (CompletedEventHandler)System.Delegate.Remove(this.CompletedEvent, value); }
        }

        /// <summary>
        /// These are TryConnect's return codes; a host is added only on CONNECTION_SUCCESS.
        /// </summary>
        const int CONNECTION_SUCCESS = 0;
        const int CONNECTION_TIMEOUT = 1;
        const int CONNECTION_FAILED = 2;

        private string[] Result;
        private Thread ScanThread;

        private int NrHostPinged;
        /// <summary>
        /// Slots are filled in the order replies arrive, indexed by NrHostPinged, so they do not
        /// follow HostList order. An empty string marks a host that did not answer.
        /// </summary>
        private string[] PingedList;
        private readonly object PingLock = new object();

        private System.Collections.ArrayList HostFoundList;

        public SeedScan()
        {
            HostFoundList = new System.Collections.ArrayList();
        }
        
        public int StartAsync(string[] HostList, int Port, int Timeout)
        {
            // Returns at once. As a background thread, the scan does not keep the process alive if
            // the caller exits mid-scan.
            this.ScanThread = new Thread(() => this.Scan(HostList, Port, Timeout));
            this.ScanThread.IsBackground = true;
            this.ScanThread.Start();
            return 0;
        }
 
        private int Scan(string[] HostList, int Port, int Timeout)
        {
            int i, j;
            // Launch asynchronous ping service
            this.NrHostPinged = 0;
            this.PingedList = new string[HostList.Length];
            for (i = 0; i < HostList.Length; i++)
            {
                Ping(HostList[i], Timeout);
                Thread.Sleep(3);
            }
            // Wait until ping service acknowledged all host in list
            while (this.NrHostPinged < HostList.Length)
            {
                // Each host bumps NrHostPinged exactly once, either in Ping's catch or in
                // OnPingCompletion, and that is what lets this poll end.
                Thread.Sleep(10);
            }
            // Attemp TCP connection on all reachable host
            for (j = 0; j < HostList.Length; j++)
            {
                // Connects run one after another, so each answering host with nothing on the port
                // adds about Timeout ms to the scan.
                if (!string.IsNullOrEmpty(this.PingedList[j]))
                {
                    if (TryConnect(this.PingedList[j], Port, Timeout) == CONNECTION_SUCCESS)
                    {
                        this.HostFoundList.Add(this.PingedList[j]); 
                    }
                }
            }
            // Compose if result table
            if (this.HostFoundList.Count == 0)    // No listening host found
            {
                // Callers test element 0 for the empty string to detect an empty result.
                this.Result = new string[] { "" };
            }
            else
            {
                Result = new string[HostFoundList.Count];
                for (i = 0; i < HostFoundList.Count; i++)
                {
                    Result[i] = Convert.ToString(this.HostFoundList[i]);
                }
            }
            // Raise completion event
            if (CompletedEvent != null)
            {
                // Raised on the scan thread before it ends. Result is passed by reference, so a
                // handler that assigns a new array changes what WaitScanCompletion returns.
                CompletedEvent(ref Result);
            }
            return 0;
        }

        public string[] WaitScanCompletion()  // synchronous scan
        {
            // Throws a NullReferenceException if StartAsync was never called, because ScanThread
            // is still null.
            if (this.ScanThread.IsAlive)
                this.ScanThread.Join();
            return this.Result;
        }

        private void Ping(string Host, int Timeout)
        {
            // Each host gets its own Ping object, disposed either in the catch below when
            // SendAsync throws or in OnPingCompletion.
            Ping PingSender = new Ping();
            PingSender.PingCompleted += new PingCompletedEventHandler(OnPingCompletion);
            try
            {
                PingSender.SendAsync(Host, Timeout, null);
            }
            catch (Exception ex)
            {
                PingSender.Dispose();
                lock (this.PingLock)
                {
                    this.PingedList[NrHostPinged] = "";
                    Interlocked.Increment(ref this.NrHostPinged);
                }
            }
        }

        private void OnPingCompletion(object Sender, PingCompletedEventArgs EventArgs)
        {
            ((Ping)Sender).PingCompleted -= OnPingCompletion;
            ((Ping)Sender).Dispose();
            lock (this.PingLock)
            {
                // The stored value is the replying address, so a host name given in HostList comes
                // back as an IP string.
                if (EventArgs.Reply != null && EventArgs.Reply.Status == IPStatus.Success)
                    this.PingedList[NrHostPinged] = EventArgs.Reply.Address.ToString();
                else
                    this.PingedList[NrHostPinged] = "";
                Interlocked.Increment(ref this.NrHostPinged);
            }
        }

        /// <summary>
        /// Only polls Connected, so a refused connection is not seen as an error: the loop runs to
        /// msTimeout and returns CONNECTION_TIMEOUT. CONNECTION_FAILED comes only from BeginConnect
        /// throwing. A successful probe is closed at once.
        /// </summary>
        private int TryConnect(string Host, int Port, int msTimeout)
        {
            int Compt = 0;
            TcpClient Client = new TcpClient();
            try
            {
                Client.BeginConnect(Host, Port, null, null);
                while (!Client.Connected)
                {
                    Thread.Sleep(10);
                    Compt += 10;
                    // With msTimeout 1000, the loop gives up after the 101st sleep, when Compt
                    // reaches 1010.
                    if (Compt > msTimeout)
                    {
                        Client.Close();
                        return CONNECTION_TIMEOUT;
                    }
                }
            }
            catch (Exception ex)
            {
                Client.Close();
                return CONNECTION_FAILED;
            }
            Client.Close();
            return CONNECTION_SUCCESS;
        }

    }
}
