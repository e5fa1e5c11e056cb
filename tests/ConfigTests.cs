/*
 * Packs the game's text tables from disk into a config container and unpacks it again. It then
 * parses each table into TuningManager under a culture that writes decimals with a comma and
 * checks the parsed values. Finally it round-trips a 200,000-byte random entry through both
 * unpacking paths, to memory and to a directory. The engine is reset at the start and at the end
 * so the static tuning state does not carry over into other tests.
 */
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using UnityEngine;
using Xunit;

[Collection("engine")]
public class ConfigTests
{
    static string Table(string name) => File.ReadAllText(Path.Combine(GameHost.Root, "src", "Config", name + ".txt"));

    [Fact]
    public void ContainerPackedFromConfigIsUnpackedAndParsed()
    {
        // Starts from an empty engine and restored process state, then registers the prefabs so
        // the TuningManager prefab can be instantiated as the singleton that Setup writes to.
        EngineHost.Reset();
        FreshProcess.Restore();
        Prefabs.RegisterAll(Path.Combine(GameHost.Root, "src", "Resources"));
        Object.Instantiate(Prefabs.Get("TuningManager"));
        Application.persistentDataPath = TestHost.NewFolder();
        string file = Path.Combine(Application.persistentDataPath, "config");
        var tables = new[] { "tuning", "dailyRewards", "tracks", "pilots", "paintjobs" };
        var entries = tables.ToDictionary(t => t, t => Encoding.UTF8.GetBytes(Table(t)));
        // The version is stored as the four bytes of the int 1 in the machine's byte order, and it
        // is read back with the same BitConverter order.
        entries["Version"] = System.BitConverter.GetBytes(1);
        File.WriteAllBytes(file, Compress.CompressFromMemory(entries));

        Dictionary<string, byte[]> unpacked = Compress.DecompressToMemory(file);
        Assert.Equal(1, System.BitConverter.ToInt32(unpacked["Version"], 0));
        // The setup types are listed in the same order as tables, so index i pairs each table's
        // text with its type.
        TunningManagerSetupType[] order = { TunningManagerSetupType.tuning, TunningManagerSetupType.dailyRewards, TunningManagerSetupType.tracks, TunningManagerSetupType.pilots, TunningManagerSetupType.paintjobs };
        // A device whose culture writes decimals with a comma (and groups with a dot).
        var culture = (CultureInfo)CultureInfo.InvariantCulture.Clone();
        (culture.NumberFormat.NumberDecimalSeparator, culture.NumberFormat.NumberGroupSeparator) = (",", ".");
        // In this culture a dot is the group separator, so a value such as 0.025 could be misread
        // if parsing followed the current culture; the asserts below show the tables parse the
        // same either way.
        TestHost.InCulture(culture, () =>
        {
            for (int i = 0; i < tables.Length; i++)
                TuningManager.Instance.Setup(order[i], Encoding.UTF8.GetString(unpacked[tables[i]]));
        });
        Assert.Equal((0.025f, 0.015f, 2.5f), (TuningManager.Instance.tireAbrasion, TuningManager.Instance.minTireAbrasion, TuningManager.Tracks[0].Length));
        Assert.Equal(0.2f, TuningManager.Pilots.First(p => p.NameID == "Alex Reed").Speed);

        Assert.Equal(new[] { "Harbor Speedway", "Canyon Superspeedway", "Mesa Short Track" }, TuningManager.Tracks.Select(t => t.NameID));
        Assert.False(TuningManager.Tracks[2].IsEnabled);
        Assert.Equal(16, TuningManager.Pilots.Count);
        var driver = (DriverTuning)TuningManager.Pilots.First(p => p.NameID == "Eli Brooks");
        Assert.Equal((eRarity.Rare, 2, 5, "Ford", 9), (driver.Rarity, driver.Tier, driver.UniqueID, driver.carType, driver.RaceNumber));
        Assert.Equal(16, TuningManager.PaintJobs.Count);
        // Every paint job's UniqueID must match some driver's, which ties each paint to a driver.
        Assert.All(TuningManager.PaintJobs, p => Assert.Contains(TuningManager.Pilots, d => d.UniqueID == p.UniqueID));
        Assert.Equal(3, TuningManager.Instance.maxPitCountCanBeReached);

        // An entry larger than one read of the stream unpacks whole, and so does the entry after it.
        var big = new byte[200000];
        // The fixed seed gives the same bytes on every run.
        new System.Random(1).NextBytes(big);
        File.WriteAllBytes(file, Compress.CompressFromMemory(new Dictionary<string, byte[]> { ["big"] = big, ["Version"] = System.BitConverter.GetBytes(2) }));
        unpacked = Compress.DecompressToMemory(file);
        Assert.True(unpacked["big"].SequenceEqual(big));
        Assert.Equal(2, System.BitConverter.ToInt32(unpacked["Version"], 0));
        string dir = TestHost.NewFolder();
        Compress.DecompressToDirectory(file, dir);
        Assert.True(File.ReadAllBytes(Path.Combine(dir, "big")).SequenceEqual(big));
        Assert.Equal(2, System.BitConverter.ToInt32(File.ReadAllBytes(Path.Combine(dir, "Version")), 0));
        EngineHost.Reset();
    }
}
