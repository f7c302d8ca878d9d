using System;
using System.IO;
using OPOSCONSTANTSLib;
using OposStub;

// Stand-in for the OPOS scale control object (OPOSScale.ocx). ReadWeight reads the weight, an
// integer in thousandths of the unit, from the file named by OPOS_SCALE_INPUT.
namespace OposScale_CCO
{
    public class OPOSScale : OposDevice
    {
        public OPOSScale() : base("Scale")
        {
        }

        public int ReadWeight(out int weightData, int timeout)
        {
            weightData = 0;
            if (!this.DeviceEnabled)
                return this.Result(OPOS_Constants.OPOS_E_DISABLED);
            string path = Environment.GetEnvironmentVariable("OPOS_SCALE_INPUT");
            if (path == null || !File.Exists(path) || !int.TryParse(File.ReadAllText(path).Trim(), out weightData))
                return this.Result(OPOS_Constants.OPOS_E_TIMEOUT);
            return this.Result(OPOS_Constants.OPOS_SUCCESS);
        }
    }
}
