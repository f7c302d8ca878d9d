/*
 * Loads the configuration folder and the model map, then parses the payload file named by the only
 * argument into NamedValues and prints its fields. It maps the payload's SWID to a model and
 * prints whether that model is supported and which groups are configured. It exits with 2 on bad
 * usage, 1 when the folder or map is unavailable, and 0 otherwise.
 */
using System;
using System.Collections.Generic;
using GalvoZo;

// Does what a caller of GalvoZo does with a payload file: example.exe <payload file>
class Program
{
    static int Main(string[] args)
    {
        if (args.Length != 1)
        {
            Console.WriteLine("usage: example.exe <payload file>");
            return 2;
        }

        ConfigMgr configMgr = new ConfigMgr();
        string configFolder = configMgr.ConfigrationFolder();
        if (configFolder == null)
        {
            Console.WriteLine(@"HKLM\SOFTWARE\VELRARA\DL_OPOS_Service\AppFolder is not set");
            return 1;
        }
        Console.WriteLine("Configuration: " + configFolder);

        ModelSwidMap modelSwidMap = new ModelSwidMap();
        // Load returns null on success and an error message otherwise.
        string error = modelSwidMap.Load(modelSwidMap.ModSwidPath(configFolder));
        if (error != null)
        {
            Console.WriteLine("modswid: " + error);
            return 1;
        }

        NamedValues payload = new NamedValues();
        configMgr.PayloadQuery(args[0], payload);
        foreach (KeyValuePair<string, string> field in payload)
            Console.WriteLine(field.Key + " = " + field.Value);

        string model = modelSwidMap.ModelName(payload["SWID"]);
        Console.WriteLine("Model: " + model);
        Console.WriteLine("Supported: " + configMgr.IsSupportedModel(configFolder, model));

        List<string> groups = new List<string>();
        configMgr.GroupNamesLoad(configFolder, groups);
        Console.WriteLine("Groups: " + string.Join(", ", groups));
        return 0;
    }
}
