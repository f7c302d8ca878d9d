/*
 * Finds configuration files through HKLM registry values and moves their JSON contents in and out
 * of the caller's containers. ConfigrationFolder and PropertiesPath turn registry text into paths.
 * The Load methods parse a whole file with Newtonsoft.Json, copy values into a List,
 * ManifestRecord or ManifestTable, and report success as a bool. Each Save method writes the
 * layout its Load reads back. ServiceManifestLoad filters ManifestLoad's result by group, and
 * PayloadQuery scans a payload file's header lines into NamedValues.
 */
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalvoZo
{
    public class ConfigMgr
    {
        public ConfigMgr()
        {
        }

        /// <summary>
        /// Returns null when the AppFolder value is missing, not a string, or blank after trimming.
        /// StringGet's empty default means Trim never sees null.
        /// </summary>
        public string ConfigrationFolder()
        {
            string path = null;
            string dllPath = HKLMRegistry.StringGet(@"SOFTWARE\VELRARA\DL_OPOS_Service\AppFolder", string.Empty).Trim();
            if (dllPath != string.Empty)
                path = Path.Combine(dllPath, "Configuration");
            return path;
        }

        /// <summary>
        /// A registry value that is empty or starts with "/" falls back to properties.json in the
        /// configuration folder, or to null when there is no configuration folder.
        /// </summary>
        public string PropertiesPath()
        {
            string path = null;
            string configFolder = ConfigrationFolder();

            // Trimming means a value of only spaces takes the fallback, and so does a value whose
            // "/" follows leading spaces.
            string sysPath = HKLMRegistry.StringGet(@"SOFTWARE\VELRARA\json_properties", string.Empty).Trim();
            if (sysPath == string.Empty || sysPath.StartsWith("/"))
                path = configFolder == null ? null : Path.Combine(configFolder, "properties.json");
            else
                path = sysPath;

            return path;
        }

        /// <summary>
        /// Clears groupNames, then fills it from the Groups array of groups.lst. A missing file,
        /// bad JSON, no Groups array, or an item that is not a plain value throws; the handler
        /// clears the list and returns false.
        /// </summary>
        public bool GroupNamesLoad(string configFolder, List<string> groupNames)
        {
            string errmsg = string.Empty;
            try
            {
                string path = Path.Combine(configFolder, "groups.lst");
                groupNames.Clear();

                string jsonText = File.ReadAllText(path);
                JToken root = JToken.Parse(jsonText);

                JToken version = root["version"];
                if (version != null)
                {
                    version.ToString();
                }

                JArray jsonGroups = root["Groups"] as JArray;
                foreach (JToken jsonToken in jsonGroups)
                {
                    JValue jsonValue = (JValue)jsonToken;
                    groupNames.Add(jsonValue.ToString());
                }
            }
            catch (System.Exception ex)
            {
                errmsg = ex.Message;
                // Names added before the failing item are dropped too, so the list ends up either
                // complete or empty.
                groupNames.Clear();
            }
            return errmsg == string.Empty;
        }

        /// <summary>
        /// Writes {"version": "1.0", "Groups": [...]}, the layout GroupNamesLoad reads. An empty
        /// array writes nothing and leaves any existing file untouched. Otherwise File.CreateText
        /// overwrites the file, and I/O errors reach the caller.
        /// </summary>
        public void GroupNamesSave(string configFolder, string[] groupNames)
        {
            if (groupNames.Length > 0)
            {
                string path = Path.Combine(configFolder, "groups.lst");
                using (StreamWriter sw = File.CreateText(path))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartObject();
                    writer.WritePropertyName("version");
                    writer.WriteValue("1.0");
                    writer.WritePropertyName("Groups");
                    writer.WriteStartArray();

                    foreach (string group in groupNames)
                    {
                        writer.WriteValue(group);
                    }
                    writer.WriteEndArray();
                    writer.WriteEndObject();
                }
            }
        }

        // returns true if modelName matches one of the patterns of a linked model
        public bool IsSupportedModel(string configFolder, string modelName)
        {
            // A null path, a missing file or any parse error below is swallowed and yields false.
            string path = PropertiesPath();

            try
            {
                string jsonText = File.ReadAllText(path);
                JToken root = JToken.Parse(jsonText);

                JArray models = root["Models"] as JArray;
                // Each Models entry must be an object. Only a model with a link property, whatever
                // its value, has its Patterns tried, in order.
                foreach (JObject model in models)
                {
                    JToken link = model["link"];
                    if (link != null)
                    {
                        JArray filters = model["Patterns"] as JArray;
                        foreach (JToken filter in filters)
                        {
                            string pattern = (string)filter;
                            // Regex.Match is unanchored, so pattern "12" matches model "AB123". An
                            // invalid pattern, or a linked model without Patterns, throws. That
                            // ends the whole search with false, even if a later model would match.
                            Match match = Regex.Match(modelName, pattern);
                            if (match.Success)
                                return true;
                        }
                    }
                }
            }
            catch (System.Exception)
            {
            }
            return false;
        }

        /// <summary>
        /// Copies each top-level property of the file into laneConfig as its JToken text. A string
        /// keeps its raw text, the number 3 becomes "3", and a nested object becomes JSON text
        /// rather than separate keys. The record is cleared before loading and again on failure.
        /// </summary>
        public bool LaneConfigLoad(string path, ManifestRecord laneConfig)
        {
            string errmsg = string.Empty;
            laneConfig.Clear();

            try
            {
                string jsonText = File.ReadAllText(path);
                JToken root = JToken.Parse(jsonText);

                // Properties
                var jsonProperties = root.Children<JProperty>();
                foreach (var jsonProperty in jsonProperties)
                {
                    laneConfig[jsonProperty.Name] = jsonProperty.Value.ToString();
                }
            }
            catch (System.Exception ex)
            {
                errmsg = ex.Message;
                laneConfig.Clear();
            }
            return errmsg == string.Empty;
        }

        /// <summary>
        /// Writes laneConfig as one flat, indented object of string values, mirroring
        /// LaneConfigLoad. File.CreateText truncates first, so a failure partway can leave the file
        /// cut short. The error is caught and reported only as false.
        /// </summary>
        public bool LaneConfigSave(string path, ManifestRecord laneConfig)
        {
            string errmsg = string.Empty;
            try
            {
                using (StreamWriter sw = File.CreateText(path))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;
                    writer.WriteStartObject();
                    foreach (KeyValuePair<string, string> kvPair in laneConfig)
                    {
                        writer.WritePropertyName(kvPair.Key);
                        writer.WriteValue(kvPair.Value);
                    }
                    writer.WriteEndObject();
                }
            }
            catch (System.Exception ex)
            {
                errmsg = ex.Message;
            }
            return errmsg == string.Empty;
        }

        /// <summary>
        /// Reads the layout ManifestSave writes: LaneConfigurations is an array of objects, each
        /// property name is a group, and its value is an array of flat objects. Each such object
        /// becomes one appended record. The table is not cleared first, but any failure clears all
        /// of it, including records present before the call.
        /// </summary>
        public bool ManifestLoad(string path, ManifestTable table)
        {
            string errmsg = string.Empty;
            try
            {
                string jsonText = File.ReadAllText(path);
                JToken root = JToken.Parse(jsonText);

                // Properties
                JProperty version = root["version"] as JProperty;
                if (version != null)
                {
                    version.Value.ToString();
                }

                // A missing LaneConfigurations array, or a group value that is not an array,
                // throws in the loop and lands in the handler below.
                JArray jsonGroups = root["LaneConfigurations"] as JArray;
                foreach (JObject jsonObject in jsonGroups)
                {
                    var groupsList = jsonObject.Children<JProperty>();
                    foreach (var groupList in groupsList)
                    {
                        string groupName = groupList.Name;

                        JArray jsonArray = groupList.Value as JArray;
                        foreach (JToken jsonToken in jsonArray)
                        {
                            ManifestRecord record = table.RecordNew();
                            // The group key is set first, so a property named group inside the
                            // item overwrites it. For example, {"A": [{"x": "1"}]} yields one
                            // record with group=A and x=1.
                            record["group"] = groupName;
                            foreach (JToken child in jsonToken)
                            {
                                JProperty jchild = (JProperty)child;
                                record[jchild.Name] = jchild.Value.ToString();
                            }
                        }
                    }
                }
            }
            catch (System.Exception ex)
            {
                errmsg = ex.Message;
                table.Clear();
            }
            return errmsg == string.Empty;
        }

        /// <summary>
        /// Writes version 1.01 and a LaneConfigurations array holding a single object. In it, each
        /// run of consecutive records sharing a group becomes one array property. Records keep
        /// table order: groups A, A, B give "A" with two objects and "B" with one, while A, B, A
        /// write the name A twice.
        /// </summary>
        public bool ManifestSave(string path, ManifestTable table)
        {
            string errmsg = string.Empty;
            try
            {
                using (StreamWriter sw = File.CreateText(path))
                using (JsonWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Formatting.Indented;

                    writer.WriteStartObject();

                    writer.WritePropertyName("version");
                    writer.WriteValue("1.01");

                    writer.WritePropertyName("LaneConfigurations");
                    writer.WriteStartArray();

                    writer.WriteStartObject();

                    string previousKey = null;
                    int iTotal = table.RecordCount;
                    for (int keyIndx = 0; keyIndx < iTotal; keyIndx++)
                    {
                        ManifestRecord record = table.RecordGet(keyIndx);
                        // Empty records are skipped. Any other record without a group key makes
                        // the indexer throw, so the file keeps only the records before it and the
                        // method returns false.
                        if (record.Count > 0)
                        {
                            string groupKey = record["group"];
                            // A new group closes the previous group's array, if there is one, and
                            // opens an array under the new name.
                            if (groupKey != previousKey)
                            {
                                if (previousKey != null)
                                {
                                    writer.WriteEndArray();
                                }
                                writer.WritePropertyName(groupKey);
                                writer.WriteStartArray();
                                previousKey = groupKey;
                            }

                            writer.WriteStartObject();
                            foreach (KeyValuePair<string, string> pair in record)
                            {
                                // group is left out because it is already the enclosing property
                                // name; ManifestLoad restores it.
                                if (pair.Key != "group")
                                {
                                    writer.WritePropertyName(pair.Key);
                                    writer.WriteValue(pair.Value);
                                }
                            }
                            writer.WriteEndObject();
                        }
                    }

                    // An empty table writes an empty object inside LaneConfigurations.
                    if (previousKey != null)
                        writer.WriteEndArray();

                    writer.WriteEndObject();

                    writer.WriteEndArray();

                    writer.WriteEndObject();
                }
            }
            catch (System.Exception ex)
            {
                errmsg = ex.Message;
            }

            return errmsg == string.Empty;
        }

        /// <summary>
        /// Loads the whole manifest into a separate temporary table. It then copies the records
        /// whose group equals groupName, by case-sensitive comparison, into serviceManifest in file
        /// order. A file that ManifestLoad cannot read leaves serviceManifest empty.
        /// </summary>
        public bool ServiceManifestLoad(string path, string groupName, ManifestTable serviceManifest)
        {
            string errmsg = string.Empty;
            serviceManifest.Clear();

            ManifestTable manifest = new ManifestTable();
            if (ManifestLoad(path, manifest))
            {
                int iTotal = manifest.RecordCount;
                for (int keyIndx = 0; keyIndx < iTotal; keyIndx++)
                {
                    ManifestRecord record = manifest.RecordGet(keyIndx);
                    if (record.ContainsKey("group") == false)
                    {
                        errmsg = "This is an invalid file.";
                        break;
                    }

                    if (record["group"] == groupName)
                    {
                        // Copies each match key by key into a new record, group key included.
                        ManifestRecord another = serviceManifest.RecordNew();
                        foreach (KeyValuePair<string, string> pair in record)
                        {
                            another[pair.Key] = pair.Value;
                        }
                    }
                }
            }

            return errmsg == string.Empty;
        }

        /// <summary>
        /// Reads lines until end of file or until a line starts with S3 and holds none of the
        /// searched fields. It upper-cases each line and keeps the first value found for SWID, APP,
        /// CFG and EC, under upper-case keys. bitwiseOrd collects APP and CFG flags and is stored
        /// as ORD. Errors from File.OpenText are not caught.
        /// </summary>
        public void PayloadQuery(string payloadPath, NamedValues payloadParams)
        {
            // For a name ending in .DAT, compared case-sensitively, each line loses its first four
            // characters. A line shorter than that makes Substring throw.
            int opfsOffset = payloadPath.EndsWith(".DAT") ? 4 : 0;
            int bitwiseOrd = 0;

            // we search for the following properties SVID, APP, CFG, EC
            // content may contain other fields, but we do not care about them here
            // These fields are defined in the first 100 lines of the file, and often in the very first line.
            payloadParams.Clear();
            using (StreamReader sr = File.OpenText(payloadPath))
            {
                int app_map = 0;
                bool done = false;
                while (done == false)
                {
                    string payloadLine = sr.ReadLine();
                    if (payloadLine == null)
                    {
                        break;
                    }

                    payloadLine = payloadLine.Substring(opfsOffset).ToUpper();
                    // The else-if chain takes one field per line in this order. A line holding
                    // SWID= is never checked for APP=, EC= or the S3 end.
                    if (payloadLine.Contains("SWID="))
                    {
                        if (payloadParams.ContainsKey("SWID") == false)
                        {
                            payloadParams["SWID"] = PayloadParse(payloadLine, "SWID=");
                        }
                    }
                    // Detect VDS format: S0 record with swid value
                    else if(IsS04Record(payloadLine))
                    {
                        if (payloadParams.ContainsKey("SWID") == false)
                        {
                            // IsS04Record has already checked for at least 16 characters, so the
                            // four characters at positions 10 to 13 are in range.
                            payloadParams["SWID"] = payloadLine.Substring(10, 4);
                        }
                    }
                    // Black Widow will have multiple APP; we only record the first, and assume it as the DLOS platform
                    else if (payloadLine.Contains("APP="))
                    {
                        if (payloadParams.ContainsKey("APP") == false)
                        {
                            string strAppFile = PayloadParse(payloadLine, "APP=");
                            if (strAppFile == "\"\"")
                                strAppFile = string.Empty;

                            if (strAppFile != string.Empty)
                            {
                                payloadParams["APP"] = strAppFile;
                                // app_map counts APP lines seen before one is stored; a quoted
                                // empty value "" counts as an empty line. The first non-empty APP
                                // is flagged APP_DEFINED if it was on the first APP line,
                                // otherwise APP_EMPTY. Example: APP="" then APP=X stores X and
                                // sets 4.
                                bitwiseOrd |= (app_map == 0 ? Consts.APP_DEFINED : Consts.APP_EMPTY);
                            }
                            app_map++;
                        }

                        // CFG is only looked for on a line that also holds APP=, even after APP is
                        // stored. A value of 0 is stored as empty and sets CFG_EMPTY instead of
                        // CFG_DEFINED.
                        if (payloadLine.Contains("CFG="))
                        {
                            if (payloadParams.ContainsKey("CFG") == false)
                            {
                                string strCfgFile = PayloadParse(payloadLine, "CFG=");
                                if (strCfgFile == "0")
                                    strCfgFile = string.Empty;

                                payloadParams["CFG"] = strCfgFile;
                                bitwiseOrd |= (strCfgFile == string.Empty ? Consts.CFG_EMPTY : Consts.CFG_DEFINED);
                            }
                        }
                    }
                    else if (payloadLine.Contains("EC="))
                    {
                        if (payloadParams.ContainsKey("EC") == false)
                        {
                            payloadParams["EC"] = PayloadParse(payloadLine, "EC=");
                        }
                    }
                    // done with the header
                    else if (payloadLine.StartsWith("S3"))
                    {
                        done = true;
                    }
                }
            }

            // we can't have a software ID which is assumed by other programs, so we define an empty one if nothing was provided
            if (payloadParams.ContainsKey("SWID") == false)
                payloadParams["SWID"] = Consts.EMPTY_STRING;

            // Written as unpadded lower-case hex: APP_DEFINED 8 with CFG_DEFINED 2 gives "a"; no
            // flags give "0".
            payloadParams["ORD"] = System.Convert.ToString(bitwiseOrd, 16);
        }

        /// <summary>
        /// Checks for S0 at the start and 04 at characters 8 and 9. The 16-character minimum keeps
        /// PayloadQuery's read at position 10 in range.
        /// </summary>
        private bool IsS04Record(string line)
        {
            return (line.Length >= 16 && line.StartsWith("S0") && line.Substring(8,2) == "04");
        }

        private bool IsTrue(int bitwiseExpression)
        {
            return (bitwiseExpression == 0 ? false : true);
        }

        /// <summary>
        /// Returns the text after the first occurrence of field, up to the next space or the end of
        /// the line. Example: "APP=MAIN.BIN CFG=0" with "CFG=" gives "0". A missing field gives the
        /// empty string.
        /// </summary>
        private string PayloadParse(string line, string field)
        {
            string value = Consts.EMPTY_STRING;

            int offset = line.IndexOf(field);
            if (offset >= 0)
            {
                string str = line.Substring(offset + field.Length);
                offset = str.IndexOf(' ');
                value = (offset < 0 ? str : str.Substring(0, offset));
            }

            return value;
        }
    }
}
