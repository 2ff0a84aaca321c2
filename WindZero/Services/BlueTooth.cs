/*
 * Connects to a Bluetooth LE wind receiver, turns its notifications into wind-meter updates, and
 * reports connection state as "UpdConnectBtn" messages. SetWmc must come before ConnectBT, which
 * reads the receiver name and GUID from the collection and connects by the stored GUID or by
 * scanning for the name. A successful connect hooks the disconnect handlers, starts notifications
 * through StartBTUart and stops the reconnect timer. A disconnect starts that one-minute timer,
 * which retries ConnectBT without alerts. Received bytes are assembled into 12-byte frames,
 * checked, and written into the WindMeter array taken from the collection. ExportData hands file
 * export to the platform's IExport implementation.
 */
using Plugin.BLE;
using Plugin.BLE.Abstractions.Contracts;
using Plugin.BLE.Abstractions.EventArgs;
using Plugin.BLE.Abstractions;
using System;
using System.Collections.Generic;
using System.Text;
using Xamarin.Forms;
using WindZero.Controls;
using WindZero.Services;
using System.Timers;
using System.Threading;
using Xamarin.Essentials;
using System.Threading.Tasks;


[assembly: Dependency(typeof(ExportData))]
namespace WindZero.Services
{

    /// <summary>
    /// Identifiers StartBTUart uses to find the service, and the receive characteristic whose
    /// notifications carry the frames.
    /// </summary>
    class GattIdentifiers
    {
        public static Guid UartGattServiceId = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");
        public static Guid UartGattCharacteristicReceiveId = Guid.Parse("6e400003-b5a3-f393-e0a9-e50e24dcca9e");
        public static Guid UartGattCharacteristicSendId = Guid.Parse("6e400002-b5a3-f393-e0a9-e50e24dcca9e");
        public static Guid SpecialNotificationDescriptorId = Guid.Parse("6e400001-b5a3-f393-e0a9-e50e24dcca9e");

    }

    class BlueTooth
    {
        private readonly IAdapter bluetoothAdapter;
        private string btName = "WMR1";
        /// <summary>
        /// A btGuid equal to this value selects the scan-by-name path in ConnectBT.
        /// </summary>
        private Guid zeroGuid = Guid.Empty;
        private Guid btGuid;
        /// <summary>
        /// Candidates for the name search: the DeviceDiscovered handler adds named devices and
        /// ConnectBT adds already-connected ones. The list is cleared at the start of each
        /// ConnectBT.
        /// </summary>
        private List<IDevice> gattDevices = new List<IDevice>();
        /// <summary>
        /// Frame buffer, with bcnt as the next write index; a frame completes when index 11 is
        /// written, so each frame occupies bytes 0 to 11.
        /// </summary>
        private byte[] receivedData = new byte[256];
        private int bcnt;
        private IDevice btDevice;
        /// <summary>
        /// Array from SetWmc; the indexes that FindMeter and AddMeter return select entries in it.
        /// </summary>
        private WindMeter[] windmtr;
        private WindMeterCollection wmc;
        private ICharacteristic sendCharacteristic;
        private ICharacteristic receiveCharacteristic;
        /// <summary>
        /// Static, so constructing another BlueTooth replaces the timer that earlier instances use.
        /// </summary>
        private static System.Timers.Timer rconTimer;


        /// <summary>
        /// Starts collecting named devices the adapter reports, and prepares a repeating 60-second
        /// timer that stays stopped until a disconnect event starts it.
        /// </summary>
        public BlueTooth()
        {
            bluetoothAdapter = CrossBluetoothLE.Current.Adapter;
            bluetoothAdapter.DeviceDiscovered += (sender, foundBleDevice) =>
            {
                if (foundBleDevice.Device != null && !string.IsNullOrEmpty(foundBleDevice.Device.Name))
                {
                    gattDevices.Add(foundBleDevice.Device);
                }
            };
            rconTimer = new System.Timers.Timer(60.0 * 1000.0); //1 minute
            rconTimer.Elapsed += async (sender, e) => await HandleTimer();
            rconTimer.AutoReset = true;
        }
        

        /// <summary>
        /// Must run before ConnectBT or any received frame, since both use wmc and windmtr.
        /// </summary>
        public void SetWmc(WindMeterCollection w)
        {
            wmc = w;
            windmtr = wmc.GetWindMeterCollection();
        }

        /// <summary>
        /// Tries the stored GUID when one is set, otherwise scans for btName, and its branches
        /// finish by sending Connected or Connect. show_msg false, which the reconnect timer
        /// passes, suppresses the alerts.
        /// </summary>
        public async void ConnectBT(bool show_msg)
        {
            bool found = false;
            btName = wmc.GetWMRName();
            btGuid = wmc.GetWMRGuid();
            gattDevices.Clear();
            if (btGuid != zeroGuid)
            {
                 //Device connect by btGuid
                try
                {
                    // Gives the connect-by-ID attempt ten seconds; a cancellation lands in the
                    // catch below.
                    CancellationTokenSource cts = new CancellationTokenSource(TimeSpan.FromSeconds(10));
                    // A device in any state other than Disconnected is left alone and reported as
                    // Connected.
                    if(( btDevice==null) || (btDevice.State == DeviceState.Disconnected))
                    {
                        ConnectParameters cparm= new ConnectParameters(false, true);
                        btDevice = await bluetoothAdapter.ConnectToKnownDeviceAsync(btGuid, cparm, cts.Token);
                        if (btDevice.State == DeviceState.Connected)
                        {
                            // Handlers are removed before they are added on each successful
                            // connect, so each disconnect runs them once.
                            bluetoothAdapter.DeviceDisconnected -= BluetoothAdapter_DeviceDisconnected;
                            bluetoothAdapter.DeviceConnectionLost -= BluetoothAdapter_DeviceConnectionLost;
                            bluetoothAdapter.DeviceDisconnected += BluetoothAdapter_DeviceDisconnected;
                            bluetoothAdapter.DeviceConnectionLost += BluetoothAdapter_DeviceConnectionLost;
                            // If StartBTUart throws, control goes to the catch below, so the timer
                            // is not stopped.
                            await StartBTUart(btDevice);
                            rconTimer.Stop();
                            MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connected");
                        }
                        else
                        {
                            if (show_msg)
                            {
                                // Choosing Reset clears the stored GUID, so the next ConnectBT
                                // searches by name.
                                var answer = await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error", "Error connecting to receiver by ID, Is the receiver on?", "Reset", "Continue");
                                if (answer)
                                    wmc.ClearWMRGuid();
                            }
                            MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                        }
                    }
                    else
                    {
                        if(show_msg)
                            await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error", "Already Connected", "OK");

                        MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connected");
                    }
                }
                catch
                {
                    if(show_msg)
                    { 
                        var answer= await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error", "Could not connect to receiver by ID, Is the receiver on?", "Reset", "Continue");
                        if(answer)
                            wmc.ClearWMRGuid();
                    }
                    MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                }
            }
            else
            {
                // Already-connected devices are added so a receiver connected earlier can still be
                // matched by name.
                foreach (IDevice Hd in bluetoothAdapter.ConnectedDevices )
                {
                    gattDevices.Add(Hd);
                }
                //Device find and connect by btName
                await bluetoothAdapter.StartScanningForDevicesAsync();
                // Only the first device named btName is used; the loop breaks after handling it,
                // whether it was already connected or not.
                foreach (var device in gattDevices)
                {
                    if (device.Name == btName )
                    {
                        found = true;
                        if (device.State == DeviceState.Connected ) 
                        {
                            if (show_msg)
                                await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error", "Already Connected", "OK");

                            MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connected");
                        }
                        else
                        {
                            int err = 0;
                            try
                            {
                                // The GUID is saved in the collection and in Preferences before
                                // connecting, so later calls, timer retries included, take the
                                // GUID path even if this connect fails.
                                Guid tmpGuid = device.Id;
                                wmc.SetWMRGuid(tmpGuid);
                                Preferences.Set("WMReceiver GUID", tmpGuid.ToString());


                                ConnectParameters cparm = new ConnectParameters(false, true);
                                await bluetoothAdapter.ConnectToDeviceAsync(device, cparm);
                                btDevice = device;
                                bluetoothAdapter.DeviceDisconnected -= BluetoothAdapter_DeviceDisconnected;
                                bluetoothAdapter.DeviceConnectionLost -= BluetoothAdapter_DeviceConnectionLost;
                                bluetoothAdapter.DeviceDisconnected += BluetoothAdapter_DeviceDisconnected;
                                bluetoothAdapter.DeviceConnectionLost += BluetoothAdapter_DeviceConnectionLost;
                                await StartBTUart(device);
                                rconTimer.Stop();
                                 
                                MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connected");
                            }
                            catch
                            {
                                // Any exception from connecting or from StartBTUart ends here and
                                // is reported just below.
                                err = 1;
                            }
                            if (err == 1)
                            {
                                if (show_msg)
                                    await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error", "Could not connect to receiver " + btName + " by name", "OK");
                                MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                            }
                        }
                        break;
                    }
                }
                // No discovered or connected device carried btName.
                if (!found)
                {
                    
                    if (show_msg)
                        await Xamarin.Forms.Application.Current.MainPage.DisplayAlert("Connect Error, ", btName + " not found","OK");
                    MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                }
            }
        }

        // Something bad happened, for instance the devices state could not be read.
        private void BluetoothAdapter_DeviceConnectionLost(object sender, DeviceErrorEventArgs e)
        {
            // Shows Disconnected, stops notifications without awaiting the task, and starts the
            // reconnect timer; the plain disconnect handler below does the same.
            MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Disconnected");
            receiveCharacteristic?.StopUpdatesAsync();
            SetReconnectTimer();
        }

       // The device disconnected or the signal was lost while connected.  This event isn't fired when you've requested the disconnection.
        private void BluetoothAdapter_DeviceDisconnected(object sender, DeviceEventArgs e)
        {
            MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Disconnected");
            receiveCharacteristic?.StopUpdatesAsync();
            SetReconnectTimer();
        }

        /// <summary>
        /// Starts a silent ConnectBT without waiting for it; AutoReset keeps the timer firing each
        /// minute until a successful connect stops it.
        /// </summary>
        private Task HandleTimer()
        {
            ConnectBT(false);
            return Task.CompletedTask;
        }

        private void SetReconnectTimer()
        {
            rconTimer.Start();
        }


        /// <summary>
        /// Looks up the UART service and receive characteristic and starts notifications; any
        /// failure or a missing service resets the button to Connect, and a failure is passed on
        /// to the caller's failure path.
        /// </summary>
        private async Task StartBTUart(IDevice connectedDevice)
        {
            try
            { 
                IService uartService = await connectedDevice.GetServiceAsync(GattIdentifiers.UartGattServiceId);
                if (uartService!=null)
                {
                    receiveCharacteristic = await uartService.GetCharacteristicAsync(GattIdentifiers.UartGattCharacteristicReceiveId);
                    if(receiveCharacteristic!=null)
                    {
					
                        IReadOnlyList<IDescriptor> descriptors = await receiveCharacteristic.GetDescriptorsAsync();
                        
                        // Reset before the handler is attached, so the first notification starts a
                        // fresh frame.
                        bcnt = 0;
                        // A notification may hold part of a frame, a whole frame or more, so bytes
                        // are appended one by one and a frame is dispatched when index 11 is
                        // filled. Example: a 20-byte notification completes one frame with bytes 0
                        // to 11 and leaves bytes 12 to 19 as the start of the next.
                        receiveCharacteristic.ValueUpdated += (o, args) =>
                        {
                            byte[] ba = args.Characteristic.Value;
                            for (int i=0, n=ba.Length; i<n; i++)
                            {
                                receivedData[bcnt]=ba[i];
                                // A 0xFF byte at indexes 0 to 10 drops the partial frame and the
                                // rest of this notification; only index 11 may hold 0xFF.
                                if (receivedData[bcnt] == 0xFF && bcnt != 11)
                                {
                                    bcnt = 0;
                                    receivedData[0] = 0;
                                    break;
                                }
                                else if (bcnt == 11)
								{
                                    // A '$' first byte selects the fixed-position text parser,
                                    // which has no checksum; any other first byte selects the
                                    // binary parser.
                                    if (receivedData[0] == 0x24)
                                        UpdateWmDataMini();
                                    else
                                        UpdateWmDataBinary();
                                    bcnt = 0;
                                    receivedData[0] = 0;
								}
								else
								{
                                    bcnt++;
                                    if (bcnt >= receivedData.Length)
                                    {
                                        bcnt = 0;
                                        receivedData[0] = 0;
                                        break;
                                    }
                                }
							}
                        };
                        
                        // Started only after the handler is attached, so the first notification
                        // already reaches it.
                        await receiveCharacteristic.StartUpdatesAsync();
                    }
                }
                else
				{
                    MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                }
            }
            catch
            {
                MessagingCenter.Send<BlueTooth, string>(this, "UpdConnectBtn", "Connect");
                throw;
            }
        }

        /// <summary>
        /// Parses a text frame. An XOR of the bytes after the first, up to '*', must match the two
        /// hex digits after '*'. '$' frames then carry meter readings, and '!' frames carry battery
        /// voltage and RSSI for known meters.
        /// </summary>
        private void UpdateWmData()
        {
            string valstr = Encoding.Default.GetString(receivedData);
            byte	cksum = 0;
            byte	recvd_cksum = 0;
            DateTime	Utime;
            int n;
            int ckploc=0;

            // The scan stops at '*' or at index bcnt - 3; if no '*' is found, ckploc stays 0 and
            // the digits are read from bytes 1 and 2.
            for (n = 1; n < (bcnt - 2); n++)
            {
                if (receivedData[n] == 0x2A)   // *
                {
                    ckploc = n;
                    break;
                }
				cksum ^= receivedData[n];

			}

            // Two hex characters form the received checksum, e.g. '4' and 'A' give 4*16 + 10 = 74.
            recvd_cksum = (byte)((hextoi((char)receivedData[ckploc+1]) * 16) + hextoi((char)receivedData[ckploc+2]));
            if (cksum != recvd_cksum)
			{
                valstr = string.Format("Bad Chksum {0}={1}" , cksum,recvd_cksum);
                MessagingCenter.Send<BlueTooth,string>(this, "UpdStatusLbl", valstr);
                return;
			}
            Utime = DateTime.Now;
            if (receivedData[0] == 0x24)
            {
                // Takes the text between the leading byte and '*', split on commas.
                valstr = Encoding.Default.GetString(receivedData, 1, (ckploc-1));  

                string[] tokens = valstr.Split(',');
                // Only frames with exactly six fields are used: 0 is the meter id, 1 the
                // direction, 3 the speed and 4 the unit; failed parses leave 0.
                if(tokens.Length==6)
				{

                    string mterid = tokens[0];

                    string wspd = tokens[3];

                    string unit_type = tokens[4];
                    int wdir;
                    double ws;
                    int idx;
                    int.TryParse(mterid, out idx);
                    double.TryParse(wspd, out ws);
                    int.TryParse(tokens[1],out wdir);

                    // Unit N scales the speed by 1.151 and M by 2.2369; any other unit leaves it
                    // unchanged.
                    if (unit_type == "N")
                        ws *= 1.151;
                    else if (unit_type == "M")
					{
                        ws *= 2.2369;
                    }
                    idx = wmc.FindMeter(mterid); //idx=-1 not found
                    if (idx >= 0)
					{
                        windmtr[idx].Isactive = true;
                        windmtr[idx].UpdateWindData(wdir, ws, Utime, wmc.GetFilter(), wmc.GetDataFilter());
                        windmtr[idx].UpdateWmsg(valstr);
                        wmc.SetLastUtime(Utime);
					}
                    else
					{
                        // An unknown meter is added and then updated like a known one; a negative
                        // index means it was skipped.
                        idx =wmc.AddMeter(mterid);
                        if (idx >= 0) //New meter added
                        {
                            windmtr[idx].Isactive = true;
                            windmtr[idx].UpdateWindData(wdir, ws, Utime,wmc.GetFilter(),wmc.GetDataFilter());
                            windmtr[idx].UpdateWmsg(valstr);
                            wmc.SetLastUtime(Utime);
                        }
                        else
                            MessagingCenter.Send<BlueTooth, string>(this, "UpdStatusLbl", "Skip meter "+mterid);   //WMC is full, cannot add meter

					}
                    
                }
			}
            else if (receivedData[0] == 0x21)  //!
			{
                valstr = Encoding.Default.GetString(receivedData, 1, (ckploc - 1));

                string[] tokens = valstr.Split(',');
                if (tokens.Length >= 2)
				{
                    // Field 0 is the meter id, 1 the battery volts and 2 the RSSI; a meter that
                    // FindMeter does not know is ignored.
                    string meterID = tokens[0];
                    string battvStr = tokens[1];
                    int rssiVal;
                    int.TryParse(tokens[2], out rssiVal);
                    float battV;
                    float.TryParse(battvStr, out battV);

                    int idx = wmc.FindMeter(meterID);
                    if (idx >= 0)
					{
                        windmtr[idx].SetBattV(battV);
                        windmtr[idx].SetRSSI(rssiVal);
                        windmtr[idx].SetUpdTime(Utime);
                    }

                }
			}
        }

        /// <summary>
        /// Checks and decodes a 12-byte binary frame: the XOR of bytes 0 to 9 must equal byte 10. A
        /// '#' frame gives RSSI (byte 1), meter id (2-3), direction (4-5), speed in hundredths
        /// (6-7) and battery in tenths of a volt (8). Frames with any other first byte are dropped
        /// after the check.
        /// </summary>
        private void UpdateWmDataBinary()
        {
            string valstr = Encoding.Default.GetString(receivedData);
            byte cksum = 0;
            byte recvd_cksum = 0;
            DateTime Utime;
            const int max_data_bytes = (11 - 1);
            const int ckploc = 10;

            for (int n = 0; n < max_data_bytes; n++)
            {
                cksum ^= receivedData[n];
            }

            recvd_cksum = receivedData[ckploc];
            if (cksum != recvd_cksum)
            {
                valstr = string.Format("Bad Chksum {0}={1}", cksum, recvd_cksum);
                MessagingCenter.Send<BlueTooth, string>(this, "UpdStatusLbl", valstr);
                return;
            }
            Utime = DateTime.Now;

            if (receivedData[0] == 0x23)  //#
            {
                byte msgType = receivedData[0];
                byte rssiVal = receivedData[1];
                // BitConverter reads the two-byte fields in the platform's byte order.
                UInt16 meterID = BitConverter.ToUInt16(receivedData, 2);
                UInt16 wdir = BitConverter.ToUInt16(receivedData, 4);
                UInt16 wspd = BitConverter.ToUInt16(receivedData, 6);
                byte vbatt = receivedData[8];
                byte spare1 = receivedData[9];
                byte spare2 = receivedData[10];
                byte spare3 = receivedData[11];
                string meterID_str = meterID.ToString();
                // E.g. raw 5325 becomes 53.25 before ConvertWindSpeed, and a battery byte of 37
                // becomes 3.7 V.
                double wind_speed = wmc.ConvertWindSpeed(wspd/100.0);  //sent as 5,325 assume mph
                double batt_v = vbatt / 10.0;
                int idx = wmc.FindMeter(meterID_str);//idx=-1 not found
                if (idx >= 0)
                {
                    windmtr[idx].Isactive = true;
                    windmtr[idx].UpdateWindData(wdir, wind_speed, Utime, wmc.GetFilter(), wmc.GetDataFilter());
                    windmtr[idx].SetBattV((float)batt_v);
                    windmtr[idx].SetRSSI(rssiVal);
                    wmc.SetLastUtime(Utime);
                }
                else
                {
                    // A newly added meter gets wind data only; its battery and RSSI are set by its
                    // next frame, when FindMeter finds it.
                    idx = wmc.AddMeter(meterID_str);
                    if (idx >= 0) //New meter added
                    {
                        windmtr[idx].Isactive = true;
                        windmtr[idx].UpdateWindData(wdir, wind_speed, Utime, wmc.GetFilter(), wmc.GetDataFilter());
                        wmc.SetLastUtime(Utime);
                        MessagingCenter.Send<BlueTooth, string>(this, "UpdStatusLbl", "Add meter " + meterID);
                    }

                }
            }
        }

        /// <summary>
        /// Decodes a '$' frame by fixed positions with no checksum: bytes 3 to 5 are direction text
        /// and bytes 6 to 8 speed text, scaled by 0.22369, always for meter "1". Example: "123" and
        /// "045" give direction 123 and speed 45 * 0.22369 = 10.066. Text that does not parse
        /// yields 0.
        /// </summary>
        private void UpdateWmDataMini()
        {
            string valstr = Encoding.Default.GetString(receivedData);
            DateTime Utime;
            if (receivedData[0] == 0x24) // $
            {
                //$RRR,sss,uu
                string meterID = "1";
                string windstr = Encoding.Default.GetString(receivedData, 3, 3);
                string spdstr = Encoding.Default.GetString(receivedData, 6, 3);
                double wind_speed;
                int windVal;
                double.TryParse(spdstr, out wind_speed);
                int.TryParse(windstr, out windVal);
                wind_speed *= 0.22369;
                Utime = DateTime.Now;
                int idx = wmc.FindMeter(meterID); //idx=-1 not found
                if (idx >= 0)
                {
                    windmtr[idx].Isactive = true;
                    windmtr[idx].UpdateWindData(windVal, wind_speed, Utime, wmc.GetFilter(), wmc.GetDataFilter());
                    windmtr[idx].UpdateWmsg(valstr);
                    wmc.SetLastUtime(Utime);
                }
                else
                {
                    idx = wmc.AddMeter(meterID);
                    if (idx >= 0) //New meter added
                    {
                        windmtr[idx].Isactive = true;
                        windmtr[idx].UpdateWindData(windVal, wind_speed, Utime, wmc.GetFilter(), wmc.GetDataFilter());
                        windmtr[idx].UpdateWmsg(valstr);
                        wmc.SetLastUtime(Utime);
                        MessagingCenter.Send<BlueTooth, string>(this, "UpdStatusLbl", "Add meter " + meterID);
                    }
                    else
                        MessagingCenter.Send<BlueTooth, string>(this, "UpdStatusLbl", "Skip meter " + meterID);   //WMC is full, cannot add meter

                }

            }
        }



        /// <summary>
        /// Value of one hex digit: '0'-'9' give 0-9, and 'A'-'F' or 'a'-'f' give 10-15, e.g. 'c'
        /// gives 12; anything else gives -1.
        /// </summary>
        int hextoi(char c)
		{

            if ((c >= '0') && (c <= '9'))
                return (c - '0');
            if ((c >= 'A') && (c <= 'F'))
                return (c + 10 - 'A');
            if ((c >= 'a') && (c <= 'f'))
                return (c + 10 - 'a');
            return (-1);
		}

    }

    /// <summary>
    /// Registered through the assembly-level Dependency attribute in this file; CreateExportFile
    /// returns whatever the platform IExport implementation's ExportFile returns.
    /// </summary>
    public class ExportData
    {
        public bool CreateExportFile(string inputFileName, string outputFileName)
        {
            return DependencyService.Get<IExport>().ExportFile(inputFileName, outputFileName);
        }

    }


}
