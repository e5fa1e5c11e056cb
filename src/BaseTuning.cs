/*
 * Builds game cards, each from one parsed row of text fields. The abstract base reads the shared
 * columns: tier, rarity letter, name, eight stats, price, pieces, chance and team. The driver and
 * paint-job subclasses then read their own extra columns and fetch sprites through TuningManager.
 * Stats are clamped to 0..1 on load, can later be zeroed or overwritten by name, and are summed by
 * Performance. Clone returns a shallow copy whose value fields change independently while strings
 * and sprites stay shared, and LootCrate is a plain holder of a slot index and a crate type.
 */
using System.Globalization;
using UnityEngine;

[System.Serializable]
public abstract class BaseTuning : System.ICloneable
{
    //basic properties
    protected string nameID = string.Empty;
    protected string team;
    protected string key;
    protected eTuningType type = eTuningType.UnKnown;
    protected eRarity rarity;
    /// <summary>
    /// -1 until the constructor stores the row id it is given.
    /// </summary>
    protected int iD = -1;   
    protected int tier;
    protected int pieces;
    protected int price;
    /// <summary>
    /// The only stat-like field with a public setter; nothing in this class reads it beyond the
    /// property.
    /// </summary>
    protected int currentCumulativeProbability;

    protected float chance;
    protected float speed;
    protected float laneChange;
    protected float fuelConsumption;
    protected float tireWear;
    protected float health;
    protected float refuelSpeed;
    protected float tireChangeSpeed;
    protected float repairSpeed;
    /// <summary>
    /// Stays -1 unless a subclass reads a unique id from its own column.
    /// </summary>
    protected int uniqueID = -1;
    protected string paintJobName;

    /// <summary>
    /// Expects at least 15 fields, and a shorter array throws IndexOutOfRangeException. Empty
    /// numeric fields count as zero, but non-empty text that is not a number makes int.Parse or
    /// float.Parse throw FormatException. Floats use the invariant culture, so "0.5" reads the same
    /// on every machine.
    /// </summary>
    public BaseTuning(int id, string[] words)
    {
        iD = id;
        tier = int.Parse((words[0].Length == 0) ? "0" : words[0]);
        // An empty field becomes "0", which matches no rarity letter, so GetRarity returns Common.
        rarity = GetRarity((words[1].Length == 0) ? "0" : words[1]);
        nameID = (words[2].Length == 0) ? "NOID_" + id : words[2];
        // Each stat is clamped after parsing, so "1.4" gives 1 and "-0.2" gives 0.
        fuelConsumption = Mathf.Clamp(float.Parse((words[3].Length == 0) ? "0" : words[3], CultureInfo.InvariantCulture), 0, 1);
        tireWear = Mathf.Clamp(float.Parse((words[4].Length == 0) ? "0" : words[4], CultureInfo.InvariantCulture), 0, 1);
        health = Mathf.Clamp(float.Parse((words[5].Length == 0) ? "0" : words[5], CultureInfo.InvariantCulture), 0, 1);
        refuelSpeed = Mathf.Clamp(float.Parse((words[6].Length == 0) ? "0" : words[6], CultureInfo.InvariantCulture), 0, 1);
        tireChangeSpeed = Mathf.Clamp(float.Parse((words[7].Length == 0) ? "0" : words[7], CultureInfo.InvariantCulture), 0, 1);
        repairSpeed = Mathf.Clamp(float.Parse((words[8].Length == 0) ? "0" : words[8], CultureInfo.InvariantCulture), 0, 1);
        speed = Mathf.Clamp(float.Parse((words[9].Length == 0) ? "0" : words[9], CultureInfo.InvariantCulture), 0, 1);
        laneChange = Mathf.Clamp(float.Parse((words[10].Length == 0) ? "0" : words[10], CultureInfo.InvariantCulture), 0, 1);
        // Pieces comes from column 12 and price from column 11, the reverse of the order in which
        // they are read.
        pieces = int.Parse((words[12].Length == 0) ? "0" : words[12]);
        price = int.Parse((words[11].Length == 0) ? "0" : words[11]);
        // Chance is parsed as a whole number and then stored as a float, so a value such as "2.5"
        // throws rather than being read.
        chance = int.Parse((words[13].Length == 0) ? "0" : words[13]);
        team = (words[14].Length == 0) ? "NOTEAM" : words[14];
    }

    public string NameID
    {
        get
        {
            // Dots become commas, then any "Jr," is turned back into "Jr.", so "a.b Jr.c" becomes
            // "a,b Jr,c" and then "a,b Jr.c". The subclasses build their keys from the raw nameID,
            // which keeps its dots.
            string effectiveNameID = nameID.Replace(".", ",");
            effectiveNameID = effectiveNameID.Replace("Jr,", "Jr.");

            return effectiveNameID;
        }
    }

    public string PaintJobName
    {
        get 
        {
            return paintJobName;
        }
    }
    public string Team { get { return team; } }
    public string KeyID { get { return key; } }
    public int UniqueID { get { return uniqueID; } }
    public eTuningType Type { get { return type; } }
    public eRarity Rarity { get { return rarity; } }
    public int ID { get { return iD; } }
    public int Tier { get { return tier; } }
    public int Pieces { get { return pieces; } }
    public int Price { get { return price; } }
    public int CurrentCumulativeProbability { get { return currentCumulativeProbability; } set { currentCumulativeProbability = value; } }

    public float Chance { get { return chance; } }
    public float Speed { get { return speed; } }
    public float LaneChange { get { return laneChange; } }
    public float FuelConsumption { get { return fuelConsumption; } }
    public float TireWear { get { return tireWear; } }
    public float Health { get { return health; } }
    public float RefuelSpeed { get { return refuelSpeed; } }
    public float TireChangeSpeed { get { return tireChangeSpeed; } }
    public float RepairSpeed { get { return repairSpeed; } }
    /// <summary>
    /// On load each stat lies in 0..1, so the sum lies in 0..8. SetTuning stores values without
    /// clamping, so later sums can fall outside that range.
    /// </summary>
    public float Performance { get { return this.speed + this.laneChange + this.fuelConsumption + this.tireWear + this.health + this.refuelSpeed + this.tireChangeSpeed + this.repairSpeed; } }

    /// <summary>
    /// Only the eight stats are zeroed; name, price, rarity and the other fields are kept.
    /// </summary>
    public void ResetAllTuning()
    {
        speed = 0;
        laneChange = 0;
        fuelConsumption = 0;
        tireWear = 0;
        health = 0;
        refuelSpeed = 0;
        tireChangeSpeed = 0;
        repairSpeed = 0;
    }

    public object Clone()
    {
        // MemberwiseClone copies fields shallowly. Numbers in the copy are independent, while
        // strings and sprites remain shared references.
        return this.MemberwiseClone();
    }

    public void SetTuning(string tuningName, float value)
    {
        // Names must match exactly, including case; an unknown name changes nothing and raises no
        // error.
        switch (tuningName)
        {
            case "speed": speed = value; break;
            case "laneChange": laneChange = value; break;
            case "fuelConsumption": fuelConsumption = value; break;
            case "tireWear": tireWear = value; break;
            case "health": health = value; break;
            case "refuelSpeed": refuelSpeed = value; break;
            case "tireChangeSpeed": tireChangeSpeed = value; break;
            case "repairSpeed": repairSpeed = value; break;
        }
    }

     /// <summary>
     /// Only lowercase c, u, r and e are recognised. Anything else, such as "R" or the "0" used for
     /// an empty field, yields Common.
     /// </summary>
     protected eRarity GetRarity(string letter)
    {
        eRarity rarity = eRarity.Common;
        switch (letter)
        {
            case "c": rarity = eRarity.Common; break;
            case "u": rarity = eRarity.Uncommon; break;
            case "r": rarity = eRarity.Rare; break;
            case "e": rarity = eRarity.Epic; break;
        }
        return rarity;
    }
}

/// <summary>
/// Driver card that needs at least 26 fields, reading columns 15 to 25 after the shared ones. These
/// columns have no empty-field defaults, so an empty race number or unique id throws.
/// </summary>
public class DriverTuning : BaseTuning
{
    private int raceNumber;
    private Sprite driverImageSprite;
    private Sprite raceNumberSprite;
    public Color baseColor = Color.white;
    public Color backgroundColor = Color.white;
    public Color extraColor = Color.white;
    public string info;
    public string pitboxName;
    public string carType;

    public DriverTuning(int id, string[] words) : base(id, words)
    {
        type = eTuningType.Pilot;
        // The key comes from the raw nameID with dots turned into underscores, so "a.b" gives
        // "PilotCarda_b".
        key = ("PilotCard" + nameID).Replace('.','_');
        raceNumber = int.Parse(words[15]);
        // TuningManager.Instance must already exist when a driver card is built, because both
        // sprites are looked up here.
        driverImageSprite = TuningManager.Instance.GetSpriteByNameID(words[16]);
        raceNumberSprite = TuningManager.Instance.GetSpriteByNameID(words[17]);
        pitboxName = words[18];
        // An out argument is always assigned, so the Color.white initializers are replaced
        // whatever the parse result, and the returned success flag is ignored.
        ColorUtility.TryParseHtmlString(words[19], out baseColor);
        ColorUtility.TryParseHtmlString(words[20], out backgroundColor);
        ColorUtility.TryParseHtmlString(words[21], out extraColor);
        info = words[22];
        carType = words[23];
        uniqueID = int.Parse(words[24]);
        paintJobName = words[25];
    }
    public int RaceNumber { get { return raceNumber; } }
    public Sprite DriverImage { get { return driverImageSprite; } }
    public Sprite RaceNumberImage { get { return raceNumberSprite; } }
   
}

/// <summary>
/// Paint-job card that needs at least 18 fields; its unique id sits in column 17, whereas drivers
/// keep it in column 24.
/// </summary>
public class PaintjobTuning : BaseTuning
{
    private Sprite paintJobImageSprite;

    public PaintjobTuning(int id, string[] words) : base(id, words)
    {
        type = eTuningType.Paint;
        key = ("PaintCard" + nameID).Replace('.', '_');
        paintJobImageSprite = TuningManager.Instance.GetSpriteByNameID(words[16]);
        // When no sprite is found under the row's name, the default paint image is looked up by
        // its fixed name instead.
        if (paintJobImageSprite == null)
        {
            paintJobImageSprite = TuningManager.Instance.GetSpriteByNameID("00.DefaultDriver_paint");
        }
        uniqueID = int.Parse(words[17]);
    }
    public Sprite PaintJobImage { get { return paintJobImageSprite; } }
}

public class LootCrate
{
    public int slot;
    public eCrateType type;
}
