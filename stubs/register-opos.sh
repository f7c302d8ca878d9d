#!/bin/sh
# Stand-in for the registry entries that installing OPOS makes on Windows:
#   stubs/register-opos.sh SCANNER_PROFILE SCALE_PROFILE
# writes the two profiles under HKLM\SOFTWARE\OLEforRetail\ServiceOPOS\Scanner|Scale (default value:
# the stand-in service object's ProgID), and for OPOS.Scanner, OPOS.Scale and those ProgIDs
# HKCR\<ProgID>\CLSID and HKCR\CLSID\{guid}\InprocServer32 naming the stand-in control object file
# (stubs/Opos, built by the README's build command), so that ObjectInfo finds a file with version data.
set -e
[ $# -eq 2 ] || { echo "usage: $0 SCANNER_PROFILE SCALE_PROFILE" >&2; exit 2; }
OPOS_DLL="$(cd "$(dirname "$0")/Opos/bin/Debug/net48" && pwd)/Opos.dll"
export OPOS_DLL SCANNER="$1" SCALE="$2"
csharp -e '
var dll = System.Environment.GetEnvironmentVariable("OPOS_DLL");
foreach (var device in new[] { "Scanner", "Scale" }) {
  var profile = System.Environment.GetEnvironmentVariable(device.ToUpper());
  Microsoft.Win32.Registry.SetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\OLEforRetail\ServiceOPOS\" + device + @"\" + profile, "", "OposStub." + device);
  foreach (var progId in new[] { "OPOS." + device, "OposStub." + device }) {
    var hash = System.Security.Cryptography.MD5.Create().ComputeHash(System.Text.Encoding.UTF8.GetBytes(progId));
    var clsid = new System.Guid(hash).ToString("B").ToUpper();
    Microsoft.Win32.Registry.SetValue(@"HKEY_CLASSES_ROOT\" + progId + @"\CLSID", "", clsid);
    Microsoft.Win32.Registry.SetValue(@"HKEY_CLASSES_ROOT\CLSID\" + clsid + @"\InprocServer32", "", dll);
  }
}'
echo "registered scanner profile $1 and scale profile $2 ($OPOS_DLL)"
