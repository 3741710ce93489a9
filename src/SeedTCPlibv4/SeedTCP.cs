/*
 * Keeps one TCP link to a device and moves command and response bytes over it synchronously.
 * Connect opens the link and remembers the host and port. WriteCommand and ReadCommandResponse use
 * the shared Stream, and when an I/O call throws they call Reconnect, which rebuilds Client and
 * Stream to that remembered address. Connected holds the outcome of the last connect or reconnect
 * and is what IsConnected reports. Connect must succeed before any I/O, because Stream is null
 * until then.
 */
using System;
using System.Net.Sockets;
using System.Threading;

namespace SeedTCPlibv4
{
    // Class to handle synchronous connection establishment and data exchange
    public class SeedTCP
    {
        /// <summary>
        /// Callers see 0 for success, 1 for timeout and 2 for failure; the command methods only
        /// return 0 or 1.
        /// </summary>
        const int CONNECTION_SUCCESS = 0;
        const int CONNECTION_TIMEOUT = 1;
        const int CONNECTION_FAILED = 2;
        const int COMMAND_SUCCESS = 0;
        const int COMMAND_TIMEOUT = 1;
        const int RECONNECTION_TIMEOUT_MS = 3000;

        private bool Connected;
        private TcpClient Client;
        private NetworkStream Stream;
        private string HostAddress;  // remote host IP address or host name
        private int HostPort;  // remote TCP listen port

        public SeedTCP()
        {
            this.Connected = false;
        }

        public int Connect(string Host, int Port, int msTimeout)  // synchronous connection
        {
            int Compt = 0;
            // An open link short-circuits: a second Connect returns success without looking at
            // Host or Port, so switching targets needs Disconnect first.
            if (this.Connected)
                return CONNECTION_SUCCESS;
            Client = new TcpClient();
            // Turns off Nagle's algorithm so short commands are sent without waiting to be
            // coalesced.
            Client.NoDelay = true;
            try
            {
                Client.BeginConnect(Host, Port, null, null);
                // Polls Connected instead of ending the async connect, so a refused port keeps
                // polling until msTimeout and returns CONNECTION_TIMEOUT, as the tests expect.
                while (!Client.Connected)
                {
                    Thread.Sleep(10);
                    Compt += 10;
                    if (Compt > msTimeout)
                    {
                        Client.Close();
                        return CONNECTION_TIMEOUT;
                    }
                }
                Stream = Client.GetStream();
                this.Connected = true;
            }
            catch (Exception ex)
            {
                Client.Close();
                return CONNECTION_FAILED;
            }
            // Saved only on success, and Reconnect dials these, so a failed Connect leaves any
            // earlier target in place.
            HostAddress = Host;
            HostPort = Port;
            return CONNECTION_SUCCESS;
        }

        /// <summary>
        /// Discards the old socket, ignoring errors from closing it, then redials the remembered
        /// target with a fixed budget polled every 50 ms. As in Connect, a refused dial ends as a
        /// timeout.
        /// </summary>
        private int Reconnect()
        {
            int Compt = 0;
            try
            {
                Stream.Close();
                Client.Close();
            }
            catch (Exception ex)
            {
            }
            Client = new TcpClient();
            Client.NoDelay = true;
            try
            {
                Client.BeginConnect(HostAddress, HostPort, null, null);
                while (!Client.Connected)
                {
                    Thread.Sleep(50);
                    Compt += 50;
                    // The loop stops after the 61st sleep, when Compt reaches 3050.
                    if (Compt > RECONNECTION_TIMEOUT_MS)
                    {
                        Client.Close();
                        this.Connected = false;
                        return CONNECTION_TIMEOUT;
                    }
                }
                Stream = Client.GetStream();
                this.Connected = true;
            }
            catch (Exception ex)
            {
                Client.Close();
                this.Connected = false;
                return CONNECTION_FAILED;
            }
            return CONNECTION_SUCCESS;
        }

        public int Disconnect()   // Close socket
        {
            // With Connected false, nothing is closed, yet success is still returned.
            if (this.Connected)
            {
                try
                {
                    Stream.Close();
                    Client.Close();
                    this.Connected = false;
                }
                catch (Exception ex)
                {
                }
            }
            return CONNECTION_SUCCESS;
        }

        public bool IsConnected()  // Return true if the connection is active on last I/O; false otherwise
        {
            return this.Connected;
        }

        public int WriteCommand(ref byte[] cmdBuf)
        {
            int Result;
            while (true)
            {
                try
                {
                    Stream.Write(cmdBuf, 0, cmdBuf.Length);
                    Result = COMMAND_SUCCESS;
                    break;
                }
                catch (Exception ex)
                {
                    // Each successful Reconnect leads to another full write of the whole buffer on
                    // the new link; only a failed Reconnect ends the loop, with COMMAND_TIMEOUT.
                    if (Reconnect() != CONNECTION_SUCCESS)
                    {
                        Result = COMMAND_TIMEOUT;
                        break;
                    }
                    else
                        continue;
                }
            }
            return Result;
        }

        public int ReadCommandResponse(ref byte[] cmdBuf, int msTimeout)
        {
            int Result;
            while (true)
            {
                try
                {
                    // Set on every pass because Reconnect may have replaced Stream.
                    Stream.ReadTimeout = msTimeout;
                    // A single Read returns whatever has arrived, at most cmdBuf.Length bytes,
                    // with no wait for a full line.
                    int NrRead = Stream.Read(cmdBuf, 0, cmdBuf.Length);
                    if (NrRead == 0 && cmdBuf.Length > 0)  // the device closed the link
                        throw new System.IO.IOException("Connection closed by the remote host");
                    // For example, reading "OK" into a 4-byte buffer leaves "OK\0\0".
                    Array.Clear(cmdBuf, NrRead, cmdBuf.Length - NrRead);  // no stale bytes after the response
                    Result = COMMAND_SUCCESS;
                    break;
                }
                catch (Exception ex)
                {
                    // After a read timeout the link is reopened, but the read is not retried: the response is lost
                    SocketException SockEx = ex.InnerException as SocketException;
                    // Reconnect is evaluated first, so it runs on every error. Errors other than a
                    // timeout, such as the remote close thrown above, loop back and read again on
                    // the new link when it opened.
                    if (Reconnect() != CONNECTION_SUCCESS || (SockEx != null && (SockEx.SocketErrorCode == SocketError.TimedOut || SockEx.SocketErrorCode == SocketError.WouldBlock)))
                    {
                        Result = COMMAND_TIMEOUT;
                        break;
                    }
                    else
                        continue;
                }
            }
            return Result;
        }
    }
}
