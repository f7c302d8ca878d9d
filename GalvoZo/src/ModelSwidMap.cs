/*
 * Loads a JSON map from model names to software IDs and answers lookups both ways. Load must run
 * first, because it creates both dictionaries and they are null before then. The forward map keeps
 * IDs as written. The reverse map and every lookup by ID go through SoftwareIdFormat, so "1a" and
 * "001A" match.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GalvoZo
{
    public class ModelSwidMap
    {
        private SortedDictionary<string, string> modelSwidMapping;
        private SortedDictionary<string, string> swidModelMapping;

        public ModelSwidMap()
        {
        }

        /// <summary>
        /// Uses the same fallback as ConfigMgr.PropertiesPath, but into configFolder, which must
        /// then be non-null or Path.Combine throws.
        /// </summary>
        public string ModSwidPath(string configFolder)
        {
            string path = null;
            string sysPath = HKLMRegistry.StringGet(@"SOFTWARE\VELRARA\json_modswid", string.Empty).Trim();

            if (sysPath == string.Empty || sysPath.StartsWith("/"))
                path = Path.Combine(configFolder, "modswid.json");
            else
                path = sysPath;
            
            return path;
        }


        /// <summary>
        /// Returns null on success, or the exception message. The maps are replaced at the start,
        /// so after a failure they keep the entries read before it. A file without a Mappings
        /// object fails.
        /// </summary>
        public string Load(string path)
        {
            string errmsg = null;
            modelSwidMapping = new SortedDictionary<string, string>();
            swidModelMapping = new SortedDictionary<string, string>();

            try
            {
                string jsonText = File.ReadAllText(path);
                JToken root = JToken.Parse(jsonText);

                JToken version = root["version"];
                if (version != null)
                {
                    version.ToString();
                }

                JToken jsonMappings = root["Mappings"];

                var jsonProperties = jsonMappings.Children<JProperty>();
                foreach (var jsonProperty in jsonProperties)
                {
                    string modelName = jsonProperty.Name;
                    string softwareID = jsonProperty.Value.ToString();

                    modelSwidMapping[modelName] = softwareID;
                    // The reverse map stores a hex software ID in the SoftwareIdFormat form that
                    // lookups use, any other text as loaded, and a duplicate ID keeps the last model.
                    string swidKey = SoftwareIdFormat(softwareID);
                    swidModelMapping[swidKey == string.Empty ? softwareID : swidKey] = modelName;
                }
            }
            catch (Exception ex)
            {
                errmsg = ex.Message;
            }

            return errmsg;
        }

        /// <summary>
        /// Names come out in the dictionary's sorted key order.
        /// </summary>
        public void ModelNames(StringList names)
        {
            names.Clear();
            foreach (KeyValuePair<string, string> pair in modelSwidMapping)
            {
                names.Add(pair.Key);
            }
        }

        public bool IsValidSoftwareID(string softwareID)
        {
            // requires upper case due string comparison
            string newSoftwareID = SoftwareIdFormat(softwareID);
            return (swidModelMapping.ContainsKey(newSoftwareID));
        }

        public string SoftwareID(string modelName)
        {
            if (modelSwidMapping.ContainsKey(modelName) == false)
                return string.Empty;

            return modelSwidMapping[modelName];
        }

        public string ModelName(string softwareID)
        {
            string newSoftwareID = SoftwareIdFormat(softwareID);
            if (swidModelMapping.ContainsKey(newSoftwareID) == false)
                return Consts.EMPTY_STRING;

            return swidModelMapping[newSoftwareID];
        }

        /// <summary>
        /// Rewrites hex text in upper case with at least four digits: "1a" becomes "001A" and
        /// "12345" stays "12345". Text that is not hex, or is too large for int, gives the empty
        /// string.
        /// </summary>
        public string SoftwareIdFormat(string softwareID)
        {
            string formatedSWID = string.Empty;
            try
            {
                formatedSWID = (int.Parse(softwareID, NumberStyles.HexNumber)).ToString("X4");
            }
            catch
            {
            }
            return formatedSWID;
        }
    }
}
