/*
 * Makes this PC findable by a companion device over the LAN and Bluetooth, relaying what it learns
 * to a packaged app service on the same machine. At startup, and again whenever the network
 * becomes available, Start asks that service for a customer ID and a LAN listening port, then asks
 * it to enable its LAN and Bluetooth listeners. Once both values are known, a three-second
 * DispatcherTimer multicasts them as a small XML datagram. In parallel, an RFCOMM service is
 * advertised, and a BLE watcher looks for advertisers of a given service UUID. When a device's
 * GATT characteristic holds the same customer ID, the watcher pairs with it if needed and passes
 * its Bluetooth address back to the service.
 */
using GamingCenter.SDK;
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using Windows.ApplicationModel.AppService;
using Windows.Devices.Bluetooth;
using Windows.Devices.Bluetooth.Advertisement;
using Windows.Devices.Bluetooth.GenericAttributeProfile;
using Windows.Devices.Bluetooth.Rfcomm;
using Windows.Devices.Enumeration;
using Windows.Foundation;
using Windows.Foundation.Collections;
using Windows.Networking;
using Windows.Networking.Sockets;
using Windows.Storage.Streams;

namespace AutoConnectHelper
{
    /// <summary>
    /// App.xaml 的互動邏輯
    /// </summary>
    public partial class App : Application
    {

        /// <summary>
        /// Win32 INI reader used by Timer_Tick to pick up a listening port written to a file under
        /// the packaged app's LocalState folder.
        /// </summary>
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string lpDefault, StringBuilder lpReturnedString, int nSize, string lpFileName);

        


        /// <summary>
        /// Multicast group and port that Timer_Tick joins and sends to; the port is passed to
        /// BindServiceNameAsync and GetOutputStreamAsync as a service-name string.
        /// </summary>
        private string _multicastAddress = "224.77.77.77";
        private string _multicastPort = "12177";
        /// <summary>
        /// Both start empty and are filled from the app service in Start; multicast only begins
        /// once both are non-empty, and Timer_Tick refreshes the port on every tick.
        /// </summary>
        private string _listeningPort = "";
        private string _cusid = "";
        /// <summary>
        /// The first GUID filters BLE advertisements and picks the GATT service; the second names
        /// the characteristic whose UTF-8 value is compared with _cusid.
        /// </summary>
        private string _serviceGuid = "96A5F0C0-2F66-445E-8913-85CEC0E7CD08";
        private string _asusIDGuid = "EAC7A4FF-2CDF-4641-8920-24166A770ACD";

        /// <summary>
        /// Each of these four is stopped and nulled by the network handler before Start creates
        /// them again, so at most one set is live at a time.
        /// </summary>
        private System.Windows.Threading.DispatcherTimer _multicastTimer;
        private BluetoothLEAdvertisementWatcher _bleWatcher;
        private RfcommServiceProvider _provider;
        public StreamSocketListener _socketListener;


        /// <summary>
        /// Initial count 1, so only one BLE advertisement is processed at a time; _isBusy lets
        /// advertisements arriving during a run return at once instead of waiting on the semaphore.
        /// </summary>
        private SemaphoreSlim connectSemaphore = new SemaphoreSlim(1);
        private bool _isBusy = false;


        /// <summary>
        /// Ends every other process running under this executable's name, so only this instance
        /// advertises and relays.
        /// </summary>
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            System.Diagnostics.Process currentProcess = System.Diagnostics.Process.GetCurrentProcess();
            foreach (var process in System.Diagnostics.Process.GetProcessesByName(currentProcess.ProcessName))
            {
                if (process.Id != currentProcess.Id)
                {
                    process.Kill();
                }
            }
            // The subscription is made before Start, so a later network reconnect always tears
            // down and rebuilds the listeners.
            NetworkChange.NetworkAvailabilityChanged += NetworkChange_NetworkAvailabilityChanged;
            System.Threading.Thread.Sleep(1000);
            Start();
        }

        void NetworkChange_NetworkAvailabilityChanged(object sender,

NetworkAvailabilityEventArgs e)
        {
            // Only the transition to available matters; losing the network leaves everything
            // running until it comes back.
            if (e.IsAvailable)
            {
                // Teardown runs in the same order as Start builds things: the multicast timer,
                // then the RFCOMM advertising and its socket listener, then the BLE watcher.
                // Nulling each field keeps a second reconnect from stopping an object twice.
                if (_multicastTimer != null)
                {
                    _multicastTimer.Stop();
                    _multicastTimer = null;
                }

                if (_provider != null)
                {
                    _provider.StopAdvertising();
                    _provider = null;
                }
                if (_socketListener != null)
                {
                    _socketListener.Dispose();
                    _socketListener = null;
                }
                if (_bleWatcher != null)
                {
                    _bleWatcher.Stop();
                    _bleWatcher = null;
                }
                System.Threading.Thread.Sleep(1000);
                Start();
            }
        }

        /// <summary>
        /// Four independent stages run in order: customer ID, LAN listener and port, RFCOMM
        /// advertising, and the BLE watcher. Each stage sits in its own try, so a failure in one
        /// still lets the later stages run.
        /// </summary>
        private async void Start()
        {
            try
            {

                try
                {
                    AppServiceConnection appServiceConnection = new AppServiceConnection();
                    appServiceConnection.AppServiceName = "com.asus.armourycrate.rogid";
                    appServiceConnection.PackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                    // Every app-service call in this file polls the WinRT operation every 500 ms
                    // until it leaves Started, then calls GetResults, which throws if the
                    // operation ended in error; the surrounding catch absorbs that.
                    var status = appServiceConnection.OpenAsync();
                    while (status.Status == AsyncStatus.Started)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    if (status.GetResults() == AppServiceConnectionStatus.Success)
                    {
                        // The request carries no values; the reply's CustomerID entry becomes
                        // _cusid. Any exception leaves _cusid unchanged, and the check after the
                        // LAN stage then skips multicast.
                        var data = appServiceConnection.SendMessageAsync(null);
                        while (data.Status == AsyncStatus.Started)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        var response = data.GetResults();
                        if (response.Status == AppServiceResponseStatus.Success)
                        {
                            _cusid = response.Message["CustomerID"].ToString();

                        }
                    }
                }
                catch (Exception ex)
                {

                }



                try
                {
                    AppServiceConnection appServiceConnection = new AppServiceConnection();
                    appServiceConnection.AppServiceName = "com.asus.armourycrate";
                    appServiceConnection.PackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                    var status = appServiceConnection.OpenAsync();
                    while (status.Status == AsyncStatus.Started)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    if (status.GetResults() == AppServiceConnectionStatus.Success)
                    {
                        // The request is built with the SDK's value set and converted to a WinRT
                        // ValueSet; the reply nests its answer in a "Reply" ValueSet, from which
                        // Port is read.
                        AsusValueSet request = new AsusValueSet();
                        request.Set("Target", "MobilePlugin");
                        request.Set("Cmd", "EnableLANListener");
                        var valueSet = request.ToValueSet();

                        var data = appServiceConnection.SendMessageAsync(valueSet);
                        while (data.Status == AsyncStatus.Started)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        var response = data.GetResults();
                        if (response.Status == AppServiceResponseStatus.Success)
                        {
                            AsusValueSet resp = ((ValueSet)response.Message["Reply"]).ToAsusValueSet();
                            _listeningPort = resp["Port"].ToString();


                        }
                    }
                    

                }
                catch (Exception ex)
                {
                }
                // Multicast needs both values. For example, a customer ID with no port, or a port
                // with no customer ID, starts no timer.
                if (_cusid.Length > 0 && _listeningPort.Length > 0)
                {
                    StartMulticast();
                }
            }
            catch (Exception ex)
            { 
            }

            try
            {
                // The RFCOMM service is created, and the listener is bound to its service ID
                // string, before advertising starts, so incoming RFCOMM connections for that ID
                // reach _socketListener.
                _provider = await RfcommServiceProvider.CreateAsync(RfcommServiceId.FromUuid(Guid.Parse("9EDA8C5F-FCB2-4141-ADA7-32D59E5D30A4")));

                _socketListener = new StreamSocketListener();

                await _socketListener.BindServiceNameAsync(_provider.ServiceId.AsString());


                // The second argument also makes the Bluetooth radio discoverable while
                // advertising.
                _provider.StartAdvertising(_socketListener, true);

                try
                {

                    AppServiceConnection appServiceConnection = new AppServiceConnection();
                    appServiceConnection.AppServiceName = "com.asus.armourycrate";
                    appServiceConnection.PackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                    var status = appServiceConnection.OpenAsync();
                    while (status.Status == AsyncStatus.Started)
                    {
                        System.Threading.Thread.Sleep(500);
                    }

                    // The reply to EnableBTListener is read but not inspected, so a refusal goes
                    // unnoticed here.
                    if (status.GetResults() == AppServiceConnectionStatus.Success)
                    {
                        AsusValueSet request = new AsusValueSet();
                        request.Set("Target", "MobilePlugin");
                        request.Set("Cmd", "EnableBTListener");
                        var valueSet = request.ToValueSet();

                        var data = appServiceConnection.SendMessageAsync(valueSet);
                        while (data.Status == AsyncStatus.Started)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        var response = data.GetResults();
                    }

                }
                catch (Exception ex)
                {
                }
            }
            catch (Exception ex)
            {
            }

            try
            {
                _bleWatcher = new BluetoothLEAdvertisementWatcher();
                // Active scanning also requests scan responses. The filter passes on only
                // advertisements listing _serviceGuid, which BleWatcher_Received then confirms
                // over GATT.
                _bleWatcher.ScanningMode = BluetoothLEScanningMode.Active;
                _bleWatcher.AdvertisementFilter = new BluetoothLEAdvertisementFilter
                {
                    Advertisement = new BluetoothLEAdvertisement
                    {
                        ServiceUuids = { Guid.Parse(_serviceGuid) }
                    }


                };
                _bleWatcher.Received += BleWatcher_Received;
                _bleWatcher.Start();
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Connects to the advertiser and reads each matching characteristic of each matching
        /// service. A value equal to _cusid triggers pairing when the device is not yet paired, and
        /// records the address. A recorded address is then sent to the app service as a ConnectBLE
        /// command.
        /// </summary>
        private async void BleWatcher_Received(BluetoothLEAdvertisementWatcher sender, BluetoothLEAdvertisementReceivedEventArgs args)
        {
            if (_isBusy)
            {
                return;
            }
            try
            {
                connectSemaphore.Wait();
                _isBusy = true;
                // Zero means no characteristic matched; it is tested after the GATT walk, so the
                // app service is contacted at most once per advertisement.
                ulong connectDeviceAddress = 0;
                // A null device, for example one that has gone out of range, skips the GATT walk
                // and leaves the address at zero.
                var device = await BluetoothLEDevice.FromBluetoothAddressAsync(args.BluetoothAddress);
                if (device != null)
                {
                    // Uncached forces the services and characteristics to be read from the device
                    // itself rather than from the system cache.
                    var gattResult = await device.GetGattServicesForUuidAsync(Guid.Parse(_serviceGuid), BluetoothCacheMode.Uncached);
                    foreach (var service in gattResult.Services)
                    {
                        var characteristicResult = await service.GetCharacteristicsForUuidAsync(Guid.Parse(_asusIDGuid), BluetoothCacheMode.Uncached);
                        foreach (var characteristic in characteristicResult.Characteristics)
                        {
                            var readValueResult = await characteristic.ReadValueAsync();
                            if (readValueResult.Status == GattCommunicationStatus.Success)
                            {
                                var value = Encoding.UTF8.GetString(readValueResult.Value.ToArray());
                                if (value == _cusid)
                                {
                                    if (!device.DeviceInformation.Pairing.IsPaired)
                                    {
                                        await Pair(device.DeviceInformation);
                                    }
                                    connectDeviceAddress = args.BluetoothAddress;
                                }


                            }
                        }

                        // Each GATT service is disposed after its characteristics are read, and
                        // the device after all services, before the app-service call is made.
                        service.Dispose();
                    }
                    device.Dispose();
                    device = null;

                }
                if (connectDeviceAddress != 0)
                {
                    try
                    {
                        AppServiceConnection appServiceConnection = new AppServiceConnection();
                        appServiceConnection.AppServiceName = "com.asus.armourycrate";
                        appServiceConnection.PackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                        var status = appServiceConnection.OpenAsync();
                        while (status.Status == AsyncStatus.Started)
                        {
                            System.Threading.Thread.Sleep(500);
                        }

                        if (status.GetResults() == AppServiceConnectionStatus.Success)
                        {
                            AsusValueSet request = new AsusValueSet();
                            request.Set("Target", "MobilePlugin");
                            request.Set("Cmd", "ConnectBLE");
                            // The raw 64-bit Bluetooth address from the advertisement is sent as
                            // is, not the device ID.
                            request.Set("BluetoothAddress", connectDeviceAddress);
                            var valueSet = request.ToValueSet();
                            var data = appServiceConnection.SendMessageAsync(valueSet);
                            while (data.Status == AsyncStatus.Started)
                            {
                                System.Threading.Thread.Sleep(500);
                            }
                            var response = data.GetResults();

                        }


                    }
                    catch (Exception ex)
                    {
                    }
                }
                device = null;
            }
            catch (Exception ex)
            {
            }
            finally
            {
                // Runs on success, failure and early exceptions alike, so the next advertisement
                // is never blocked by a failed attempt.
                _isBusy = false;
                connectSemaphore.Release();
            }
        }

        /// <summary>
        /// Requests confirm-only pairing with no protection level. The handler is attached only for
        /// this call and removed afterwards, so later pairings made elsewhere do not reach it.
        /// </summary>
        private async Task Pair(DeviceInformation deviceInfo)
        {
            DeviceInformationCustomPairing customPairing = deviceInfo.Pairing.Custom;

            customPairing.PairingRequested += PairingRequestedHandler;

            DevicePairingResult result = await customPairing.PairAsync(DevicePairingKinds.ConfirmOnly, DevicePairingProtectionLevel.None);


            //unsubscribe from the eventHandler
            customPairing.PairingRequested -= PairingRequestedHandler;
        }
        private void PairingRequestedHandler(DeviceInformationCustomPairing sender, DevicePairingRequestedEventArgs args)
        {
            // Only ConfirmOnly is accepted, and only when the user answers Yes. Any other answer,
            // and every other pairing kind, returns without calling Accept, and the pairing does
            // not complete.
            switch (args.PairingKind)
            {
                case DevicePairingKinds.ConfirmOnly:
                    // The customer id goes out in the clear on the LAN, so the user confirms each pairing.
                    if (MessageBox.Show("Pair with " + args.DeviceInformation.Name + "?", "Bluetooth", MessageBoxButton.YesNo) == MessageBoxResult.Yes)
                        args.Accept();
                    break;
                case DevicePairingKinds.ProvidePin:
                    {
                        break;
                    }
                case DevicePairingKinds.ConfirmPinMatch:
                    {
                        break;
                    }
                default: break;

            }
        }

        public void StartMulticast()
        {
            // Runs on the UI dispatcher because a DispatcherTimer ticks on the thread that created
            // it, and Start can be reached from the network-change event's thread.
            this.Dispatcher.Invoke(() =>
            {
                try
                {
                    _multicastTimer = new System.Windows.Threading.DispatcherTimer();
                    // Sets the broadcast rate to one datagram per IPv4 address every three
                    // seconds.
                    _multicastTimer.Interval = TimeSpan.FromSeconds(3);
                    _multicastTimer.Tick += Timer_Tick;
                    _multicastTimer.Start();
                }
                catch (Exception ex)
                {
                }

            });


        }

        /// <summary>
        /// Each tick first refreshes the listening port, then builds and multicasts the XML
        /// announcement. All failures are swallowed, so the next tick simply tries again.
        /// </summary>
        private async void Timer_Tick(object sender, object e)
        {
            try
            {
                string dataString = "";
                StringBuilder dataStringBuilder = new StringBuilder(256);
                // The INI file lives under the local application data Packages folder for the same
                // package family the app service belongs to.
                string iniFile = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData) + "\\Packages\\B9ECED6F.ArmouryCrate_qmba6cd70vzyy\\LocalState\\ConnectInfo.ini";
                dataStringBuilder.Clear();
                // With the default of empty, a missing file or key leaves the buffer empty, and
                // the code falls back to asking the app service for the port. The value is read
                // with a 256-character limit.
                GetPrivateProfileString("Section", "ListeningPort", "", dataStringBuilder, 256, iniFile);
                if (dataStringBuilder.ToString().Length > 0)
                {
                    _listeningPort = dataStringBuilder.ToString();
                }
                else
                {
                    try
                    {

                        AppServiceConnection appServiceConnection = new AppServiceConnection();
                        appServiceConnection.AppServiceName = "com.asus.armourycrate";
                        appServiceConnection.PackageFamilyName = "B9ECED6F.ArmouryCrate_qmba6cd70vzyy";
                        var status = appServiceConnection.OpenAsync();
                        while (status.Status == AsyncStatus.Started)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                        if (status.GetResults() == AppServiceConnectionStatus.Success)
                        {
                            AsusValueSet request = new AsusValueSet();
                            request.Set("Target", "MobilePlugin");
                            request.Set("Cmd", "GetListeningPort");
                            var valueSet = request.ToValueSet();

                            var data = appServiceConnection.SendMessageAsync(valueSet);
                            while (data.Status == AsyncStatus.Started)
                            {
                                System.Threading.Thread.Sleep(500);
                            }

                            var response = data.GetResults();
                            if (response.Status == AppServiceResponseStatus.Success)
                            {
                                AsusValueSet resp = ((ValueSet)response.Message["Reply"]).ToAsusValueSet();
                                _listeningPort = resp["Port"].ToString();

                            }
                        }

                    }
                    catch (Exception ex)
                    {

                    }
                }

                // Nothing is sent without a port. If both the INI file and the app service fail,
                // _listeningPort keeps the last value it had.
                if (_listeningPort.Length > 0)
                {
                    dataString = "";
                    if (_cusid.Length > 0)
                    {
                        // Builds a root element holding one LAN element. For example, port "5000"
                        // and customer ID "abc" give a LAN element with Port="5000" CusID="abc",
                        // and OuterXml turns the document into the payload string.
                        var xmlDoc = new System.Xml.XmlDocument();
                        var xmlRoot = xmlDoc.CreateElement("ASUS_ARMOURY_CRATE");
                        var xmlLan = xmlDoc.CreateElement("LAN");
                        xmlLan.SetAttribute("Port", _listeningPort);
                        xmlLan.SetAttribute("CusID", _cusid);
                        xmlRoot.AppendChild(xmlLan);
                        xmlDoc.AppendChild(xmlRoot);
                        dataString = xmlDoc.OuterXml;
                    }
                    if (dataString.Length > 0)
                    {
                        try
                        {
                            // Host addresses are enumerated on every tick, so an adapter that
                            // gains or loses an IPv4 address is picked up on the next tick.
                            var addrList = Dns.GetHostEntry(Dns.GetHostName()).AddressList;
                            for (var i = 0; i < addrList.Length; i++)
                            {
                                if (addrList[i].AddressFamily == AddressFamily.InterNetwork)
                                {
                                    // A fresh socket per send is bound to the multicast port
                                    // itself; setting MulticastOnly first lets it share that port
                                    // with other multicast sockets already bound to it.
                                    var datagramSocket = new DatagramSocket();
                                    datagramSocket.Control.MulticastOnly = true;
                                    try
                                    {
                                        await datagramSocket.BindServiceNameAsync(_multicastPort);
                                        var multicast = new HostName(_multicastAddress);
                                        datagramSocket.JoinMulticastGroup(multicast);
                                        var multicastStream = await datagramSocket.GetOutputStreamAsync(multicast, _multicastPort);
                                        var multicastWriter = new DataWriter(multicastStream);
                                        // The XML is written as UTF-8, and StoreAsync flushes it
                                        // as one datagram to the group address and port.
                                        multicastWriter.UnicodeEncoding = global::Windows.Storage.Streams.UnicodeEncoding.Utf8;
                                        multicastWriter.WriteString(dataString);
                                        await multicastWriter.StoreAsync();
                                        multicastWriter.Dispose();
                                        datagramSocket.Dispose();

                                    }
                                    catch (Exception ex)
                                    {
                                        // A failed send disposes only this socket, and the loop
                                        // goes on with the next IPv4 address.
                                        datagramSocket.Dispose();
                                        datagramSocket = null;
                                    }

                                }
                            }
                            addrList = null;
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }
            }
            catch (Exception ex)
            {

            }
        }
    }
}
