/*
 * Exercises the GalvoZo configuration code (ConfigMgr, ModelSwidMap, HKLMRegistry and JsonParser)
 * against files written to a per-test temp folder. Registry inputs are set inside using blocks of
 * RegistryScope, so each change is undone when the block ends, even if an assertion throws. Most
 * tests pair a save with a load, or a write with a query, and then check both the return value and
 * how the target collection was replaced.
 */
using System;
using System.Collections.Generic;
using System.IO;
using GalvoZo;
using Newtonsoft.Json;
using Xunit;

[Collection("Registry")]
public class GalvoZoTests : IDisposable
{
    /// <summary>
    /// Both key paths are the ones the configuration code reads its settings from.
    /// </summary>
    const string Service = @"SOFTWARE\VELRARA\DL_OPOS_Service";
    const string Velrara = @"SOFTWARE\VELRARA";
    readonly string dir = Path.Combine(Path.GetTempPath(), "galvozo-" + Guid.NewGuid().ToString("N"));
    readonly ConfigMgr config = new ConfigMgr();

    public GalvoZoTests() { Directory.CreateDirectory(dir); }
    public void Dispose() { Directory.Delete(dir, true); }

    /// <summary>
    /// Returns the full path. A name may include a subfolder, which must already exist.
    /// </summary>
    string Write(string name, params string[] lines)
    {
        string path = Path.Combine(dir, name);
        File.WriteAllLines(path, lines);
        return path;
    }

    [Fact]
    public void ConfigurationIsLocatedThroughTheRegistry()
    {
        // The AppFolder value is trimmed and loses its trailing slash before "Configuration" is
        // appended, giving "/opt/app/Configuration".
        using (var reg = new RegistryScope().Lm(Service, "AppFolder", " /opt/app/ ")
            .Lm(Velrara, "json_properties", "/disabled").Lm(Velrara, "json_modswid", @"C:\cfg\ms.json"))
        {
            Assert.Equal("/opt/app/Configuration", config.ConfigrationFolder());
            // The "/disabled" json_properties value is not used; the path falls back to the folder
            // plus properties.json.
            Assert.Equal("/opt/app/Configuration/properties.json", config.PropertiesPath());
            Assert.Equal(@"C:\cfg\ms.json", new ModelSwidMap().ModSwidPath("/cfg"));
            reg.Lm(Velrara, "json_modswid", "").Lm(Velrara, "json_properties", @"D:\p.json");
            // An empty json_modswid falls back to the given folder plus modswid.json, while a
            // non-empty one is returned unchanged.
            Assert.Equal("/cfg/modswid.json", new ModelSwidMap().ModSwidPath("/cfg"));
            Assert.Equal(@"D:\p.json", config.PropertiesPath());
            reg.Lm(Service, "AppFolder", null);
            // Removing AppFolder makes the folder null rather than a default.
            Assert.Null(config.ConfigrationFolder());
        }
    }

    [Fact]
    public void RegistryValuesParseWithDefaults()
    {
        using (var reg = new RegistryScope().Lm(Velrara, "t_one", "1").Lm(Velrara, "t_two", "2").Lm(Velrara, "t_text", "x"))
        {
            // Setting null makes the scope record an undo and creates the key if needed. The DWORD
            // written next is then removed again on Dispose.
            reg.Set(Microsoft.Win32.Registry.LocalMachine, Velrara, "t_dword", null);
            using (var key = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(Velrara, true)) key.SetValue("t_dword", 7);
            Assert.Equal("x", HKLMRegistry.StringGet(Velrara + @"\t_text", "d"));
            Assert.Equal("d", HKLMRegistry.StringGet(Velrara + @"\t_missing", "d"));
            // Paths are split at a backslash into key and value name; a path with none yields the
            // default.
            Assert.Equal("d", HKLMRegistry.StringGet("no_backslash", "d"));
            Assert.Equal(2, HKLMRegistry.IntGet(Velrara + @"\t_two", 5));
            Assert.Equal(5, HKLMRegistry.IntGet(Velrara + @"\t_text", 5));
            // Only string values are parsed. A DWORD, like the non-numeric "x", gives the default
            // 5.
            Assert.Equal(5, HKLMRegistry.IntGet(Velrara + @"\t_dword", 5));
            Assert.True(HKLMRegistry.BoolGet(Velrara + @"\t_one", false));
            // Only "1" reads as true; "2" is false, and a missing value gives the default.
            Assert.False(HKLMRegistry.BoolGet(Velrara + @"\t_two", true));
            Assert.True(HKLMRegistry.BoolGet(Velrara + @"\t_missing", true));
        }
    }

    [Fact]
    public void GroupNamesRoundTripAndNeedGroups()
    {
        var names = new List<string> { "stale" };
        config.GroupNamesSave(dir, new[] { "Lane A", "Lane B" });
        // Loading replaces the list, so "stale" is gone.
        Assert.True(config.GroupNamesLoad(dir, names));
        Assert.Equal(new[] { "Lane A", "Lane B" }, names);

        config.GroupNamesSave(dir, new string[0]);
        // An empty group list still saves and loads successfully.
        Assert.True(config.GroupNamesLoad(dir, names));
        Write("groups.lst", "{\"version\":\"1.0\"}");
        // A groups.lst without group entries fails and leaves the list empty.
        Assert.False(config.GroupNamesLoad(dir, names));
        Assert.Empty(names);
    }

    [Fact]
    public void SupportedModelsNeedLinkAndPattern()
    {
        Directory.CreateDirectory(Path.Combine(dir, "Configuration"));
        Write(Path.Combine("Configuration", "properties.json"),
            "{\"Models\":[{\"link\":\"x\",\"Patterns\":[\"^98\\\\d0\",\"i$\"]},{\"Patterns\":[\"^1500\"]}]}");
        using (var reg = new RegistryScope().Lm(Service, "AppFolder", dir + "/").Lm(Velrara, "json_properties", null))
        {
            string folder = config.ConfigrationFolder();
            // "9800" matches ^98\d0 and "QD2430i" matches i$. "1500" matches only the linkless
            // model, so it is rejected.
            Assert.True(config.IsSupportedModel(folder, "9800"));
            Assert.True(config.IsSupportedModel(folder, "QD2430i"));
            Assert.False(config.IsSupportedModel(folder, "1500"));
            Assert.False(config.IsSupportedModel(folder, "2300"));
            reg.Lm(Service, "AppFolder", " ");
            // A blank AppFolder makes the check fail even for a matching model.
            Assert.False(config.IsSupportedModel(config.ConfigrationFolder(), "9800"));
        }
    }

    [Fact]
    public void LaneConfigRoundTrip()
    {
        string path = Write("lane.json", "{\"lane\":3,\"name\":\"front\",\"opts\":{\"a\":1}}");
        var lane = new ManifestRecord { { "old", "gone" } };
        // Loading clears earlier keys and keeps file order. Values become strings: the number 3
        // becomes "3" and the nested object becomes indented JSON text.
        Assert.True(config.LaneConfigLoad(path, lane));
        Assert.Equal(new[] { "lane", "name", "opts" }, lane.Keys);
        Assert.Equal("3", lane["lane"]);
        Assert.Contains("\"a\": 1", lane["opts"]);

        string copy = Path.Combine(dir, "copy.json");
        Assert.True(config.LaneConfigSave(copy, lane));
        var again = new ManifestRecord();
        Assert.True(config.LaneConfigLoad(copy, again));
        Assert.Equal(lane, again);
        // A missing file returns false and still empties the record.
        Assert.False(config.LaneConfigLoad(Path.Combine(dir, "none.json"), again));
        Assert.Empty(again);
    }

    static ManifestTable Table(params string[][] records)
    {
        var table = new ManifestTable();
        foreach (string[] values in records)
        {
            ManifestRecord record = table.RecordNew();
            // Values come in name/value pairs; RecordNew has already added the record to the
            // table.
            for (int i = 0; i < values.Length; i += 2) record[values[i]] = values[i + 1];
        }
        return table;
    }

    [Fact]
    public void ManifestRoundTripAndServiceManifest()
    {
        string path = Path.Combine(dir, "manifest.json");
        ManifestTable table = Table(new[] { "group", "A", "payload", "p1.dat", "swid", "00A1" },
                                    new[] { "group", "A", "payload", "p2.dat" },
                                    new[] { "group", "B", "payload", "p3.dat" });
        // Saving succeeds only when every record has a group, as ManifestErrors shows.
        Assert.True(config.ManifestSave(path, table));

        var loaded = new ManifestTable();
        Assert.True(config.ManifestLoad(path, loaded));
        Assert.Equal(3, loaded.RecordCount);
        for (int i = 0; i < 3; i++) Assert.Equal(table.RecordGet(i), loaded.RecordGet(i));
        // An index past the last record returns null rather than throwing.
        Assert.Null(loaded.RecordGet(3));

        var service = new ManifestTable();
        // Only records of group "A" are kept, in file order, so p2.dat is second.
        Assert.True(config.ServiceManifestLoad(path, "A", service));
        Assert.Equal(2, service.RecordCount);
        Assert.Equal("p2.dat", service.RecordGet(1)["payload"]);
    }

    [Fact]
    public void ManifestErrors()
    {
        string bad = Write("bad.json", "{ not json");
        ManifestTable table = Table(new[] { "group", "A" });
        // A failed parse still clears the table.
        Assert.False(config.ManifestLoad(bad, table));
        Assert.Equal(0, table.RecordCount);
        // The service load reports success on unreadable JSON and leaves the table empty.
        Assert.True(config.ServiceManifestLoad(bad, "A", table));
        Assert.Equal(0, table.RecordCount);

        // A record without a "group" field cannot be saved, while an empty table can.
        Assert.False(config.ManifestSave(Path.Combine(dir, "m.json"), Table(new[] { "payload", "p.dat" })));
        Assert.True(config.ManifestSave(Path.Combine(dir, "m.json"), Table(new string[0])));
    }

    NamedValues Payload(string name, params string[] lines)
    {
        var values = new NamedValues();
        config.PayloadQuery(Write(name, lines), values);
        return values;
    }

    [Fact]
    public void PayloadHeaderFields()
    {
        NamedValues values = Payload("app.hex", "; swid=00a1 rev=2", "APP=dl_app.bin CFG=cfg1.cfg", "ec=42",
                                     "SWID=FFFF", "S3150000", "EC=99");
        Assert.Equal("00A1", values["SWID"]);
        Assert.Equal("DL_APP.BIN", values["APP"]);
        Assert.Equal("CFG1.CFG", values["CFG"]);
        Assert.Equal("42", values["EC"]);
        Assert.Equal("a", values["ORD"]);
    }

    [Fact]
    public void PayloadVariants()
    {
        // In .DAT files each line carries a four-digit prefix, and the SWID is read after it.
        NamedValues dat = Payload("P.DAT", "0001SWID=0B2C", "0002S3");
        Assert.Equal("0B2C", dat["SWID"]);

        NamedValues s0 = Payload("vds.s19", "S00F00000400B2XXXX", "S0 too short 04");
        // The SWID comes from the first S0 record; the short S0 line does not replace it.
        Assert.Equal("00B2", s0["SWID"]);
        Assert.Equal("0", s0["ORD"]);

        NamedValues empty = Payload("e.hex", "APP=\"\" CFG=0", "APP=second.bin", "CFG=late.cfg");
        // An empty quoted APP does not count, so the later second.bin is used. CFG=0 comes out
        // empty, and late.cfg does not replace it.
        Assert.Equal("SECOND.BIN", empty["APP"]);
        Assert.Equal("", empty["CFG"]);
        Assert.Equal("", empty["SWID"]);
        Assert.Equal("5", empty["ORD"]);
    }

    [Fact]
    public void ModelSoftwareIdMap()
    {
        var map = new ModelSwidMap();
        // Load returns non-null for a missing file and null on success.
        Assert.NotNull(map.Load(Path.Combine(dir, "missing.json")));
        Assert.Null(map.Load(Write("modswid.json", "{\"version\":\"1\",\"Mappings\":{\"9800i\":\"00A1\",\"1500\":\"0B2C\"}}")));
        var names = new StringList { "stale" };
        map.ModelNames(names);
        // The list is replaced and sorted by model name.
        Assert.Equal(new[] { "1500", "9800i" }, names);
        Assert.Equal("00A1", map.SoftwareID("9800i"));
        Assert.Equal("", map.SoftwareID("2300"));
        // Lookups normalize the ID to four upper-case digits, so "a1" finds "00A1" and "b2c" finds
        // "0B2C".
        Assert.Equal("9800i", map.ModelName("a1"));
        Assert.Equal("", map.ModelName("zz"));
        Assert.True(map.IsValidSoftwareID("b2c"));
        Assert.False(map.IsValidSoftwareID("00A2"));
        Assert.Equal("001A", map.SoftwareIdFormat("1a"));
        // The ID is padded to four upper-case characters, and null yields an empty string.
        Assert.Equal("", map.SoftwareIdFormat(null));
    }

    [Fact]
    public void JsonParserChecksAndConsumesTokens()
    {
        var parser = new JsonParser(new StringReader("{\"a\":1,\"b\":2}"));
        Assert.True(parser.TokenRead(JsonToken.StartObject));
        Assert.True(parser.PropertyRead("a"));
        // A token that doesn't match returns false and leaves the position unchanged, which is why
        // the Integer read still succeeds.
        Assert.False(parser.TokenRead(JsonToken.String));
        Assert.False(parser.PropertyRead("a"));
        Assert.True(parser.TokenRead(JsonToken.Integer));
        Assert.True(parser.TokenRead(JsonToken.EndObject));
        // Past the closing brace no further token can be read.
        Assert.False(parser.TokenRead(JsonToken.None));
    }
}
