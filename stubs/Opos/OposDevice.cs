using Microsoft.Win32;
using OPOSCONSTANTSLib;

// Stand-in for the OPOS common control objects (COM controls on Windows): the Open, ClaimDevice
// and DeviceEnabled rules that the scanner and scale stand-ins share. A profile exists when
// HKLM\SOFTWARE\OLEforRetail\ServiceOPOS\<device class> holds a value or a subkey of its name.
namespace OposStub
{
    public abstract class OposDevice
    {
        private readonly string deviceClass;
        private bool open;
        private bool claimed;
        private bool enabled;

        protected OposDevice(string deviceClass)
        {
            this.deviceClass = deviceClass;
        }

        public int ResultCode { get; private set; }

        public string ControlObjectDescription
        {
            get { return "OPOS " + this.deviceClass + " control object stand-in"; }
        }

        public int ControlObjectVersion
        {
            // This value is fixed here, whereas the OPOS control reports the version of the
            // installed control object.
            get { return 1014000; }
        }

        public string ServiceObjectDescription
        {
            get { return this.open ? "OPOS " + this.deviceClass + " service object stand-in" : string.Empty; }
        }

        public int ServiceObjectVersion
        {
            get { return this.open ? 1014000 : 0; }
        }

        public int Open(string deviceName)
        {
            if (this.open)
                return this.Result(OPOS_Constants.OPOS_E_ILLEGAL);
            this.open = ProfileExists(this.deviceClass, deviceName);
            return this.Result(this.open ? OPOS_Constants.OPOS_SUCCESS : OPOS_Constants.OPOS_E_NOEXIST);
        }

        public int ClaimDevice(int timeout)
        {
            // The timeout is ignored here, and a claim succeeds whenever the device is open. The
            // OPOS control instead waits up to timeout milliseconds for another claimant and can
            // return OPOS_E_TIMEOUT.
            this.claimed = this.open;
            return this.Result(this.open ? OPOS_Constants.OPOS_SUCCESS : OPOS_Constants.OPOS_E_CLOSED);
        }

        public int ReleaseDevice()
        {
            if (!this.claimed)
                return this.Result(this.open ? OPOS_Constants.OPOS_E_NOTCLAIMED : OPOS_Constants.OPOS_E_CLOSED);
            this.DeviceEnabled = false;
            this.claimed = false;
            return this.Result(OPOS_Constants.OPOS_SUCCESS);
        }

        public int Close()
        {
            if (!this.open)
                return this.Result(OPOS_Constants.OPOS_E_CLOSED);
            this.ReleaseDevice();
            this.open = false;
            return this.Result(OPOS_Constants.OPOS_SUCCESS);
        }

        public bool DeviceEnabled
        {
            get { return this.enabled; }
            set
            {
                if (!this.SetterAllowed())
                    return;
                if (this.claimed)
                    this.enabled = value;
                else
                    this.Result(OPOS_Constants.OPOS_E_NOTCLAIMED);
            }
        }

        /// <summary>Sets ResultCode for a property setter: OPOS_E_CLOSED unless the device is open.</summary>
        protected bool SetterAllowed()
        {
            return this.Result(this.open ? OPOS_Constants.OPOS_SUCCESS : OPOS_Constants.OPOS_E_CLOSED) == 0;
        }

        protected int Result(OPOS_Constants code)
        {
            this.ResultCode = (int)code;
            return this.ResultCode;
        }

        private static bool ProfileExists(string deviceClass, string profile)
        {
            if (string.IsNullOrEmpty(profile))
                return false;
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(@"SOFTWARE\OLEforRetail\ServiceOPOS\" + deviceClass))
            {
                if (key == null)
                    return false;
                if (key.GetValue(profile) != null)
                    return true;
                using (RegistryKey subkey = key.OpenSubKey(profile))
                    return subkey != null;
            }
        }
    }
}
