using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Win32;
using System.IO;

namespace DualTest2
{
    /// <summary>
    /// Fills a RichTextBox with details of a control or service object, using the
    /// CONTROL_OBJECT_INFO template from the resource file.
    /// </summary>
    class ObjectInfo
    {
        /// <summary>
        /// A relative path resolves against the current working directory, which is not necessarily
        /// the folder holding the executable.
        /// </summary>
        private const string resourceFile = ".\\strings.resx";

        private string formattingTemplate;

        /// <summary>Gets the size, in bytes, of the file version information for the specified file.</summary>
        /// <param name="lptstrFilename">The name of the file of interest, or the resource name of an executable module loaded by the LoadLibrary function.</param>
        /// <param name="lpdwHandle">Unused; set to null.</param>
        [DllImport("version.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern Int32 GetFileVersionInfoSize([MarshalAs(UnmanagedType.LPTStr)] string lptstrFilename, out Int32 lpdwHandle);

        /// <summary>Outputs specified file version information to buffer.</summary>
        /// <param name="lptstrFilename">The name of the file to obtain version information from, or the resource name of an executable module loaded by the LoadLibrary function.</param>
        /// <param name="dwHandle">Unused; set to null.</param>
        /// <param name="dwLen">Size, in bytes, to allocate for the lpData buffer. Call the GetFileVersionInfoSize function first to retrieve the required buffer size.</param>
        /// <param name="lpData">Pointer to a buffer that receives the file-version information.</param>
        [DllImport("version.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool GetFileVersionInfo([MarshalAs(UnmanagedType.LPTStr)] string lptstrFilename, Int32 dwHandle, Int32 dwLen, byte[] lpData);

        /// <summary>Retrieves information about the specified language and code page, which can be used in a subsequent call to the VerQueryValue function.</summary>
        /// <param name="pBlock">A pointer to the file-version resource.</param>
        /// <param name="lpSubBlock">A subblock containing either the translation or file description information.</param>
        /// <param name="lplpBuffer">When the function returns, contains an array of uint values, each identifying a language and code page combination.</param>
        /// <param name="puLen">When the function returns, contains a pointer to the length, in bytes, of the array referenced by lpTranslate.</param>
        [DllImport("version.dll", SetLastError = true, CharSet = CharSet.Auto)]
        public static extern bool VerQueryValue(byte[] pBlock, string lpSubBlock, out IntPtr lplpBuffer, out Int32 puLen);

        [DllImport("USER32.dll")]
        static extern IntPtr SendMessage(IntPtr hWnd, UInt32 msg, IntPtr wp, IntPtr lp);

        private class ParaMessages
        {
            public static uint PFM_SPACEAFTER = 0x80;
            public static uint PFM_LINESPACING = 0x100;
            public static uint EM_SETEVENTMASK = (0x0400 + 69);
            public static uint EM_GETPARAFORMAT = (0x400 + 61);
            public static uint EM_SETPARAFORMAT = (0x400 + 71);
            public static uint EM_SETTYPOGRAPHYOPTIONS = (0x400 + 202);
            public static uint WM_SETREDRAW = 0x000B;
            public static uint TO_ADVANCEDTYPOGRAPHY = 0x00000001;
            public static uint PFM_ALIGNMENT = 8;
            public static uint SCF_SELECTION = 0x0001;
        }

        /// <summary>
        /// Field order and sizes must match the native PARAFORMAT2 layout, since the struct is
        /// marshalled sequentially. Reordering or resizing a field shifts every later field.
        /// </summary>
        struct PARAFORMAT2
        {
            public Int32 cbSize;
            public UInt32 dwMask; /* See PFM_* defines */
            public Int16 wNumbering; /* PFN_* defines */
            public Int16 wReserved;
            public Int32 dxStartIndent; /* Left indent */
            public Int32 dxRightIndent; /* Right indent */
            public Int32 dxOffset; /* Indent of 1st line */
            public Int16 wAlignment;
            public Int16 cTabCount;

            /// <summary>
            /// The native struct holds exactly 32 tab stops. A different SizeConst breaks the size
            /// check against cbSize.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public int[] rgxTabs;

            /* Extended stuff for PARAFORMAT2 starts here */

            /* These are in twips */
            public Int32 dySpaceBefore; /* Vertical spacing before para */
            public Int32 dySpaceAfter; /* Vertical spacing after para */
            public Int32 dyLineSpacing; /* Line spacing depending on Rule */

            /* This only applies to Asian character sets. */
            public Int16 sStyle; /* Style handle */
            public byte bLineSpacingRule; /* Rule for line spacing (see tom.doc) */
            public byte bOutlineLevel; /* Outline Level */

            /* Shading */
            public Int16 wShadingWeight; /* Shading in hundredths of a per cent */
            public Int16 wNumberingStart;
            public Int16 wNumberingStyle;
            public Int16 wNumberingTab;
            public Int16 wBorderSpace;
            public Int16 wBorderWidth;
            public Int16 wBorders;
        }

        public ObjectInfo()
        {
            // The template stays null when the file or key is missing. Every formatting method
            // then shows the "Unable to open" text and returns false.
            formattingTemplate = null;
            //
            // Load template strings

            try
            {
                using (ResXResourceSet resSet = new ResXResourceSet(resourceFile))
                {
                    // Returns null when the key is absent, which is handled the same way as a
                    // missing file.
                    formattingTemplate = resSet.GetString("CONTROL_OBJECT_INFO");
                }
            }
            catch
            {
                // Simply don't load messages
            }
        }

        public bool ControlObjectData(RichTextBox rtb, string controlObjectClass, string controlObjectDescription, int controlObjectVersion)
        {
            bool loaded = (formattingTemplate != null) ;

            if (loaded)
            {
                // Convert object information to strings
                string oleFileName = OLEFileName(controlObjectClass);
                // VersionInfoGet throws Win32Exception when the file has no version data. Nothing
                // here catches it, so it reaches the caller. With no file name, the fields are blank.
                Dictionary<string, string> oleVersion = VersionInfoGet(oleFileName, "FileVersion", "LegalCopyright");
                // The version is packed as major*1000000 + minor*1000 + build, so 1014002 gives
                // "1.14.2".
                string objectVersion = string.Format("{0}.{1}.{2}", controlObjectVersion / 1000000, (controlObjectVersion % 1000000) / 1000, controlObjectVersion % 1000);

                // Format the text
                SetParagraphSpacing(rtb, 1);

                // The template must use only placeholders {0} to {4}. A higher index makes
                // string.Format throw FormatException.
                rtb.Text = string.Format(formattingTemplate,
                                         oleFileName,
                                         controlObjectDescription,
                                         objectVersion,
                                         oleVersion.ContainsKey("FileVersion") ? oleVersion["FileVersion"] : string.Empty,
                                         oleVersion.ContainsKey("LegalCopyright") ? oleVersion["LegalCopyright"] : string.Empty);
            }
            else
            {
                // Failed to load the template file
                SetParagraphSpacing(rtb, 1);
                rtb.Text = string.Format("Unable to open resource file: {0}", resourceFile);
            }

            return loaded;
        }

        public bool ServiceObjectData(RichTextBox rtb, string serviceObjectClass, string profileName, string serviceObjectDescription, int serviceObjectVersion)
        {
            bool loaded = (formattingTemplate != null);

            if (loaded)
            {
                // Identify service object by looking in registry
                string serviceObjectName = ServiceObjectName(serviceObjectClass, profileName);
                // The result of ObjectData replaces the earlier flag. A null service object name
                // still formats blank fields and returns true.
                loaded = ObjectData(rtb, serviceObjectName, serviceObjectDescription, serviceObjectVersion);
            }

            return loaded;
        }

        private bool ObjectData(RichTextBox rtb, string objectClass, string objectDescription, int objectVersion)
        {
            bool loaded = (formattingTemplate != null);

            if (loaded)
            {
                if (objectClass == null)
                {
                    // Service object information not available
                    SetParagraphSpacing(rtb, 1);
                    // No registry entry was found, so all five fields are shown empty rather than
                    // leaving stale text in the box.
                    rtb.Text = string.Format(formattingTemplate, string.Empty, string.Empty, string.Empty, string.Empty, string.Empty);
                }
                else
                {
                    // Convert object information to strings
                    string oleFileName = OLEFileName(objectClass);
                    Dictionary<string, string> oleVersion = VersionInfoGet(oleFileName, "FileVersion", "LegalCopyright");
                    // Uses the same packing as ControlObjectData, e.g. 2001005 gives "2.1.5".
                    string versionText = string.Format("{0}.{1}.{2}", objectVersion / 1000000, (objectVersion % 1000000) / 1000, objectVersion % 1000);

                    // Format the text
                    SetParagraphSpacing(rtb, 1);

                    rtb.Text = string.Format(formattingTemplate,
                                             oleFileName,
                                             objectDescription,
                                             versionText,
                                             oleVersion.ContainsKey("FileVersion") ? oleVersion["FileVersion"] : string.Empty,
                                             oleVersion.ContainsKey("LegalCopyright") ? oleVersion["LegalCopyright"] : string.Empty);
                }
            }
            else
            {
                // Failed to load the template file
                SetParagraphSpacing(rtb, 1);
                rtb.Text = string.Format("Unable to open resource file: {0}", resourceFile);
            }

            return loaded;
        }

        /// <summary>
        /// Returns one entry for every requested key, even if not found. A missing value is stored
        /// as null, so the callers' ContainsKey checks always pass and string.Format renders the
        /// null as empty text. A null file name (no server registered) gives no entries at all,
        /// and the callers show those fields blank.
        /// </summary>
        private Dictionary<string, string> VersionInfoGet(string fileName, params string[] keys)
        {
            int handle;

            if (fileName == null)
                return new Dictionary<string, string>();

            // Determine size of buffer required to hold version information.
            int size = GetFileVersionInfoSize(fileName, out handle);
            // Zero means no version resource or an unreadable file. SetLastError lets
            // Win32Exception pick up the reason.
            if (size == 0)
                throw new Win32Exception();

            // Read version information.
            byte[] buffer = new byte[size];
            bool result = GetFileVersionInfo(fileName, 0, size, buffer);
            if (!result)
                throw new Win32Exception();

            // Get all available translations (en-us, fr-ca, etc.) for version information
            int length;
            IntPtr ptr;
            uint[] sources;

            // Each Translation entry is 4 bytes: a 16-bit language followed by a 16-bit code page.
            result = VerQueryValue(buffer, @"\VarFileInfo\Translation", out ptr, out length);
            if (result)
            {
                // Any trailing bytes short of a full entry are dropped by the integer division,
                // and the loop bound stops before them.
                sources = new uint[length / 4];
                int index = 0;
                for (int offset = 0; offset < length; offset += 4)
                {
                    // The language goes in the high 16 bits and the code page in the low 16 bits,
                    // so language 0x0409 with code page 0x04B0 gives 0x040904B0. The ushort cast
                    // keeps a negative short from sign-extending into the high half. The high half
                    // needs no such cast, because the shift pushes the extended bits out.
                    sources[index] = ((uint)Marshal.ReadInt16(ptr, offset) << 16) | (ushort)Marshal.ReadInt16(ptr, offset + 2);
                    index++;
                }

            }
            else
            {
                // In case there is no translation available try to use english and default 
                // codepage combinations.
                sources = new uint[] {0x040904B0, 0x040904E4, 0x04090000};
            }

            // For example, 0x040904B0 becomes "\StringFileInfo\040904B0\", and the key name is
            // appended at query time.
            string[] paths = Array.ConvertAll(sources, x => @"\StringFileInfo\" + x.ToString("X8") + @"\");

            Dictionary<string, string> values = new Dictionary<string, string>();

            for (int index = 0; index < keys.Length; index++)
            {
                string key = keys[index];
                string value = null;

                // Retrieve the value of each key; iterating through the array of languages
                // until a string value is returned.
                foreach (string path in paths)
                {
                    // The first translation that holds the key wins. Later translations are not
                    // consulted.
                    result = VerQueryValue(buffer, path + key, out ptr, out length);
                    if (result)
                    {
                        value = Marshal.PtrToStringUni(ptr);
                        break;
                    }
                }

                values[key] = value;
            }

            return values;
        }

        /// <summary>
        /// Follows the key's CLSID default value to CLSID\{id} and returns the server path stored
        /// there. Returns null if any step is missing.
        /// </summary>
        private string OLEFileName(string key)
        {
            string result = null;

            // Locate the file name of the control
            string registryPath = Path.Combine(key, @"CLSID");
            RegistryKey registryKey = Registry.ClassesRoot.OpenSubKey(registryPath, false);

            if (registryKey != null)
            {
                // A missing default value yields an empty string, which ends the search with a
                // null result.
                string className = registryKey.GetValue(string.Empty, string.Empty) as string;
                registryKey.Close();

                if (className != string.Empty)
                {
                    registryPath = Path.Combine(@"CLSID", className);
                    registryKey = Registry.ClassesRoot.OpenSubKey(registryPath, false);

                    if (registryKey != null)
                    {
                        RegistryKey subKey = registryKey.OpenSubKey("InprocServer32", false);
                        // The in-process server is preferred. LocalServer32 is read only when
                        // InprocServer32 is absent.
                        if (subKey == null)
                        {
                            subKey = registryKey.OpenSubKey("LocalServer32", false);
                        }

                        if (subKey != null)
                        {
                            result = subKey.GetValue(string.Empty, string.Empty) as string;
                            subKey.Close();
                        }

                        registryKey.Close();
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Under HKLM\SOFTWARE\OLEforRetail\ServiceOPOS\&lt;class&gt;, a value named after the
        /// profile selects the subkey. Without that value, the profile name itself is used as the
        /// subkey. The subkey's default value is returned, or null when the class is null or a key
        /// is missing.
        /// </summary>
        private string ServiceObjectName(string serviceObjectClass, string profileName)
        {
            string result = null;

            // Try to identify the service object by inspecting the ProgId for the active port driver
            if (serviceObjectClass != null)
            {
                // Use default service object name if no profile is available
                string serviceObjectName = profileName;

                string registryPath = Path.Combine(@"SOFTWARE\OLEforRetail\ServiceOPOS", serviceObjectClass);
                RegistryKey registryKey = Registry.LocalMachine.OpenSubKey(registryPath, false);

                if (registryKey != null)
                {
                    string selectedProfile = registryKey.GetValue(profileName, string.Empty) as string;
                    if (selectedProfile != string.Empty)
                    {
                        serviceObjectName = selectedProfile;
                    }
                    registryKey.Close();

                    // Path.Combine is used only to join registry key names with a backslash. It
                    // touches no file.
                    registryPath = Path.Combine(registryPath, serviceObjectName);
                    registryKey = Registry.LocalMachine.OpenSubKey(registryPath, false);
                    if (registryKey != null)
                    {
                        result = registryKey.GetValue(string.Empty, string.Empty) as string;
                        registryKey.Close();
                    }
                }
            }

            return result;
        }


        /// <summary>
        /// Only bLineSpacingRule takes effect, because dwMask names just PFM_LINESPACING. The other
        /// fields set here are ignored by the control.
        /// </summary>
        private void SetParagraphSpacing(RichTextBox rtb, int Spacing)
        {
            PARAFORMAT2 pf = new PARAFORMAT2();
            // cbSize must equal the marshalled size so the control reads the buffer as a
            // PARAFORMAT2.
            pf.cbSize = Marshal.SizeOf(pf);
            // Convert.ToByte throws OverflowException for values outside 0 to 255.
            pf.bLineSpacingRule = Convert.ToByte(Spacing);
            pf.wReserved = 0;
            pf.dwMask = ParaMessages.PFM_LINESPACING;
            pf.wBorderWidth = 10;

            IntPtr wParam = IntPtr.Zero;
            // SendMessage needs a pointer, so the struct is copied to unmanaged memory. The copy
            // is freed as soon as the synchronous call returns.
            IntPtr lpLock = Marshal.AllocCoTaskMem(Marshal.SizeOf(pf));
            Marshal.StructureToPtr(pf, lpLock, false);
            // Reading rtb.Handle creates the window handle if it does not exist yet.
            SendMessage(rtb.Handle, ParaMessages.EM_SETPARAFORMAT, wParam, lpLock);
            Marshal.FreeCoTaskMem(lpLock);
        }
    }
}
