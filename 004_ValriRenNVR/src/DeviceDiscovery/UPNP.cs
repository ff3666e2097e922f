/*
 * Finds UPnP devices on the network and reports each one as a CaptureDevice through
 * OnDeviceDiscovered. Start creates a ManagedUPnP Discovery for IPv4 and IPv6, hooks its events
 * and arms a one-shot timeout timer. Each added device is turned into a CaptureDevice carrying
 * name, model, maker and serial properties, unless the base class already knows its URI. Stop and
 * the timeout callback share one teardown that runs once under a lock and leaves the discovery
 * field null.
 */
using System;
using System.Net.NetworkInformation;
using ValriRen.NVR.Module.LayoutControl;
using ManagedUPnP;
using System.Threading;

namespace ValriRen.NVR.DeviceDiscovery
{
    /// <summary>
    /// A class to Discover Cameras using UPNP
    /// </summary>
    public class UPNP : DeviceDiscoveryBase
    {
        /// <summary>
        /// Non-null only between Start and the first teardown in _IsDiscoveryObjectNulled.
        /// </summary>
        private Discovery discovery;
        private Timer _t_timeout;
        private void _SetIsBusy(bool enable)
        {
            lock (_sync2)
            {
                _isbusy = enable;
            }    
        }

        private bool _IsBusy()
        {
            bool r = false;

            lock (_sync2)
            {
                r = _isbusy;
            }

            return r;
        }

       
        private object _sync2 = new object();
        private bool _isbusy = false;

        /// <summary>
        /// Starts the UPNP Device Discovery Process
        /// </summary>
        /// <returns></returns>
        public override bool Start()
        {
            bool ret = base.Start();

            if (ret)
            {
                _SetIsBusy(false);

                //https://upnpnp.codeplex.com/
                discovery = new Discovery(null, AddressFamilyFlags.IPv4 | AddressFamilyFlags.IPv6, false);
                discovery.DeviceAdded += discovery_DeviceAdded;
                discovery.SearchComplete += discovery_SearchComplete;
                discovery.Start();

                //start timer thread
                _t_timeout = new Timer(_t_timeout_cb, null, (int)TimeOut.TotalMilliseconds, Timeout.Infinite);
                
            }

            return ret;
        }

        private void discovery_SearchComplete(object sender, SearchCompleteEventArgs e)
        {
        }

        private void discovery_DeviceAdded(object sender, DeviceAddedEventArgs e)
        {
           // Can't use Device.URLBase because it's overruled by the Root Address Host IP Address
            Uri presentation_url = new UriBuilder("http",e.Device.RootHostAddresses[0].ToString()).Uri;

            _WriteToLog(LoggingBase.LogActivityType.Information, "Device discovered : Friendly Name : " + e.Device.FriendlyName + ", Device URI : " + presentation_url.ToString());

            if (IsDeviceAlreadyFound(presentation_url)) return;

            _WriteToLog(LoggingBase.LogActivityType.Information, "Device is a UPNP server.");
            
            
            CaptureDevice device_info = new CaptureDevice();
            device_info.DeviceURI = presentation_url;
            device_info.Standard = DeviceStandard.UPNP;
            device_info.HasHTTPServer = !string.IsNullOrWhiteSpace(e.Device.PresentationURL);

            //skip step of confirming if IPCam or NVR
            if (device_info.HasHTTPServer)
                device_info.Properties.Set("presentationurl", e.Device.PresentationURL); //Uri Type can't be saved to Settings
            else{
                device_info.HasHTTPServer = HasHTTPServer(device_info.DeviceURI.Host, 0);
                if (device_info.HasHTTPServer)
                    device_info.Properties.Set("presentationurl", "http://" + device_info.DeviceURI.Host);
            }

            _WriteToLog(LoggingBase.LogActivityType.Information, device_info.DeviceURI.Host + ", Has webserver : " + device_info.HasHTTPServer.ToString());
            
            // Set after the HTTP check, so the event raised below carries the full property set.
            device_info.Properties.Set("name", e.Device.FriendlyName);
            device_info.Properties.Set("hardware", e.Device.ModelName + " " + e.Device.ModelNumber);
            device_info.Properties.Set("manufacturer", e.Device.ManufacturerName);
            device_info.Properties.Set("manufacturerurl", e.Device.ManufacturerURL);
            device_info.Properties.Set("serialnumber", e.Device.SerialNumber);
            device_info.Properties.Set("uniquename", e.Device.UniqueDeviceName);
            
            //now invoke on device discovered
            DeviceDiscoveredEventArgs de = new DeviceDiscoveredEventArgs();
            de.Device = device_info;
            OnDeviceDiscovered(de);
        }

        /// <summary>
        /// Stops the UPNP Device Discovery
        /// </summary>
        public override void Stop()
        {
            // This check also tears discovery down. If the timeout already did so, or Start never
            // created it, the field is null and the log, timer disposal and base.Stop are all
            // skipped.
            if (!_IsDiscoveryObjectNulled())
            {

                _WriteToLog(LoggingBase.LogActivityType.Information, "User Cancelled Device Discovery");

                //stop timeout timer if one was set
                _t_timeout.Change(Timeout.Infinite, Timeout.Infinite);
                _t_timeout.Dispose();

                base.Stop();
            }
        }

        private void _t_timeout_cb(object state)
        {
            // Fires once after TimeOut and raises completion only when this call is the one that
            // tears discovery down, so an earlier Stop suppresses it. In this class the completed
            // event is raised only here, since the SearchComplete handler is empty.
            if (!_IsDiscoveryObjectNulled())
            {
                _WriteToLog(LoggingBase.LogActivityType.Information, "Device Discovery Timed Out, " + TimeOut.ToString());

                OnDeviceDiscoveryCompleted(new EventArgs());
            }
        }

        /// <summary>
        /// Tests and clears in one step: under _sync2 it stops, unhooks and disposes the current
        /// Discovery and sets the field to null. It returns false to the first caller and true to
        /// every later one, until Start creates a new object.
        /// </summary>
        private bool _IsDiscoveryObjectNulled()
        {
            bool r = false;
            lock (_sync2)
            {
                r = discovery == null;

                if (!r)
                {
                    discovery.Stop();
                    discovery.DeviceAdded -= discovery_DeviceAdded;
                    discovery.SearchComplete -= discovery_SearchComplete;
                    discovery.Dispose();
                    discovery = null;
                }
            }

            return r;
        }
    }
}
