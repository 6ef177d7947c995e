/*
 * Represents one base station reached over an IP address and port, and keeps a lock-guarded list
 * of the labels it has seen, keyed by each label's 64-bit MAC value. Start arms a three-second
 * timer and reports the station as connected. Stop and SendReset report it as disconnected, which
 * also disassociates every listed label. The On... notification methods set a label's Status, add
 * it to or remove it from the list, and raise the matching event. The timer callback works on a
 * snapshot of the list: it flags labels silent for more than 60 minutes as poll timeouts, then
 * disassociates them along with labels already disassociated, deactivated, address-changed or
 * reactivated.
 */
using Renci.SshNet;
using Renci.SshNet.Common;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.Metadata.Ecma335;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices.ComTypes;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Xml.Serialization;
using static System.Net.Mime.MediaTypeNames;

namespace Mivanix.EslControl
{
    public class EslConnect : EslBaseStation, IDisposable, IComparable
    {

        /// <summary>
        /// Changed only through OnBaseStationConnectionEvent, which raises
        /// BaseStationConnectionEvent only when this value actually flips.
        /// </summary>
        public bool Connected { get; private set; } = false;

        public int HeapMemoryLeft { get; } = 0;

        /// <summary>
        /// Created by Start and disposed by Stop; its callback CheckForEslTimeout runs on a
        /// thread-pool thread.
        /// </summary>
        Timer TimeoutCheckTimer = null;
        internal bool StopThreads = false;
        
        /// <summary>
        /// Last text passed to LogException, used to turn identical consecutive repeats into plain
        /// messages; cleared on every reconnect.
        /// </summary>
        private string LastException = null;

        /// <summary>
        /// GetStats returns this array reference itself, so every caller shares and can modify the
        /// same five slots.
        /// </summary>
        private string[] s = new string[5];

        /// <summary>
        /// Every add, remove and copy below takes a lock on this list; the capacity of 100 only
        /// presizes it and is not a limit.
        /// </summary>
        readonly SortedList<ulong, EslLabel> _LabelList = new(100);          // List of associated ESLs



        /// <summary>
        /// Backing store for Channel; stays null until the property is assigned.
        /// </summary>
        ushort? bt;

        /// <summary>
        /// Backing store for PanId; stays null until the property is assigned.
        /// </summary>
        ushort? bu;

        /// <summary>
        /// Backing store for LanId; stays null until the property is assigned.
        /// </summary>
        ushort? bv;

        public ushort Port { get; set; } = 22;

        public EslVariant FirmwareVariantLoaded { get; } = new EslVariant(EslVariant.UNKNOWN);     // The firmware version that is loaded on the base station unit
        public string LoadedFirmwareVersion { get; } = "";                                       // The firmware version as a string

        public EslLoadVars EslLoadConfig { get; set; } = null;

        public EslBaseStationVariant Variant { get; set; } = EslBaseStationVariant.EslConnect;

        public string FirmwareUpdateStatus { get; set; } = "Not supported";
        public int FirmwareUpdateProgress { get; set; } = 1;

        public bool EnergyScanning { get; set; } = false;
        public bool Reactivating { get; set; } = false;

        public bool ExternallyConnected { get; set; } = false;

        /// <summary>
        /// A null ip throws before any other state is set. When mac is null, the MAC is read from
        /// the local machine's first active network interface; if that lookup fails, it is only
        /// traced, and MAC and Name stay unset.
        /// </summary>
        public EslConnect(IPAddress ip, ushort port, MAC_Address mac)
        {
            IpAddress = ip ?? throw new BaseStationException("Base station not found", this);
            Port = port;

            Connected = false;

            Version = EslNetworkController.AssemblyVersion.Substring(0, EslNetworkController.AssemblyVersion.LastIndexOf('.'));

            try
            {
                MAC = mac ?? new MAC_Address(GetMacAddress());
                Name = "EslConnect";
            }
            catch (Exception e)
            {
                Trace.WriteLine("Error retrieving MAC address: " + e.Message);
            }
        }
        // Function to retrieve the MAC address
        private string GetMacAddress()
        {
            StringBuilder macAddress = new StringBuilder();
            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus == OperationalStatus.Up)
                {
                    macAddress.Append(nic.GetPhysicalAddress().ToString());
                    break; // Only take the first valid MAC address
                }
            }

            // Format the MAC address in the "xx:xx:xx:xx:xx:xx" format
            string mac = macAddress.ToString();
            return string.Format("{0}:{1}:{2}:{3}:{4}:{5}", mac.Substring(0, 2), mac.Substring(2, 2), mac.Substring(4, 2), mac.Substring(6, 2), mac.Substring(8, 2), mac.Substring(10, 2));
        }

        public event UploadCompleteDelegate UploadCompleteEvent;
        public delegate void UploadCompleteDelegate(string path, EslLabel esl);


        /// <summary>
        /// Event triggered once an asynchronous file transmission by SCP has been completed
        /// </summary>
        /// <param name="path">the path contains the information if the transmission was successful using the string "Success" insertet into the path</param>
        /// <param name="esl">the ESL ID the transmission is triggered for</param>
        internal void UploadComplete(string path, EslLabel esl)
        {
            UploadCompleteEvent?.Invoke(path, esl);
        }
        /// <summary>
        /// Clears StopThreads before the timer starts so the timeout check can run. If anything
        /// throws, SendReset reports a disconnect and the message goes through the
        /// duplicate-suppressing LogException.
        /// </summary>
        public void Start()
        {
            try
            {
                StopThreads = false;

                // The first check runs 3000 ms after Start and then every 3000 ms; the state
                // argument is not read by the callback.
                TimeoutCheckTimer = new Timer(CheckForEslTimeout, this, 3000, 3000);
                OnBaseStationConnectionEvent(true);
            }
            catch (Exception ex)
            {
                SendReset();
                LogException(("EslConnect Start: " + ex.Message.ToString()));
            }
        }

        public IPAddress IpAddress { get; set; }

        public IPAddress LocalIpAddress { get; set; }

        public string BeginFirmwareUpdate(string name, FirmwareUpdateProgress UpdateProgress)
        {
            EslNetworkController.LogMessage(this, "BeginFirmwareUpdate(" + name + ") NOT SUPPORTED");
            return null;
        }

        public int ReactivateESLs(bool enable, int time)
        {
            return -2;
        }

        public int ReactivateESLs(bool enable, int time, MAC_Address RangeStart, MAC_Address RangeEnd, EslVariant Variant)
        {
            return -2;
        }

        public int RfTestmode(ushort time, byte channel, RfTestMode mode)
        {

            return -1;
        }

        public int RfTestmode(ushort time, byte channel, RfTestMode mode, byte on_time, byte off_time)
        {
            return -1;
        }

        public ushort? Channel
        {
            get
            {
                return bt;
            }

            set
            {
                bt = value;
            }
        }

        /// <summary>
        /// Read without taking the lock; DisassociateAllLabels uses it as its loop condition.
        /// </summary>
        public int Count
        {
            get
            {
                return _LabelList.Count;
            }
        }

        public void Purge()
        {
            EslNetworkController.LogMessage(this, "Purge()");
            Purge(null);
        }
        internal void Purge(EslLabel esl)
        {

        }

        /// <summary>
        /// Returns true only when the label was newly added. A label whose MAC is already listed is
        /// not replaced; instead the passed object's Status is set to POLLING, and callers that
        /// assign Status afterwards override that.
        /// </summary>
        internal bool UpdateLabelList(EslLabel e)
        {
            Boolean Result = false;

            lock (_LabelList)
            {
                if (!_LabelList.ContainsKey(e.MAC.Int64)) // If the ESL is in the list, it wont be added twice.
                {
                    _LabelList.Add(e.MAC.Int64, e);
                    Result = true;
                }
                else
                {
                    e.Status = EslStatus.POLLING;
                }
            }
            
            return Result;
        }

        /// <summary>
        /// The associate event is raised only for a first-time MAC; a repeat association just marks
        /// the label as POLLING without raising anything.
        /// </summary>
        internal void OnAssociateEvent(EslLabel e)
        {
            EslNetworkController.LogMessage(e, "OnAssociateEvent()");
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                Associated = true
            };
            if (UpdateLabelList(e))
            {
                EslAssociateEvent?.Invoke(this, args);
            }
        }

        /// <summary>
        /// Finds the entry by its value reference, which scans the whole list, and does so while
        /// holding the list lock.
        /// </summary>
        internal void RemoveFromLabelList(BLE_Label e)
        {
            // IndexOfValue and ContainsValue use the value's default equality, so only the first
            // matching entry is removed.
            lock (_LabelList)
            {
                if (_LabelList.ContainsValue(e))
                {
                    _LabelList.RemoveAt(_LabelList.IndexOfValue(e));
                }
            }
        }

        /// <summary>
        /// Removes the label first, then reports any pending firmware or image work as failed.
        /// Those failure handlers set Status themselves, so a DEACTIVATED, ADDRESS_CHANGED or
        /// REACTIVATED status is kept only when the label was neither firmware-dirty nor busy.
        /// Disassociation is announced through EslAssociateEvent with Disassociated set.
        /// </summary>
        internal void OnDisassociateEvent(BLE_Label e)
        {
            RemoveFromLabelList(e);

            if (e.IsFirmwareDirty)
            {
                OnEslFirmwareUpdateError(e, EslCmdError.SOFTWARE_UPDATE_ERROR);
            }
            if (e.IsBusy)
            {
                OnImageUpdateError(e, EslCmdError.UNKNOWN, null);
            }

            if (e.Status != EslStatus.DEACTIVATED && e.Status != EslStatus.ADDRESS_CHANGED && e.Status != EslStatus.REACTIVATED)
                e.Status = EslStatus.DISASSOCIATED;
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                Disassociated = true,
            };

            EslAssociateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// A poll from an unknown label adds it to the list without raising EslAssociateEvent.
        /// </summary>
        internal void OnPollEvent(BLE_Label e)
        {
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                PollReceived = true
            };

            e.Status = EslStatus.POLLING;
            EslPollEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Status ends as POLL_TIMEOUT even when UpdateLabelList briefly set POLLING. The event
        /// carries both PollTimeout and Disassociated. The timer then calls OnDisassociateEvent for
        /// the same label, which raises a second associate event with status DISASSOCIATED.
        /// </summary>
        private void OnPollTimeOut(BLE_Label e)
        {
            EslNetworkController.LogMessage(e, "OnPollTimeOut()");
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                PollTimeout = true,
                Disassociated = true
            };

            e.Status = EslStatus.POLL_TIMEOUT;
            EslAssociateEvent?.Invoke(this, args);
        }

        private void OnCommandTimeout(BLE_Label e)
        {
            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                CommandTimeout = true,
            };
            e.Status = EslStatus.COMMAND_TIMEOUT;
            EslCommandEvent?.Invoke(this, args);
        }

        internal void OnImageUpdateError(BLE_Label esl, EslCmdError error, byte[] data)
        {
            esl.Status = EslStatus.IMAGE_UPDATE_FAILED;
            EslEventArgs args = new EslEventArgs
            {
                esl = esl,
                error = error,
                data = data,
                ImageUpdateFailed = true
            };

            // Clears the expected-response flag so the label is no longer treated as waiting for a
            // reply to the failed image command.
            esl.WaitResponse = EslCmdFlag.None;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        internal void OnEslFirmwareUpdateError(EslLabel esl, EslCmdError error)
        {
            EslEventArgs args = new EslEventArgs
            {
                FirmwareUpdateFailed = true,
                esl = esl,
                error = error
            };
            esl.Status = EslStatus.FIRMWARE_UPDATE_FAILED;

            // With no firmware subscribers, the failure is written to the exception log instead of
            // being dropped.
            if (EslFirmwareUpdateEvent != null)
            {
                EslFirmwareUpdateEvent(this, args);
            }
            else
            {
                EslNetworkController.LogException(esl, "OnEslFirmwareUpdateError(" + error.ToString() + ")");
            }
        }

        internal void OnEslFirmwareUpdateQueued(EslLabel esl)
        {
            EslNetworkController.LogMessage(esl, "OnEslFirmwareUpdateQueued()");
            EslEventArgs args = new EslEventArgs
            {
                FirmwareUpdateQueued = true,
                esl = esl
            };

            esl.Status = EslStatus.FIRMWARE_UPDATE_STARTED;
            EslFirmwareUpdateEvent?.Invoke(this, args);
        }



        internal void OnEslFirmwareUpdateCompleteEvent(BLE_Label e)
        {
            EslNetworkController.LogMessage(e, "OnEslFirmwareUpdateCompleteEvent()");
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                FirmwareUpdateCompleted = true,
                FirmwareUpdateQueued = false      // Cancel the update queue
            };

            e.Status = EslStatus.FIRMWARE_UPDATE_COMPLETED;

            if (EslFirmwareUpdateEvent != null)
            {
                EslFirmwareUpdateEvent(this, args);
            }
        }

        internal void OnImageUpdateCompleteEvent(EslLabel e, byte imageId)
        {
            UpdateLabelList(e);

            EslEventArgs args = new EslEventArgs
            {
                esl = e,
                ImageUpdateCompleted = true,
                data = new byte[] { (byte)(imageId & 0x7f) }
            };

            e.Status = EslStatus.IMAGE_UPDATE_COMPLETED;
            EslImageUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// The empty accessors throw away subscriptions, so handlers attached to this and the other
        /// empty-accessor events here are never called.
        /// </summary>
        public event EslNetworkController.BaseStationResetDelegate BaseStationResetEvent
        {
            add { }
            remove { }
        }

        public event EslNetworkController.BaseStationTimeoutDelegate BaseStationTimeoutEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslImageUpdateRequestEvent;
        /// <summary>
        /// Raises the same args on both the request event and the general image event, so
        /// subscribers to both events are notified twice.
        /// </summary>
        internal void OnImageUpdateRequestEvent(EslEventArgs args)
        {
            EslImageUpdateRequestEvent?.Invoke(this, args);
            EslImageUpdateEvent?.Invoke(this, args);
        }

        /// <summary>
        /// Acts only on an actual change. A disconnect clears FirmwareLoaded, making
        /// HasFirmwareLoaded false, and disassociates every label before the event fires. A connect
        /// clears LastException so the next failure is logged in full again.
        /// </summary>
        internal void OnBaseStationConnectionEvent(bool connected)
        {
            if (Connected != connected)
            {
                Connected = connected;

                if (connected)
                {
                    LastException = null;
                }
                else
                {
                    FirmwareLoaded = null;
                    DisassociateAllLabels();
                }

                BaseStationConnectionEvent?.Invoke(new EbsEventArgs { ebs = this, Connected = connected });
            }
        }

        /// <summary>
        /// Only an immediate repeat is demoted: the sequence "A", "A", "B", "A" logs exception,
        /// message, exception, exception.
        /// </summary>
        private void LogException(string Exception)
        {
            if (LastException == null || !LastException.Equals(Exception))
            {
                EslNetworkController.LogException(this, "EslConnect: " + Exception);
                LastException = Exception;
            }
            else
            {
                EslNetworkController.LogMessage(this, "EslConnect: " + Exception);
            }
        }
        public event EslNetworkController.BaseStationConnectionDelegate BaseStationConnectionEvent;

        public event EslNetworkController.BaseStationCommandDelegate BaseStationCommandEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslAssociateEvent;
        public event EventHandler<EslEventArgs> EslPollEvent;
        public event EventHandler<EslEventArgs> EslReactivateEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslInputEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslCommandEvent;
        public event EventHandler<EslEventArgs> EslRfTestEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslFirmwareUpdateEvent;
        public event EventHandler<EslEventArgs> EslErrorEvent
        {
            add { }
            remove { }
        }

        public event EventHandler<EslEventArgs> EslImageUpdateEvent;

        public string[] GetStats()
        {
            return s;
        }

        public MAC_Address MAC { get; set; }

        public void SetMac(MAC_Address mac)
        {

        }

        public string Name { get; set; }

        public ushort? PanId
        {
            get
            {
                return bu;
            }

            set
            {
                bu = value;
            }
        }

        public ushort? LanId
        {
            get
            {
                return bv;
            }

            set
            {
                bv = value;
            }
        }

        public bool Scan(out byte[] data)
        {
            data = new byte[0];
            return false;
        }

        public bool Scan(int start, int end, out byte[] data)
        {
            data = new byte[0];
            return false;
        }
        /// <summary>
        /// The connection event goes first, so all labels are disassociated before the reset is
        /// logged.
        /// </summary>
        public void SendReset()
        {
            OnBaseStationConnectionEvent(false);
            OnBaseSationResetEvent();
        }

        /// <summary>
        /// Dispose does not wait for a callback already running, so one last CheckForEslTimeout may
        /// overlap this call. This sets the class field StopThreads, not the explicit interface
        /// property declared further down.
        /// </summary>
        public void Stop()
        {
            if (TimeoutCheckTimer != null)
                TimeoutCheckTimer.Dispose();
            StopThreads = true;
            OnBaseStationConnectionEvent(false);
        }

        /// <summary>
        /// Snapshots the list under the lock, then raises the disassociation events outside it, so
        /// handlers can touch the list without deadlocking. It repeats until Count reaches zero,
        /// which means a handler that re-adds labels keeps the loop going.
        /// </summary>
        public void DisassociateAllLabels()
        {
            while (Count > 0)
            {
                List<EslLabel> elist = new();

                lock (_LabelList)
                {  // Copy the ESL list, so it can be modified within the loop
                    foreach (KeyValuePair<ulong, EslLabel> e in _LabelList)
                    {
                        elist.Add(e.Value);
                    }
                }

                foreach (BLE_Label label in elist)
                {
                    OnDisassociateEvent(label);
                }
                elist.Clear();
            }
        }

        public bool? DynamicPollIntervals { get; set; }

        public bool? RadioTuning_SERange { get; set; }

        public string Version { get; private set; }

        /// <summary>
        /// FirmwareLoaded is only ever assigned null in this class, so this stays false unless the
        /// value arrives through another path.
        /// </summary>
        public bool HasFirmwareLoaded
        {
            get
            {
                return !string.IsNullOrEmpty(FirmwareLoaded);
            }
        }

        public string FirmwareLoaded { get; private set; }

        public override string ToString()
        {
            // IpAddress is non-null after construction unless it is later set to null through its
            // public setter.
            return IpAddress.ToString();
        }

        public string VariantAsText
        {
            get
            {
                return Variant.ToString();
            }
        }

        /// <summary>
        /// Explicit interface implementation with its own storage, separate from the StopThreads
        /// field that Start and Stop set.
        /// </summary>
        bool EslBaseStation.StopThreads { get; set; }

        /// <summary>
        /// Works on a copy so that the disassociation events, raised after the scan, can change the
        /// real list. Each label is checked in its own try block, so an exception on one label is
        /// logged and does not skip the rest.
        /// </summary>
        private void CheckForEslTimeout(object state)
        {
            List<BLE_Label> elist = new();
            Dictionary<ulong,EslLabel> _tmpcopyofLabelList = new();

            lock (_LabelList)
            {// Copy the ESL list, so it can be modified within the loop
                foreach (KeyValuePair<ulong, EslLabel> e in _LabelList)
                {
                    _tmpcopyofLabelList.Add(e.Key,e.Value);
                }
            }
           
            foreach (BLE_Label label in _tmpcopyofLabelList.Values)
            {
                try
                {
                    if (label.Status == EslStatus.DISASSOCIATED || label.Status == EslStatus.DEACTIVATED || label.Status == EslStatus.ADDRESS_CHANGED || label.Status == EslStatus.REACTIVATED)
                    {
                        elist.Add(label);
                    }
                    else if (label.Status != EslStatus.POLL_TIMEOUT)
                    {
                        // For example, a label whose LastPoll was 61 minutes ago and whose status
                        // is not already POLL_TIMEOUT is timed out and queued for disassociation
                        // on this tick.
                        if ((DateTime.UtcNow - label.LastPoll) > TimeSpan.FromMinutes(60))
                        {   // 60 minutes timeout => Remove ESL
                            label.Status = EslStatus.POLL_TIMEOUT;
                            OnPollTimeOut(label);

                            elist.Add(label);
                        }
                    }
                }
                catch (Exception e)
                {
                    EslNetworkController.LogMessage(this, "EslConnect timeout check: " + e.Message);
                }
            }

            if (elist.Count > 0)
            {
                foreach (BLE_Label label in elist)
                {
                    OnDisassociateEvent(label);
                }
            }
            elist.Clear();
        }

        private void OnBaseSationResetEvent()
        {
            EslNetworkController.LogMessage(this, "BaseSation Reset Event");
        }


        public virtual void Dispose()
        {

            // Stop, and so the timer disposal, runs only while Connected is true.
            if (Connected) Stop();
        }

        public int CompareTo(object? bs)
        {
            return (IpAddress.ToString().CompareTo(((EslBaseStation)bs).IpAddress.ToString()));
        }
    }

}
