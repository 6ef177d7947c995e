/*
 * Pushes a firmware image to a base station by acting as its BOOTP and TFTP server.
 * StartBOOTPUpdate opens the UDP sockets, asks a connected base station to enter update mode, and
 * then runs a single-threaded Select loop. BOOTP requests with the expected MAC and server name
 * get a reply naming firmware.bin. A TFTP read request on port 69 opens a connected data socket,
 * and HandleTftpData and BuildTFTPDataPacket then send the file block by block, in step with the
 * ACKs. All handlers share the packet buffer, BootpPacket, the block number, the retry count and
 * the socket fields, and StartBOOTPUpdate must run first because it creates BootpPacket.
 */
namespace Mivanix.EslControl
{
    using System;
    using System.Text;
    using System.IO;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Collections.Generic;
    using System.Diagnostics;

    /// <summary>
    /// Holds one BOOTP message in its fixed wire layout. The array fields are allocated once at
    /// these sizes, so a packet is 1+1+1+1+4+2+2+4×4+16+64+128+64 = 300 bytes in both directions.
    /// </summary>
    class tBOOTPPacket
    {
        public byte ucOp;
        public byte ucHType;
        public byte ucHLen;
        public byte ucHops;
        public uint ulXID;
        public ushort usSecs;
        public ushort usFlags;
        public byte[] ulCIAddr = new byte[4];
        public byte[] uiYIAddr = new byte[4];
        public byte[] uiSIAddr = new byte[4];
        public byte[] ulGIAddr = new byte[4];
        public byte[] pucCHAddr = new byte[16];
        public byte[] pcSName = new byte[64];
        public byte[] pucFile = new byte[128];
        public byte[] pucVend = new byte[64];

        /// <summary>
        /// Fills the fields from the start of data, advancing one shared index through BinArray.
        /// The fixed arrays are filled in place, so their lengths decide how many bytes each takes.
        /// Callers pass the whole 700-byte receive buffer, which covers the 300 bytes read.
        /// </summary>
        public void Deserialize(byte[] data)
        {
            int pnIndex = 0;

            this.ucOp = BinArray.ReadByte(data, ref pnIndex);
            this.ucHType = BinArray.ReadByte(data, ref pnIndex);
            this.ucHLen = BinArray.ReadByte(data, ref pnIndex);
            this.ucHops = BinArray.ReadByte(data, ref pnIndex);
            this.ulXID = BinArray.ReadUInt32(data, ref pnIndex);
            this.usSecs = BinArray.ReadUInt16(data, ref pnIndex);
            this.usFlags = BinArray.ReadUInt16(data, ref pnIndex);
            BinArray.ReadArray(data, this.ulCIAddr, ref pnIndex);
            BinArray.ReadArray(data, this.uiYIAddr, ref pnIndex);
            BinArray.ReadArray(data, this.uiSIAddr, ref pnIndex);
            BinArray.ReadArray(data, this.ulGIAddr, ref pnIndex);
            BinArray.ReadArray(data, this.pucCHAddr, ref pnIndex);
            BinArray.ReadArray(data, this.pcSName, ref pnIndex);
            BinArray.ReadArray(data, this.pucFile, ref pnIndex);
            BinArray.ReadArray(data, this.pucVend, ref pnIndex);
        }

        /// <summary>
        /// Writes the fields in the same order Deserialize reads them and returns the final index,
        /// which is the byte count to send (300 while the address arrays are 4 bytes). Replacing an
        /// address array with one of another length shifts every later field, so only IPv4 address
        /// bytes may be assigned to them.
        /// </summary>
        public int Serialize(byte[] data)
        {
            int pnIndex = 0;

            BinArray.WriteByte(data, this.ucOp, ref pnIndex);
            BinArray.WriteByte(data, this.ucHType, ref pnIndex);
            BinArray.WriteByte(data, this.ucHLen, ref pnIndex);
            BinArray.WriteByte(data, this.ucHops, ref pnIndex);
            BinArray.WriteUInt32(data, this.ulXID, ref pnIndex);
            BinArray.WriteUInt16(data, this.usSecs, ref pnIndex);
            BinArray.WriteUInt16(data, this.usFlags, ref pnIndex);
            BinArray.WriteArray(data, this.ulCIAddr, ref pnIndex);
            BinArray.WriteArray(data, this.uiYIAddr, ref pnIndex);
            BinArray.WriteArray(data, this.uiSIAddr, ref pnIndex);
            BinArray.WriteArray(data, this.ulGIAddr, ref pnIndex);
            BinArray.WriteArray(data, this.pucCHAddr, ref pnIndex);
            BinArray.WriteArray(data, this.pcSName, ref pnIndex);
            BinArray.WriteArray(data, this.pucFile, ref pnIndex);
            BinArray.WriteArray(data, this.pucVend, ref pnIndex);

            return pnIndex;
        }
    }

    class bootp_server
    {
        /// <summary>
        /// Port 67 is opened only for broadcast updates and port 9767 takes directed requests.
        /// Either may be null, and the loop and SendFakeBootpReply test for that.
        /// </summary>
        private Socket sBOOTP_67;
        private Socket sBOOTP_9767;
        /// <summary>
        /// sTFTP listens on port 69 for read requests. sTFTPData is the per-transfer socket and is
        /// null when no transfer runs, which decides whether the loop watches the data socket or
        /// the BOOTP sockets.
        /// </summary>
        private Socket sTFTP;
        private Socket sTFTPData;
        private Socket sMagicPacket;
        private EbsBaseStation Ebs;
        private byte[] PucMACAddr;
        private IPAddress IpLocalAddr;
        private IPAddress IpRemoteAddr;
        private IPEndPoint ControlEp;
        /// <summary>
        /// Every receive and send in this class uses this one buffer, so a handler must finish
        /// reading a received packet before it builds its reply in the same bytes.
        /// </summary>
        private byte[] pucPackData = new byte[700];
        /// <summary>
        /// Set from the byte-reversed transaction id in HandleBootp and from MAC bytes in
        /// SendFakeBootpReply, where it becomes the fake reply's transaction id.
        /// </summary>
        private uint BootUID;

        /// <summary>
        /// Created fresh by StartBOOTPUpdate and then shared by HandleBootp and SendFakeBootpReply,
        /// so any field one of them does not set keeps what the other left.
        /// </summary>
        private tBOOTPPacket BootpPacket;
        /// <summary>
        /// Counts accepted BOOTP requests so that every fourth can be dropped; reset at the start
        /// of each update.
        /// </summary>
        private int BootpRequestCount;

        /// <summary>
        /// Consecutive resends of the current data block; reaching 3 drops the data session. Set to
        /// 0 when a transfer starts or a valid ACK arrives.
        /// </summary>
        private int TFTP_retries = -1;
        private int pucPackDataLen;
        /// <summary>
        /// Number of the next TFTP block to send, counting from 1; 0 means no transfer has started.
        /// </summary>
        private uint uiBlockNum;
        /// <summary>
        /// Cleared by Abort; the update loop tests it at the top of each pass, and each pass waits
        /// at most one second in Select.
        /// </summary>
        private bool Running;

        /// <summary>
        /// ipLocalAddr is bound and announced as the server, and ipRemoteAddr is handed to the base
        /// station as its own address. Ebs may be null; the update then ends only on 100% or Abort.
        /// </summary>
        public bootp_server(EbsBaseStation Ebs, byte[] pucMACAddr, IPAddress ipLocalAddr, IPAddress ipRemoteAddr)
        {
            this.Ebs = Ebs;
            PucMACAddr = pucMACAddr;
            IpLocalAddr = ipLocalAddr;
            IpRemoteAddr = ipRemoteAddr;
        }
        /// <summary>
        /// Creates an IPv4 UDP socket with the broadcast option as given and, when bBind is true,
        /// binds it to the address and port. A bind failure is logged, the socket closed and null
        /// returned, so callers read null as "port unavailable"; without binding it does not return
        /// null.
        /// </summary>
        private static Socket CreateSocket(IPAddress ipAddress, uint uiPort, bool bBroadcast, bool bBind)
        {
            Socket sdSock = null;

            sdSock = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
            sdSock.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.Broadcast, bBroadcast);
            if (bBind)
            {
                IPEndPoint ep = new IPEndPoint(ipAddress, (int)uiPort);
                try
                {
                    sdSock.Bind(ep);
                }
                catch (SocketException e)
                {
                    Trace.WriteLine("Bound failed: " + e.Message.ToString());
                    sdSock.Close();
                    return null;
                }
            }
            return sdSock;
        }

        /// <summary>
        /// Builds the TFTP DATA packet for 1-based block ulBlockNum from the bytes after offset and
        /// returns payload plus 4 header bytes. Full blocks carry 512 bytes and the block past the
        /// remaining length carries the remainder: with 1300 bytes, blocks 1 and 2 carry 512, and
        /// block 3 (1300 &lt; 1536) carries 1300 &amp; 0x1FF = 276. When the length is a multiple
        /// of 512 the last block is empty, the zero-length DATA packet that ends a TFTP transfer.
        /// </summary>
        private static uint BuildTFTPDataPacket(byte[] pcFileData, byte[] pcPacketData, uint ulBlockNum, int offset)
        {
            uint ulSize;

            if ((pcFileData.Length - offset) < (ulBlockNum * 512))
            {
                ulSize = (uint)((pcFileData.Length - offset) & 0x1FF);
            }
            else
            {
                ulSize = 512;
            }

            pcPacketData[0] = 0;
            pcPacketData[1] = 3; // TFTP data form
            // Only the low 16 bits of the block number go into the header, big-endian, while the
            // file index below uses the full value.
            pcPacketData[2] = (byte)((ulBlockNum >> 8) & 255);
            pcPacketData[3] = (byte)(ulBlockNum & 255);

            for (uint ulLoop = 0; ulLoop < ulSize; ulLoop++)
            {
                // Block n starts (n−1)×512 bytes past offset; block 3 with offset 16384 reads from
                // 17408.
                pcPacketData[4 + ulLoop] = pcFileData[((ulBlockNum - 1) * 512) + ulLoop + offset];
            }

            return (ulSize + 4);
        }

        /// <summary>
        /// Stop the update process; will stop gracefully within 1 second
        /// </summary>
        public void Abort()
        {
            Running = false;
        }

        /// <summary>
        /// The nulls matter because the loop, the handlers and StartBOOTPUpdate decide what to do
        /// by testing these fields. StartBOOTPUpdate calls this before creating sockets so that
        /// sockets left open by an earlier run do not hold the ports.
        /// </summary>
        private void CleanupSockets()
        {
            if (sTFTP != null)
                sTFTP.Close();
            if (sTFTPData != null)
                sTFTPData.Close();
            if (sBOOTP_67 != null)
                sBOOTP_67.Close();
            if (sBOOTP_9767 != null)
                sBOOTP_9767.Close();
            if (sMagicPacket != null)
                sMagicPacket.Close();

            sTFTP = null;
            sTFTPData = null;
            sBOOTP_9767 = null;
            sBOOTP_67 = null;
            sMagicPacket = null;

        }


        /// <summary>
        /// Start the bootp/tftp update 
        /// </summary>
        public Error_Code StartBOOTPUpdate(FirmwareUpdateParams Params, FirmwareUpdateProgress UpdateProgressCallBack, bool UseBroadcast)
        {
            uint ulTFTPDataPacketLen;
            byte[] FileData;
            bool FirstPacket = true;
            bool FlashBootLoader;
            int LastPercentage = -1;
            int PollCount = 0;
            bool DefaultMac;

            // Per-update state is reset here; BootpPacket must exist before HandleBootp or
            // SendFakeBootpReply run.
            BootpPacket = new tBOOTPPacket();
            BootpRequestCount = 0;
            uiBlockNum = 0;

            try
            {
                // The whole image is held in memory, and a read failure returns before any socket
                // is opened.
                FileData = File.ReadAllBytes(Params.FileName);
            }
            catch (Exception e) 
            {
                Params.Message = "Error opening file: "+Params.FileName+" ("+e.Message+")";
                return Error_Code.ERROR_FILE;
            }

            Trace.WriteLine("Creating a socket for BOOTP server");

            // Create socket for the BOOTP broadcast server
            CleanupSockets();

            // Either BOOTP socket alone is enough, so one failing to bind is tolerated and only
            // both failing ends the update.
            if (UseBroadcast)
                sBOOTP_67 = CreateSocket(IpLocalAddr, 67, true, true);

            sBOOTP_9767 = CreateSocket(IpLocalAddr, 9767, false, true);

            if (sBOOTP_67 == null && sBOOTP_9767 == null)
            {
                Params.Message = "Cannot create BOOTP sockets (port 67 and port 9767)";
                return Error_Code.ERROR_BOOTPD;
            }

            Trace.WriteLine("Creating a socket for TFTP server");

            // Create socket for ordinary TFTP protocol
            sTFTP = CreateSocket(IpLocalAddr, 69, false, true);

            if (sTFTP == null)
            {
                CleanupSockets();
                Params.Message = "Cannot create TFTP socket (port 69)";
                return Error_Code.ERROR_TFTPD;
            }
            // Remote TFTP port, used as the destination for the opening packet and for error
            // replies to packets that are not read requests.
            ControlEp = new IPEndPoint(IpRemoteAddr, 69);

            //Send TFTP something just to open the port
            pucPackData[0] = 0;
            // The bytes form a TFTP ERROR packet (opcode 5, error code 4) followed by text, the
            // same layout HandleTftp uses to reject other requests.
            pucPackData[1] = 5;
            pucPackData[2] = 0;
            pucPackData[3] = 4;
            int msgOffset = 4;
            BinArray.WriteString(pucPackData, "TFTP Port Opened", ref msgOffset);
            sTFTP.SendTo(pucPackData, msgOffset, SocketFlags.None, ControlEp);

            
            // Start firmware update
            if ((Ebs != null) && Ebs.Connected)
            {
                // If the connected base station does not confirm the update request, the sockets
                // are released and the loop never starts.
                if (!Ebs.BaseStationFirmwareUpdate())
                {
                    CleanupSockets();
                    Params.Message = "No response from base station";
                    return Error_Code.ERROR_NO_RESPONSE;
                }
            }

            // Marking it disconnected makes the loop run until Connected becomes true again, Abort
            // is called, or the transfer reaches 100%.
            if (Ebs != null) Ebs.Connected = false;
            Running = true;

            // Defaults until HandleBootp reports what sent the request.
            FlashBootLoader = true;
            DefaultMac = false;

            // Handle BOOTP & TFTP communication

            Trace.WriteLine("Starting BOOTP/TFTP Server");

            System.Threading.Thread.Sleep(1000);        // wait for EBS to reboot

            while (((Ebs == null) || !Ebs.Connected) && Running)
            {
                // While no progress above 0 is recorded, every fifth pass sends unsolicited
                // replies on both BOOTP sockets (a null socket is skipped inside
                // SendFakeBootpReply). With the one-second Select timeout and no traffic, that is
                // about every five seconds.
                if (LastPercentage <= 0)
                {
                    Trace.WriteLine(String.Format("{0}: Poll {1}", DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt"), PollCount));
                    if ((++PollCount % 5) == 0)
                    {
                        SendFakeBootpReply(sBOOTP_67, UseBroadcast, 68);
                        SendFakeBootpReply(sBOOTP_9767, false, 9768);
                    }
                }

                // The list is rebuilt each pass because Select removes sockets that are not
                // readable. During a transfer only the control and data sockets are watched, so
                // BOOTP requests wait until the data socket is dropped.
                List<Socket> sockets = new List<Socket>();

                sockets.Add(sTFTP);
                if (sTFTPData != null)
                {
                    sockets.Add(sTFTPData);
                }
                else
                {
                    if (sBOOTP_67 != null)
                        sockets.Add(sBOOTP_67);

                    if (sBOOTP_9767 != null)
                        sockets.Add(sBOOTP_9767);
                }

                // Waits at most 1,000,000 microseconds. On timeout the list comes back empty, and
                // the pass falls through to the resend logic below.
                Socket.Select(sockets, null, null, 1000000);

                if (!sockets.Contains(null))
                {
                    // The || short-circuits, so when port 67 produced a reply, a request waiting
                    // on 9767 is left for the next pass. Every call overwrites FlashBootLoader and
                    // DefaultMac through the out parameters, even when it returns false.
                    if  (
                            (sBOOTP_67 != null && sockets.Contains(sBOOTP_67) && HandleBootp(sBOOTP_67, FirstPacket, true, out FlashBootLoader, out DefaultMac))
                            ||
                            (sBOOTP_9767 != null && sockets.Contains(sBOOTP_9767) && HandleBootp(sBOOTP_9767, FirstPacket, false, out FlashBootLoader, out DefaultMac))
                        )
                    {
                        if (DefaultMac)
                        {
                            Params.Message = "Warning: MAC address not set";

                            if (UpdateProgressCallBack != null)
                                UpdateProgressCallBack(Params, FirmwareUpdateState.UploadProgress, 0);
                        }

                        FirstPacket = false;

                        // Needs FileData to hold at least 514 bytes. When the request came from
                        // the boot loader and bytes 512–513 read "IB", the update stops with
                        // ERROR_FILE.
                        if (FlashBootLoader && (FileData[512] == 'I') && (FileData[513] == 'B'))
                        {
                            // Found a bootloader file, abort security update
                            Params.Message = "Not allowed to downgrade to firmware version IBUV0070 or lower (EBS will reset in 2 minutes)";
                            sockets.Remove(sTFTP);
                            CleanupSockets();                           
                            return Error_Code.ERROR_FILE;
                        }
                    }

                    if (sTFTP != null && sockets.Contains(sTFTP))
                    {
                        // Handle new TFTP session
                        try
                        {
                            // A failure to recreate the port-69 socket inside HandleTftp arrives
                            // here as an exception and ends the update.
                            HandleTftp();
                        }
                        catch (Exception)
                        {
                            Params.Message = "Cannot create TFTP socket (port 69)";
                            sockets.Remove(sTFTP);
                            CleanupSockets();
                            return Error_Code.ERROR_TFTPD;
                        }
                    }

                    if (sTFTPData != null)
                    {
                        // Before the ACK is read, a resend is assumed unless this is block 1, so
                        // the first data packet of a new session goes out without counting as a
                        // retry.
                        bool resendpacket = (uiBlockNum != 1);
                        int offset = 0;
                       
                        // For an image over 16384 bytes whose bytes 512–513 read "IA", going to
                        // the boot loader, the first 16384 bytes are skipped. The offset then
                        // shifts block addressing and the percentage base: an 81920-byte file
                        // sends 65536 bytes in 128 full blocks plus the empty last block.
                        if((FileData.Length > 16384) &&  (FileData[512] == 'I') && (FileData[513] == 'A') && (FlashBootLoader))
                            offset = 16384;

                        
                        if (sockets.Contains(sTFTPData))
                        {
                            int weight;

                            // A non-negative result means a valid ACK arrived and uiBlockNum has
                            // moved on. The callback fires only when the percentage changes, and
                            // 100 ends the loop.
                            if ((weight = HandleTftpData(FileData, offset)) >= 0)
                            {
                                resendpacket = false;
                                TFTP_retries = 0;
                                if (weight != LastPercentage)
                                {
                                    if (UpdateProgressCallBack != null)
                                    {
                                        UpdateProgressCallBack(Params, FirmwareUpdateState.UploadProgress, (uint)weight);
                                    }
                                    LastPercentage = weight;
                                }
                                if (weight == 100)
                                {
                                    break;
                                }
                            }
                        }

                        // Send a TFTP data packet

                        ulTFTPDataPacketLen = BuildTFTPDataPacket(FileData, pucPackData, uiBlockNum, offset);

                        // Without a valid ACK in this pass (timeout, a wrong packet, or an ACK for
                        // another block), the block at uiBlockNum is sent again and counted.
                        if (resendpacket)
                        {
                            Trace.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt") + ": Resending TFTP data packet (" + uiBlockNum.ToString() + ")");
                            TFTP_retries++;
                        }
                        
                        // If We have not had a valid response after 3 seconds, resend the bootp reply message to restart the eBase
                        // This won't do anything in the V4 BOOTLDR, but should work in the V1 bootldr
                        if (TFTP_retries >= 3)
                        {
                            SendFakeBootpReply(sBOOTP_67, UseBroadcast, 68);
                            SendFakeBootpReply(sBOOTP_9767, false, 9768);
                            // Dropping the data socket makes the next pass watch the BOOTP sockets
                            // again, so the base station can restart its BOOTP and TFTP sequence.
                            sTFTPData.Close();
                            sTFTPData = null;
                        }
                        else
                        {
                            // Send needs no endpoint because HandleTftp connected this socket to
                            // the remote data port.
                            sTFTPData.Send(pucPackData, (int)ulTFTPDataPacketLen, SocketFlags.None);
                        }
                    }
                }
            }

            // Every exit from the loop releases the sockets before the result is chosen.
            CleanupSockets();

            if (!Running) // If we cancelled during a boot attempt return an error
            {
                Params.Message = "Firmware update aborted";
                return Error_Code.ERROR_ABORT;
            }
            else if ((Ebs != null) && Ebs.Connected) // If we have been reconnected, then the update has failed
            {
                Params.Message = "Base station reconnected without being updated";
                return Error_Code.ERROR_NO_RESPONSE;
            }
            else // No error, so the update apparently worked.
            {
                return Error_Code.ERROR_NONE;
            }
        }

        /// <summary>
        /// Reads one datagram and replies only to a BOOTP request (op 1, hardware type 1, 6-byte
        /// address) whose server name contains "stellaris" or "tiva" and whose client address is
        /// the configured MAC or a fixed default. The request is turned into the reply in place, so
        /// the transaction id and client address are echoed back. Returns true only when a reply
        /// was sent.
        /// </summary>
        private bool HandleBootp(Socket sBootp, bool FirstPacket, bool UseBroadcast, out bool flash_bootloader, out bool defaultMac)
        {
            flash_bootloader = true;
            defaultMac = false;

            string BootpSName;
            bool MacMatch;

 
            // The length is also kept in the shared pucPackDataLen; a zero-length datagram is
            // ignored.
            int len = pucPackDataLen = sBootp.Receive(pucPackData);
            
            if (len == 0)
            {
                return false;
            }

            BootpPacket.Deserialize(pucPackData);

            // Check if this is a BOOTP request packet
            if (BootpPacket.ucOp != 0x01 || BootpPacket.ucHType != 0x01 || BootpPacket.ucHLen != 0x06)
            {
                return false;
            }

            // Check if the server name is 'stellaris' or 'tiva'
            BootpSName = Encoding.UTF8.GetString(BootpPacket.pcSName);
            // Decoding the whole 64-byte field keeps its trailing zero bytes, which does not
            // affect Contains.
            if (!BootpSName.Contains("stellaris") && !BootpSName.Contains("tiva")) // This is a backwards compatibility issue
            {
                return false;
            }

            // Check if the client MAC address is correct or default
            MacMatch = true;
            // Only the first 6 of the 16 client-address bytes are compared, matching the hardware
            // address length of 6 checked above.
            for (int i = 0; i < 6; i++)
            {
                if (PucMACAddr[i] != BootpPacket.pucCHAddr[i])
                {
                    MacMatch = false;
                }
            }
            if (!MacMatch)
            {
                MacMatch = true;
                byte[] pucDefaultMAC = { 0x00, 0x1a, 0xb6, 0x00, 0x64, 0x00 };
                for (int i = 0; i < 6; i++)
                {
                    if (pucDefaultMAC[i] != BootpPacket.pucCHAddr[i])
                    {
                        MacMatch = false;
                    }
                }
                if (!MacMatch) // Neither match, so return
                {
                    return false;
                }
                // If we got to here then defaultMAC = true
                defaultMac = true;
            }

            // ignore every fourth BOOTP request to avoid a traffic jam of BOOTP requests
            if (++BootpRequestCount % 4 == 0)
            {
                // The counter grows only for requests that passed the checks above, so accepted
                // requests 4, 8, 12 and so on get no reply.
                return false;
            }

            if (FirstPacket)
                BootUID = 0;

            BootpPacket.ucOp = 2; // set op type of the packet to BOOTREPLY
            BootpPacket.uiYIAddr = this.IpRemoteAddr.GetAddressBytes(); // set your IP address which will be assigned to the remote client
            BootpPacket.uiSIAddr = this.IpLocalAddr.GetAddressBytes(); // set the IP address of this host running BOOTP
            // Twelve bytes go into the 128-byte file field, and the bytes after them keep whatever
            // the request carried.
            byte[] pucFile = Encoding.ASCII.GetBytes("firmware.bin");
            Array.Copy(pucFile, BootpPacket.pucFile, pucFile.Length);

            // serialize the BOOTP packet
            pucPackDataLen = BootpPacket.Serialize(pucPackData);

            // Looks at bytes 20–21 of the server-name field. The delay also applies to the first
            // reply of an update, and the single | evaluates both sides.
            if (Encoding.UTF8.GetString(BootpPacket.pcSName, 20, 2).Contains("OS") |FirstPacket)
                System.Threading.Thread.Sleep(300); // Some servers seem to need this small delay before they will accept what is sent to them

            FirstPacket = false;

            // Reverses the byte order of the transaction id: 0x11223344 gives 0x44332211.
            BootUID = (BootpPacket.ulXID & 0xFF000000) >> 24;
            BootUID |= (BootpPacket.ulXID & 0x00FF0000) >> 8;
            BootUID |= (BootpPacket.ulXID & 0x0000FF00) << 8;
            BootUID |= (BootpPacket.ulXID & 0x000000FF) << 24;

            Trace.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt") + ":Sending BOOTP response (" + String.Format("{0:X8}", BootpPacket.ulXID) + ")");

            if (UseBroadcast) // If we are using Broadcast send to Broadcast, else send to the remote PC IP address
            {
                EndPoint ep = new IPEndPoint(IPAddress.Broadcast, 68);
                // send the BOOTP packet as a broadcast message
                sBootp.SendTo(pucPackData, pucPackDataLen, SocketFlags.None, ep);
            }
            else
            {
                EndPoint ep = new IPEndPoint(IpRemoteAddr, 9768);
                // send the BOOTP packet as a directed message to just the EBS
                sBootp.SendTo(pucPackData, pucPackDataLen, SocketFlags.None, ep);
            }

            // Assigned only on this success path; every earlier return leaves the default true.
            flash_bootloader = BootpSName.Contains("bootldr");

            return true;
        }

        /// <summary>
        /// This is only used to try to cause a cold EBS to wake up to the fact that it is talking to a dumptruck like PC
        /// With no UDP packet IPHC[23]=1 which is not supported by an unassociated EBS. If we send this the EBS wakes up
        /// and can then cope with IPHC[23]=1.
        /// Only one of this should be a broadcast otherwise the EBS gets confused.
        /// </summary>
        private void SendFakeBootpReply(Socket sBootp, bool UseBroadcast, int UdpPort)
        {
            // A null socket means that port was not opened and nothing is sent. BootpPacket must
            // already exist, so this runs only after StartBOOTPUpdate has begun.
            if (sBootp == null) return;

            BootpPacket.ucOp = 2; // set op type of the packet to BOOTREPLY
            BootpPacket.uiYIAddr = IpRemoteAddr.GetAddressBytes(); // should not really need this , but set your IP address which will be assigned to the remote client
            BootpPacket.uiSIAddr = IpLocalAddr.GetAddressBytes(); // set the IP address of this host running BOOTP
            Array.Copy(PucMACAddr, BootpPacket.pucCHAddr, 6); // set the client MAC address in the BOOTP packet
            byte[] pcSName = Encoding.ASCII.GetBytes("tiva");
            // Only the first four bytes of the 64-byte field are written. Fields set nowhere here,
            // such as flags, client and gateway addresses and the vendor area, keep the values of
            // the last packet handled.
            Array.Copy(pcSName, BootpPacket.pcSName, pcSName.Length);
            BootpPacket.ucHType = 1;
            BootpPacket.ucHLen = 6;
            BootpPacket.ucHops = 0;
            BootpPacket.usSecs = 5;
            byte[] pucFile = Encoding.ASCII.GetBytes("firmware.bin");
            Array.Copy(pucFile, BootpPacket.pucFile, pucFile.Length);

            // The transaction id is the last four MAC bytes taken big-endian: bytes 12 34 56 78
            // give 0x12345678.
            BootUID = (((uint)BootpPacket.pucCHAddr[2]) << 24) | (((uint)BootpPacket.pucCHAddr[3]) << 16) | (((uint)BootpPacket.pucCHAddr[4]) << 8) | (uint)BootpPacket.pucCHAddr[5];

            BootpPacket.ulXID = BootUID;

            // serialize the BOOTP packet
            pucPackDataLen = BootpPacket.Serialize(pucPackData);

            Trace.WriteLine(DateTime.Now.ToString("dd/MM/yyyy HH:mm:ss.fff tt") + ":Send fake BOOTP response (" + String.Format("{0:X8}", BootUID) + ")");

            EndPoint ep;
            if (UseBroadcast)
                ep = new IPEndPoint(IPAddress.Broadcast, UdpPort);
            else
                ep = new IPEndPoint(this.IpRemoteAddr, UdpPort); 

            // send the BOOTP packet
            sBootp.SendTo(pucPackData, pucPackDataLen, SocketFlags.None, ep);
        }

        /// <summary>
        /// Reads one packet from port 69. A read request (opcode 1) starts a new transfer: any
        /// existing data socket is closed, a new one is connected, and uiBlockNum is set to 1 so
        /// the loop sends block 1 in the same pass. Any other packet gets a TFTP ERROR reply. The
        /// file name in the request is not examined, and false is returned only when nothing was
        /// read.
        /// </summary>
        private bool HandleTftp()
        {
            int len = 0;
            try
            {
                len = sTFTP.Receive(pucPackData);
            }
            catch
            {
                // Calling sTFTP.Receive can throw an exception when trying to update on an 
                // already powered up EBS if it has previously been updated (and probably several other situations)
                // So close and recreate it after an exception
                sTFTP.Close();
                sTFTP = CreateSocket(IpLocalAddr, 69, false, true);
                if (sTFTP == null)
                {
                    // Thrown so that StartBOOTPUpdate stops with ERROR_TFTPD instead of putting a
                    // null sTFTP into every Select list.
                    throw new SocketException();
                }
                return false;
            }

            if (len == 0)
            {
                return false;
            }

            // Check for a TFTP read request packet  
            if (pucPackData[0] != 0x00 || pucPackData[1] != 0x01)
            {
                Trace.WriteLine("Generate ERROR packet since RRQ");
                Trace.WriteLine("packet not received");
                // Send an error packet
                pucPackData[0] = 0x00;
                pucPackData[1] = 0x05;
                pucPackData[2] = 0x00;
                pucPackData[3] = 0x04;
                int offset = 4;
                BinArray.WriteString(pucPackData, "Only RRQ is supported!", ref offset);
                // Goes to ControlEp, the remote port 69, not to the sender's address.
                sTFTP.SendTo(pucPackData, offset, SocketFlags.None, ControlEp);
            }
            else
            {
                // terminate the same TFTP session being initiated
                if (sTFTPData != null)
                {
                    Trace.WriteLine("Restarting TFTP session");
                    sTFTPData.Close();
                }

                Trace.WriteLine("Create TFTP data socket");

                // Find a free port for the data socket
                Random rnd = new Random();
                int tftpPort = 32768 + rnd.Next(8191);

                for (; ; )
                {
                    if ((sTFTPData = CreateSocket(IpLocalAddr, (uint)tftpPort, false, false)) == null)
                    {
                        tftpPort = 32768 + rnd.Next(8191);
                    }
                    else
                    {
                        break;
                    }
                }

                // A connected UDP socket sends to this peer and receives only from it, so
                // datagrams from other ports are not delivered on the data socket.
                IPEndPoint ep = new IPEndPoint(new IPAddress(IpRemoteAddr.GetAddressBytes()), 13633);
                sTFTPData.Connect(ep);
                uiBlockNum = 1;
                TFTP_retries = 0;
            }

            return true;
        }

        // Returns percentage completed
        private int HandleTftpData(byte[] pucFileData, int offset)
        {
            // Returns -1 for a zero-length read, for a packet that is not an ACK (opcode 4), and
            // for an ACK of a block other than the one just sent.
            if (sTFTPData.Receive(pucPackData) == 0) return -1;

            if (pucPackData[0] != 0 || pucPackData[1] != 4)
            {
                return -1;
            }

            if (pucPackData[2] != ((uiBlockNum >> 8) & 255) || pucPackData[3] != (uiBlockNum & 255))
            {
                // An ACK for another block moves uiBlockNum to the block after it, so sending
                // resumes from what the peer confirmed: an ACK for 7 while expecting 9 makes block
                // 8 next.
                uiBlockNum = (uint)(pucPackData[2] << 8 | pucPackData[3]) + 1;
                TFTP_retries = 0;
                return -1;
            }

            // The ACK for the block that ran past the end is the last one, so 100 is returned
            // without advancing; with 1300 bytes, the ACK of block 3 (1536 > 1300) ends the
            // transfer.
            if ((pucFileData.Length - offset) < (uiBlockNum * 512))
            {
                return 100;
            }

            uiBlockNum++;

            // Percentage of bytes covered up to the new block: with 10240 bytes, the ACK of block
            // 1 gives 2×512×100/10240 = 10. Holding 100 down to 99 keeps 100 for the final ACK,
            // which the loop uses to stop.
            int weight = (int)((uiBlockNum * 512 * 100) / (pucFileData.Length - offset));
            if (weight == 100) weight = 99;

            return weight;        // return the percentage
        }

        /// <summary>
        /// Builds a 30-byte payload of six 0xAA bytes followed by the MAC four times (6 + 4×6) and
        /// broadcasts it to UDP port 9. Returns true only when all 30 bytes were sent.
        /// </summary>
        private bool SendFirmwareUpdateMagicPacket(Socket sSocket, byte[] pucMACAddr)
        {
            byte[] buffer = new byte[30];
            int i;

            for (i = 0; i < 6; i++)
            {
                buffer[i] = 0xaa;
            }
            for (i = 0; i < 4; i++)
            {
                for (int j = 0; j < 6; j++)
                {
                    buffer[6 + i * 6 + j] = pucMACAddr[j];
                }
            }

            IPEndPoint ep = new IPEndPoint(IPAddress.Parse("255.255.255.255"), 0x9);	// Wake On LAN

            return ((sSocket.SendTo(buffer, ep) == 30) ? true : false);
        }
    }
}
