/*
 * Loads game tuning from tab-separated text sheets and keeps it in memory. The sheets cover
 * driving, pit and crate values, daily rewards, tracks, and the driver and paint job card lists.
 * It also hands out card pieces and currency when crates and packs are opened. Card progress is
 * stored as a piece count under each card's KeyID in ProtectedPlayerPrefs, and a card counts as
 * unlocked once that count reaches its Pieces. The drop methods raise the count, cap it at Pieces,
 * report any overflow as compensate, advance achievements and objective flags, and open a popup
 * through CanvasManager. One instance survives scene loads, and the static accessors read through
 * it.
 */
using System.Collections.Generic;
using System.Globalization;
using UnityEngine;

using ProtectedPlayerPrefs = Protection.ProtectedPlayerPrefs;

/// <summary>
/// Percent weights for one crate type, one per rarity; GetCardTypeChancesByCrateType fills one
/// entry per crate column of the tuning sheet.
/// </summary>
[System.Serializable]
public struct CardTypeChanceByCrateType {
	public int commonChance, uncommonChance, rareChance, epicChance;
}

/// <summary>
/// Holds both the serialized defaults and the values that Setup later overwrites from downloaded
/// sheets, so the inspector values only apply until the matching sheet is parsed.
/// </summary>
public class TuningManager : MonoBehaviour {
	[Space(8)]
	[SerializeField]
	Sprite FordLogo;
	[SerializeField]
	Sprite ToyotaLogo;
	[SerializeField]
	Sprite ChevroletLogo;
    /// <summary>
    /// Resources folder paths that InitSprites loads every sprite from, so tracks can look sprites
    /// up by name.
    /// </summary>
    [SerializeField, AssetPathAttribute("t:texture", "Assets/NascarRush/prefabs/UI/textures/Resources", true)]
    string[] spriteAssets;

    public static RaceTrack currentTrack = null;

    /// <summary>
    /// Set by the first Awake; every static accessor dereferences it, so they must only be read
    /// after that Awake has run.
    /// </summary>
    static TuningManager instance = null;

    /// <summary>
    /// Rebuilt by BuildTrackInfo; a track's shortID is its position in this list.
    /// </summary>
    List<RaceTrack> tracks = new List<RaceTrack>();

    /// <summary>
    /// Each base/limit pair below is overwritten by one row of the tuning sheet in
    /// BuildCommonSetup, column 1 into the first field and column 2 into the second.
    /// </summary>
    [Space(8)]
    public float maxDistanceForConsuption = 10000.0f;
    public float maxDistanceForConsuptionTuned = 12000.0f;
    public int maxPitCountCanBeReached = 3;
    [Space(8)]
    public float gasRefuelSpeed = 0.3f;
    public float maxGasRefuelSpeed = 0.6f;
    [Space(8)]
    public float tireAbrasion = 0.025f;
    public float minTireAbrasion = 0.015f;
    public float tireRepairSpeed = 0.3f;
    public float maxTireRepairSpeed = 0.6f;
    [Space(8)]
    public float damageRate = 0.25f;
    public float minDamageRate = 0.1f;
    public float damageRepair = 0.3f;
    public float maxDamageRepair = 0.6f;
    [Space(8)]
    public float baseSpeed = 126.0f;
    public float baseTurn = 6.0f;
    public float maxSpeed = 126.0f;
    public float maxTurn = 6.0f;
    private List<BaseTuning> pilots = new List<BaseTuning>();
    private List<BaseTuning> paintJobs = new List<BaseTuning>();
    [HideInInspector]
    public Crate lowCrate = new Crate(0);
    [HideInInspector]
    public Crate mediumCrate = new Crate(1);
    [HideInInspector]
    public Crate heavyCrate = new Crate(2);
    [Header("Base values")]
    [SerializeField]
    List<TeamData> teamDatas = new List<TeamData>();

    [Space(8)]
    [Header("Crate Setup values")]
    public Vector2 DropPercentRange = new Vector2(25.0f, 34.0f);

    [Space(8)]
    public int SmallLootCrateBaseSC = 1000;
    public int MediumLootCrateBaseSC = 2000;
    public int LargeLootCrateBaseSC = 5000;
    public int SmallLootCrateBaseHC = 1;
    public int MediumLootCrateBaseHC = 2;
    public int LargeLootCrateBaseHC = 3;

    public CardTypeChanceByCrateType[] cardTypeChancesByCrateType = new CardTypeChanceByCrateType[3];
    public int unlockedWeight = 1;
    public int hasPieceWeight = 1;
    public int tierMatcheWeight = 1;

    /// <summary>
    /// Per-skill level, kept clamped to 0..MAX_GENERAL_SKILL by SetGeneralSkillValue and persisted
    /// by SaveGeneralSkills.
    /// </summary>
    Dictionary<SkillType, float> generalSkills = new Dictionary<SkillType, float>();

    List<DailyGift> dailyRewards = new List<DailyGift>();

    Dictionary<string, Sprite> cardSprites = new Dictionary<string, Sprite>();

    /// <summary>
    /// Pack prices for tiers 1 to 10, indexed from 0, recomputed whenever the matching card sheet
    /// is loaded in Setup.
    /// </summary>
    List<int> driversPrices = new List<int>();
    List<int> paintPrices = new List<int>();

    public List<int> DriversPackPrices
    {
        get { return driversPrices; }
    }

    public List<int> PaintPackPrices
    {
        get { return paintPrices; }
    }

    /// <summary>
    /// Returns null when no sprite of that name was loaded, which leaves the track sprite fields
    /// empty rather than throwing.
    /// </summary>
    public Sprite GetSpriteByNameID(string name)
    {
        Sprite result = null;
        cardSprites.TryGetValue(name, out result);
        return result;
    }

    /// <summary>
    /// Keeps one persistent instance: a later copy in another scene destroys its own GameObject, so
    /// sprites are loaded only once.
    /// </summary>
    void Awake() {
        if (instance == null) {
            instance = this;
            DontDestroyOnLoad(gameObject);
            InitSprites();
        }
        else {
            Destroy(gameObject);
        }
    }

    /// <summary>
    /// Sprite names must be unique across all folders, because Dictionary.Add throws on a repeated
    /// key.
    /// </summary>
    void InitSprites()
    {
        for(int i = 0; i < spriteAssets.Length; i++)
        {
            Sprite[] sprites = Resources.LoadAll<Sprite>(spriteAssets[i]);
            for(int j = 0; j < sprites.Length; j++)
            {
                cardSprites.Add(sprites[j].name, sprites[j]);
            }
        }
    }

	/// <summary>
	/// Each sheet type routes to its own parser. Card prices are computed after the list is rebuilt
	/// so that they reflect the freshly loaded cards, and the track missions are refreshed only
	/// after the new track list exists.
	/// </summary>
	public void Setup(TunningManagerSetupType type, string data) {
        switch (type) {
            case TunningManagerSetupType.tuning:
                BuildCommonSetup(data);
                break;
            case TunningManagerSetupType.dailyRewards:
                BuildDailyRewards(data, dailyRewards);
                break;
            case TunningManagerSetupType.paintjobs:
                BuildList(eTuningType.Paint, data, paintJobs);
                paintPrices.Clear();
                // Tiers 1 to 10 give ten prices. For example, tier 2 gives a multiplier of 1.2;
                // two cards of rarity value 0 give 2.4, and a paint pack then costs (int)(2.4 ×
                // 5000) = 12000.
                for (int i = 1; i < 11; ++i)
                {
                    paintPrices.Add((int)(CardValueCalculatorPaint(i) * 5000.0f));
                }
                break;
            case TunningManagerSetupType.pilots:
                BuildList(eTuningType.Pilot, data, pilots);
                driversPrices.Clear();
                for (int i = 1; i < 11; ++i)
                {
                    driversPrices.Add((int)(CardValueCalculatorDrive(i) * 50.0f));
                }
                break;
            case TunningManagerSetupType.tracks:
                BuildTrackInfo(data);
                TrackMission.UpdateTrackMissionTime(true);
                break;
        }
    }

    /// <summary>
    /// Orders cards by NameID ascending, the same ordering BuildList applies with its lambda.
    /// </summary>
    private static int CompareByNameID(BaseTuning x, BaseTuning y)
    {
        return (x.NameID.CompareTo(y.NameID));
    }

    public static TuningManager Instance {
		get { return instance; }
	}

	public static List<BaseTuning> Pilots {
		get {return instance.pilots;}
    }

    public static List<TeamData> TeamDatas
    {
        get { return instance.teamDatas; }
    }

	public static List<BaseTuning> PaintJobs{
		get { return instance.paintJobs; }
    }

    public static List<DailyGift> DailyRewards {
        get { return instance.dailyRewards; }
    }

    public static List<RaceTrack> Tracks {
        get { return instance.tracks; }
    }

    /// <summary>
    /// Total cards in both collections, whether or not they are unlocked.
    /// </summary>
    public static int CardCount {
        get {return instance.pilots.Count + instance.paintJobs.Count;}
    }

    /// <summary>
    /// Counts pilots and paint jobs whose stored piece count has reached their Pieces; it gives the
    /// same number as UnlockedCardCount.
    /// </summary>
    public static int CollectedCardCount
    {
        get
        {
            int cardCount = 0;
            List<BaseTuning> cards = instance.pilots;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; ++i)
                {
                    if (Instance.ItemUnlocked(cards[i])) ++cardCount;
                }
            }

            cards = instance.paintJobs;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; ++i)
                {
                    if (Instance.ItemUnlocked(cards[i])) ++cardCount;
                }
            }
            return cardCount;
        }
    }

    /// <summary>
    /// Sum of all current general skill levels plus the Performance of every unlocked card;
    /// MaxPerformance is its upper bound.
    /// </summary>
    public static float CurrentPerformance
    {
        get
        {
            float performance = instance.GetGeneralSkillSumValue();
            List<BaseTuning> cards = instance.pilots;
            if (cards != null)
            {
                for(int i = 0; i < cards.Count; ++i)
                {
                    if (Instance.ItemUnlocked(cards[i])) performance += cards[i].Performance;
                }
            }

            cards = instance.paintJobs;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; ++i)
                {
                    if (Instance.ItemUnlocked(cards[i])) performance += cards[i].Performance;
                }
            }
            return performance;
        }
    }

    /// <summary>
    /// Counts every card as if unlocked and every skill as maxed, giving the ceiling against which
    /// CurrentPerformance can be measured.
    /// </summary>
    public static float MaxPerformance
    {
        get
        {
            float performance = instance.GetGeneralSkillSumMaxValue();
            List<BaseTuning> cards = instance.pilots;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; ++i)
                {
                    performance += cards[i].Performance;
                }
            }

            cards = instance.paintJobs;
            if (cards != null)
            {
                for (int i = 0; i < cards.Count; ++i)
                {
                    performance += cards[i].Performance;
                }
            }
            return performance;
        }
    }

    /// <summary>
    /// The returned table has already rolled its item, so callers read DroppedItem straight away.
    /// </summary>
    public LootTable CreateLootTable(List<BaseTuning> cards, eRarity maxRarity, eCrateType crateType, bool pilotCards) {
        LootTable result = new LootTable(maxRarity, cards, crateType, pilotCards);
        result.DropItemFromCrate();
        return result;
    }

    public float GetGeneralSkillSumValue()
    {
        float val = 0.0f;
        foreach (var skill in generalSkills)
        {
            val += skill.Value;
        }
        return val;
    }

    /// <summary>
    /// Assumes one maxed skill for each enum value below Disk, so the product is the cap times the
    /// integer value of Disk.
    /// </summary>
    public float GetGeneralSkillSumMaxValue()
    {
        return MAX_GENERAL_SKILL * (int)SkillType.Disk;
    }

    public float GetGeneralSkillValue(SkillType type)
    {
        float val;
        if (generalSkills.TryGetValue(type, out val))
        {
            return val;
        }
        return 0.0f;
    }

    /// <summary>
    /// True if any skill from Speed up to, but not including, Disk is below the cap and its next
    /// level is affordable with the profile's fragments.
    /// </summary>
    public bool IsGeneralSkillAvailable(int ammount)
    {
        for(SkillType tp = SkillType.Speed; tp < SkillType.Disk; ++tp)
        {
            float val = GetGeneralSkillValue(tp);
            if(val < MAX_GENERAL_SKILL)
            {
                // A level of 0.03 becomes index 3, which with the default table costs 80
                // fragments; levels move in steps of 0.01, one table entry per step.
                int index = Mathf.RoundToInt(val * 100);
                int price = SKILL_PRIZE[index];
                if(Profile.Instance.Fragment >= price)
                {
                    return true;
                }
            }
        }
        return false;
    }

    public void SetGeneralSkillValue(SkillType type, float value)
    {
        generalSkills[type] = Mathf.Clamp(value, 0.0f, MAX_GENERAL_SKILL);
    }

    /// <summary>
    /// Reads the "type:value|type:value|" string written by SaveGeneralSkills and rebuilds the
    /// dictionary from scratch.
    /// </summary>
    public void LoadGeneralSkills()
    {
        generalSkills.Clear();
        string protectedString = ProtectedPlayerPrefs.GetString("GeneralSkills");
        string[] skillDatas = protectedString.Split('|');
        for(int i = 0; i < skillDatas.Length; i++)
        {
            // Entries with fewer than two fields, such as the empty one after the trailing bar,
            // are skipped.
            string[] datas = skillDatas[i].Split(':');
            if(datas.Length >= 2)
            {
                SkillType skillType = (SkillType)(int.Parse(datas[0]));
                float val = float.Parse(datas[1]);
                // Goes through the setter so that stored values outside 0..MAX_GENERAL_SKILL are
                // clamped on load.
                SetGeneralSkillValue(skillType, val);
            }
        }
    }

    /// <summary>
    /// Writes each entry as its enum number, a colon, the value and a bar, for example
    /// "0:0.02|1:0.03|".
    /// </summary>
    public void SaveGeneralSkills()
    {
        string protectedString = string.Empty;
        foreach(var item in generalSkills)
        {
            protectedString += ((int)item.Key + ":" + item.Value+ "|");
        }

        ProtectedPlayerPrefs.SetString("GeneralSkills", protectedString);
    }

    #region Common configs
    void BuildCommonSetup(string str)
    {
        if (str != null && str.Length > 0)
        {
            // Commas become dots so decimal values use one separator before parsing, which reads
            // them with the invariant culture, whatever the device's. Commas inside text columns
            // are changed as well.
            str = str.Replace(",", ".");
            // Rows are fixed by position: rows 0 to 8 are driving and pit values, row 9 is the
            // drop percent range, rows 10 to 11 are crate currency, row 12 is rarity chances, and
            // rows 13 to 14 are the skill price and fragment tables.
            string[] lines = str.Split("\n"[0]);
            if (lines.Length > 0)
            {
                GetFloatPair(lines[0], ref maxDistanceForConsuption, ref maxDistanceForConsuptionTuned);
                GetFloatPair(lines[1], ref gasRefuelSpeed, ref maxGasRefuelSpeed);
                GetFloatPair(lines[2], ref tireAbrasion, ref minTireAbrasion);
                GetFloatPair(lines[3], ref tireRepairSpeed, ref maxTireRepairSpeed);
                GetFloatPair(lines[4], ref damageRate, ref minDamageRate);
                GetFloatPair(lines[5], ref damageRepair, ref maxDamageRepair);
                GetFloatPair(lines[6], ref baseSpeed, ref maxSpeed);
                GetFloatPair(lines[7], ref baseTurn, ref maxTurn);
                GetInt(lines[8], ref maxPitCountCanBeReached);

                GetFloatPair(lines[9], ref DropPercentRange.x, ref DropPercentRange.y);

                GetInt(lines[10], ref SmallLootCrateBaseSC, ref MediumLootCrateBaseSC, ref LargeLootCrateBaseSC);
                GetInt(lines[11], ref SmallLootCrateBaseHC, ref MediumLootCrateBaseHC, ref LargeLootCrateBaseHC);
                GetCardTypeChancesByCrateType(lines[12]);
                GetIntArray(lines[13], ref SKILL_PRIZE);
                GetIntArray(lines[14], ref CardPiecesToFragment);

                // The skill cap follows the price table length, one 0.01 step per price, so the
                // default six prices give 0.06.
                MAX_GENERAL_SKILL = SKILL_PRIZE.Length * 0.01f;
            }
        }
    }

    /// <summary>
    /// Column 0 is the row label, so values are read from columns 1 and 2; a row with fewer than
    /// three columns leaves both fields unchanged.
    /// </summary>
    void GetFloatPair(string line, ref float v1, ref float v2)
    {
        string[] valuesLine = line.Split('\t');
        if (valuesLine.Length >= 3)
        {
            v1 = float.Parse(valuesLine[1], CultureInfo.InvariantCulture);
            v2 = float.Parse(valuesLine[2], CultureInfo.InvariantCulture);
        }
    }

    /// <summary>
    /// Reads column 1 as an integer and leaves the field unchanged when the row has no value
    /// column.
    /// </summary>
    void GetInt(string line, ref int v1)
    {
        string[] valuesLine = line.Split('\t');
        if (valuesLine.Length >= 2)
        {
            v1 = int.Parse(valuesLine[1]);
        }
    }

    /// <summary>
    /// Reads the small, medium and large values from columns 1 to 3 and changes nothing unless all
    /// three are present.
    /// </summary>
    void GetInt(string line, ref int v1, ref int v2, ref int v3)
    {
        string[] valuesLine = line.Split('\t');
        if (valuesLine.Length >= 4)
        {
            v1 = int.Parse(valuesLine[1]);
            v2 = int.Parse(valuesLine[2]);
            v3 = int.Parse(valuesLine[3]);
        }
    }

    /// <summary>
    /// Column 1 holds bar-separated integers, and the array is replaced with one of that length;
    /// "5|10|20" gives a three-element array.
    /// </summary>
    void GetIntArray(string line, ref int[] array)
    {
        string[] values = line.Split('\t');
        if (values.Length >= 2)
        {
            string[] arrayValues = values[1].Split('|');
            array = new int[arrayValues.Length];
            for (int i = 0; i < arrayValues.Length; ++i)
            {
                array[i] = int.Parse(arrayValues[i]);
            }
        }
    }

    /// <summary>
    /// Each column after the label is one crate type holding "common|uncommon|rare|epic", and at
    /// least three crate columns are required.
    /// </summary>
    void GetCardTypeChancesByCrateType(string line)
    {
        string[] valuesLine = line.Split('\t');
        if (valuesLine.Length >= 4)
        {
            // The array is resized to the number of crate columns, so a cell with fewer than four
            // parts leaves that crate's chances at zero.
            cardTypeChancesByCrateType = new CardTypeChanceByCrateType[valuesLine.Length - 1];
            for (int i = 1; i < valuesLine.Length; i++)
            {
                string[] chances = valuesLine[i].Split('|');
                if (chances.Length >= 4)
                {
                    cardTypeChancesByCrateType[i - 1].commonChance = int.Parse(chances[0]);
                    cardTypeChancesByCrateType[i - 1].uncommonChance = int.Parse(chances[1]);
                    cardTypeChancesByCrateType[i - 1].rareChance = int.Parse(chances[2]);
                    cardTypeChancesByCrateType[i - 1].epicChance = int.Parse(chances[3]);
                }
            }
        }
    }
    #endregion Common configs

    #region Daily Rewards
    /// <summary>
    /// Rebuilds the daily gift list from the sheet; the first row is treated as a header, and the
    /// first "END" in column 0 stops reading.
    /// </summary>
    void BuildDailyRewards(string str, List<DailyGift> targetList) {
        if (str != null && str.Length > 0) {
            str = str.Replace(",", ".");
            string[] lines = str.Split("\n"[0]);
            if (lines.Length > 0) {
                targetList.Clear();
                int lineCounter = -1;
                foreach (string line in lines) {
                    ++lineCounter;
                    string[] valuesLine = line.Split('\t');
                    // Rows with an empty first column are skipped but still counted, so the header
                    // check uses the raw row position.
                    if (valuesLine[0] != null && valuesLine[0] != string.Empty) {
                        if (lineCounter == 0) continue;
                        if (valuesLine[0].Equals("END")) break;
                        targetList.Add(new DailyGift(valuesLine));
                    }
                }
            }
            else {
                Debug.LogError("CSV is empty");
            }
        }
        else {
            Debug.LogError("Asset missing");
        }
    }
    #endregion Daily Rewards

    #region Track Info
    /// <summary>
    /// Track rows use columns 0 to 9: name, length, unlock tasks, soft price, hard price, prefab,
    /// three sprite names and the enabled flag.
    /// </summary>
    void BuildTrackInfo(string str) {
        if (str != null && str.Length > 0)
        {
            str = str.Replace(",", ".");
            // Splitting on both line endings with empty entries removed means blank lines neither
            // reach the parser nor count as rows.
            string[] lines = str.Split(new string[] { "\r\n", "\n"}, System.StringSplitOptions.RemoveEmptyEntries);
            if (lines.Length > 0) {
                tracks.Clear();
                int lineCounter = -1;
                foreach (string line in lines) {
                    ++lineCounter;
                    string[] valuesLine = line.Split('\t');
                    if (valuesLine[0] != null && valuesLine[0] != string.Empty) {
                        if (lineCounter == 0) continue;
                        if (valuesLine[0].Equals("END")) break;
                        // shortID takes the list count before the add, so tracks are numbered 0,
                        // 1, 2 in sheet order. A value of 3 in column 2 gives 15 unlock tasks, and
                        // only the exact text "TRUE" enables a track.
                        tracks.Add(
                            new RaceTrack
                            {
                                shortID = tracks.Count,
                                enabled = (valuesLine[9] == "TRUE" ? true : false),
                                NameID = valuesLine[0],
                                Length = float.Parse(valuesLine[1], CultureInfo.InvariantCulture),
                                unlockTaskCount = int.Parse(valuesLine[2]) * 5,
                                purchasePriceSC = int.Parse(valuesLine[3]),
                                purchasePriceHC = int.Parse(valuesLine[4]),
                                PrefabName = valuesLine[5],
                                TrackLogoSprite = GetSpriteByNameID(valuesLine[6]),
                                TrackShapeSprite = GetSpriteByNameID(valuesLine[7]),
                                TrackEndlessSprite = GetSpriteByNameID(valuesLine[8])
                            }
                        );
                    }
                }
            }
            else {
                Debug.LogError("CSV is empty: tracks");
            }
        }
        else {
            Debug.LogError("Asset missing: tracks");
        }
    }
    #endregion Track Info

    #region Drop
    /// <summary>
    /// Returns null when the profile's selected driver UID matches no loaded pilot.
    /// </summary>
    public BaseTuning GetSelectedDriverTuning()
    {
        int pilotIndex = PilotIdByUID(Profile.Instance.selectedDriver);
        if (pilotIndex >= 0)
        {
            return pilots[pilotIndex];
        }
        return null;
    }

    public int PilotIdByUID(int uid)
    {
        for (int i = 0; i < pilots.Count; ++i)
        {
            if (pilots[i].UniqueID == uid) return i;
        }
        return -1;
    }

    /// <summary>
    /// Pairs the paint job with the selected driver by a shared UniqueID, and returns null when
    /// either lookup fails.
    /// </summary>
    public BaseTuning GetSelectedPaintTuning()
    {
        int pilotId = PilotIdByUID(Profile.Instance.selectedDriver);
        for (int i = 0; i < paintJobs.Count; ++i)
        {
            if (pilotId >= 0 && pilots[pilotId].UniqueID == paintJobs[i].UniqueID)
            {
                return paintJobs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Any car type text other than the three listed maps to the same value as the last case.
    /// </summary>
    public TeamCarsType GetCarsType(DriverTuning dt)
    {
        switch (dt.carType)
        {
            case "Ford":
                return TeamCarsType.Ford;
            case "Chevrolet":
                return TeamCarsType.Chevrolet;
            case "Toyota":
                return TeamCarsType.Toyota;
            default:
                return TeamCarsType.Chevrolet;
        }
    }

    /// <summary>
    /// Falls back to white for any colour type not listed.
    /// </summary>
    public Color GetDriverColor(DriverTuning driverTuning, ColorTypes type)
    {
        switch (type)
        {
            case ColorTypes.BaseColor:
                return driverTuning.baseColor;
            case ColorTypes.BackGroundColor:
                return driverTuning.backgroundColor;
            case ColorTypes.ExtraColor:
                return driverTuning.extraColor;
        }
        return Color.white;
    }

    /// <summary>
    /// With forceLocal the sheet comes from a TextAsset in Resources; otherwise it is read from a
    /// .txt file of that name in the persistent data folder. Either way it is then parsed by
    /// BuildList.
    /// </summary>
    void BuildListFromCSV(eTuningType type, string csvName, List<BaseTuning> targetList, bool forceLocal = false) {
        string str = null;
        if (forceLocal) {
            TextAsset textAsset = Resources.Load<TextAsset>(csvName);
            str = textAsset.text;
        }
        else {
            str = System.IO.File.ReadAllText(Application.persistentDataPath + "/" + csvName + ".txt");
        }
        BuildList(type, str, targetList);
    }

    /// <summary>
    /// Rebuilds a card list: skips the header row, stops at "END", and builds a driver or paint job
    /// from each remaining row.
    /// </summary>
    void BuildList(eTuningType type, string str, List<BaseTuning> targetList) {
        if (str != null && str.Length > 0) {
            str = str.Replace(",", ".");
            string[] lines = str.Split("\n"[0]);
            if (lines.Length > 0) {
                targetList.Clear();
                int lineCounter = -1;
                foreach (string line in lines) {
                    ++lineCounter;
                    // Carriage returns are stripped per line because the split is on newline only,
                    // so the last column would otherwise carry a trailing "\r".
                    string[] valuesLine = line.Replace("\r", string.Empty).Split('\t');
                    if (valuesLine[0] != null && valuesLine[0] != string.Empty) {
                        if (lineCounter == 0) continue;
                        if (valuesLine[0].Equals("END")) break;
                        BaseTuning tuning = null;
                        switch (type) {
                            case eTuningType.Paint:
                                // The row position, counting skipped blank rows, is passed to the
                                // constructor.
                                tuning = new PaintjobTuning(lineCounter, valuesLine);
                                break;
                            case eTuningType.Pilot:
                                tuning = new DriverTuning(lineCounter, valuesLine);
                                break;
                        }
                        targetList.Add(tuning);
                    }
                }
                // Sorting after loading means list positions follow NameID, not sheet order, so
                // indices from PilotIdByUID or GetPilotId refer to sorted positions.
                targetList.Sort((x, y) => (x.NameID.CompareTo(y.NameID)));
            }
            else {
                Debug.LogError("CSV is empty");
            }
        }
        else {
            Debug.LogError("Asset missing");
        }
    }

    public int UnlockedCardCount()
    {
        int result = 0;

        for(int i = 0; i < Pilots.Count;++i)
        {
            if (ItemUnlocked(Pilots[i])) ++result;
        }

        for (int i = 0; i < PaintJobs.Count; ++i)
        {
            if (ItemUnlocked(PaintJobs[i])) ++result;
        }
        return result;
    }

    /// <summary>
    /// Unlocked means the stored count is at least the card's Pieces; a card never dropped reads as
    /// 0.
    /// </summary>
    public bool ItemUnlocked(BaseTuning item) {
        int count = ProtectedPlayerPrefs.GetInt(item.KeyID, 0);
        if (item.Pieces <= count) {
            return true;
        }
        return false;
    }

    public int ItemPieces(BaseTuning item)
    {
        return ProtectedPlayerPrefs.GetInt(item.KeyID, 0);
    }

    /// <summary>
    /// Builds the progress label; a complete card shows "Pieces/Pieces" so the display never
    /// exceeds the total, for example "4/10" or "10/10".
    /// </summary>
    public string ItemPieces(BaseTuning item, out bool unlocked)
    {
        int count = ProtectedPlayerPrefs.GetInt(item.KeyID, 0);
        if (item.Pieces <= count)
        {
            unlocked = true;
            return item.Pieces + "/" + item.Pieces;
        }
        else
        {
            unlocked = false;
            return count + "/" + item.Pieces;
        }
    }

    /// <summary>
    /// Called only when a drop takes a card from incomplete to complete. Pilots advance a
    /// tier-named achievement, and paint jobs advance three achievements by one step each.
    /// </summary>
    void CheckAchievement(BaseTuning tuning) {
        switch (tuning.Type) {
            case eTuningType.Pilot:
                PilotAchievement(tuning.Tier);
                break;
            case eTuningType.Paint:
                SocialManager.Instance.AchievementSetActualStep("Getting Some Color", 1);
                SocialManager.Instance.AchievementSetActualStep("Colorful", 1);
                SocialManager.Instance.AchievementSetActualStep("Full Palette", 1);
                break;
        }
    }

    void PilotAchievement(int tier)
    {
        SocialManager.Instance.AchievementSetActualStep(string.Format("Tier {0} Drivers", tier.ToString()), 1);
    }

    /// <summary>
    /// Same lookup as PilotIdByUID, but keyed by a card's UniqueID and returning its position in
    /// the sorted pilot list, or -1.
    /// </summary>
    public int GetPilotId(BaseTuning bt) {
        for (int i = 0; i < pilots.Count; i++) {
            if (bt.UniqueID == pilots[i].UniqueID) {
                return i;
            }
        }
        return -1;
    }

    /// <summary>
    /// Returns null for any car type other than the three with assigned logos.
    /// </summary>
    public Sprite GetCarLogo(TeamCarsType type) {
        switch (type) {
            case TeamCarsType.Chevrolet:
                return ChevroletLogo;
            case TeamCarsType.Ford:
                return FordLogo;
            case TeamCarsType.Toyota:
                return ToyotaLogo;
            default:
                return null;
        }
    }

    /// <summary>
    /// Each of these filters returns a new array, so callers may keep or change it without touching
    /// the loaded lists.
    /// </summary>
    public BaseTuning[] GetDriversWithRarity(eRarity targetRarity) {
        List<BaseTuning> list = new List<BaseTuning>();
        for (int i = 0; i < pilots.Count; i++) {
            if (pilots[i].Rarity == targetRarity) {
                list.Add(pilots[i]);
            }
        }
        return list.ToArray();
    }

    public BaseTuning[] GetPaintsWithRarity(eRarity targetRarity) {
        List<BaseTuning> list = new List<BaseTuning>();
        for (int i = 0; i < paintJobs.Count; i++) {
            if (paintJobs[i].Rarity == targetRarity) {
                list.Add(paintJobs[i]);
            }
        }
        return list.ToArray();
    }

    public BaseTuning[] GetDriversFromTier(int tier) {
        List<BaseTuning> list = new List<BaseTuning>();
        for (int i = 0; i < pilots.Count; i++) {
            if (pilots[i].Tier == tier) {
                list.Add(pilots[i]);
            }
        }
        return list.ToArray();
    }

    public BaseTuning[] GetPaintsFromTier(int tier) {
        List<BaseTuning> list = new List<BaseTuning>();
        for (int i = 0; i < paintJobs.Count; i++) {
            if (paintJobs[i].Tier == tier) {
                list.Add(paintJobs[i]);
            }
        }
        return list.ToArray();
    }

    public BaseTuning GetDriverByUID(int UID) {
        for (int i = 0; i < pilots.Count; i++) {
            if (pilots[i].UniqueID == UID) {
                return pilots[i];
            }
        }
        return null;
    }

    public BaseTuning GetPaintjobByUID(int UID) {
        for (int i = 0; i < paintJobs.Count; i++) {
            if (paintJobs[i].UniqueID == UID) {
                return paintJobs[i];
            }
        }
        return null;
    }

    /// <summary>
    /// Spreads a budget of maxPieces across every card of one tier in list order, stopping once the
    /// budget reaches zero.
    /// </summary>
    public void DropTuningFromTier(eTuningType type, int tierID, int maxPieces = 5) {
        BaseTuning[] BTs = type == eTuningType.Pilot ? GetDriversFromTier(tierID) : GetPaintsFromTier(tierID);
        List<Lootinfo> lootInfos = new List<Lootinfo>();
        for (int i = 0; i < BTs.Length; i++) {
            if (maxPieces > 0) {
                // Unity's integer Range excludes its upper bound, so each card rolls 1 to 5
                // pieces.
                int pieces = Random.Range(1, 6);
                int added = 0;
                // The last card in the tier takes whatever budget is left, so the whole budget is
                // given out if the loop reaches it.
                if (i == BTs.Length - 1) {
                    added = maxPieces;
                }
                else if (pieces <= maxPieces) {
                    added = pieces;
                }
                else {
                    added = maxPieces;
                }
                int count = ProtectedPlayerPrefs.GetInt(BTs[i].KeyID, 0);
                // The achievement fires only on the drop that crosses the Pieces threshold, not on
                // later drops of a complete card.
                if (count < BTs[i].Pieces && (count + added) >= BTs[i].Pieces)
                {
                    CheckAchievement(BTs[i]);
                }
                count += added;
                int compensate = 0;
                if (count <= BTs[i].Pieces) {
                    ProtectedPlayerPrefs.SetInt(BTs[i].KeyID, count);
                    maxPieces -= added;
                }
                else {
                    // Overflow past Pieces is not charged to the budget. With budget 5 and a card
                    // at 2 of 3 that rolls 4, the stored count becomes 3, compensate is 3, and
                    // only 1 is spent, leaving 4 for later cards.
                    compensate = count - BTs[i].Pieces;
                    ProtectedPlayerPrefs.SetInt(BTs[i].KeyID, BTs[i].Pieces);
                    maxPieces -= (added - compensate);
                }
                // The objective flag is set only when every added piece counted toward the card.
                if (compensate == 0 && added > 0) {
                    RefreshObjective(type);
                }
                // collected records the uncapped sum, so the popup can show both the pieces added
                // and the overflow.
                lootInfos.Add(new Lootinfo() { info = BTs[i], pieces = added, collected = count, compensate = compensate, type = eCrateType.none });
               
            }
        }
        CanvasManager.Instance.CreateCratePopupCanvas(lootInfos.ToArray(), eCrateType.cardpack);
    }

    /// <summary>
    /// Bits of firstCrateOpened mark guided openings: 1, 2 and 4 are the first small, medium and
    /// large crates, and 8, 16 and 32 are the second ones. Each bit is set even when no fitting
    /// card was found, so every guided step is tried at most once before random drops take over.
    /// </summary>
    public void DropTuningCard(eRarity maxRarity, eCrateType crateType) {
        bool firstOpenedBool = false;

        if ((Profile.Instance.firstCrateOpened & 1) == 0 && crateType == eCrateType.small)
        {
            firstOpenedBool = OpenFirstCrate(paintJobs, crateType);
            Profile.Instance.firstCrateOpened |= 1;
            if (firstOpenedBool) return;
        }

        if ((Profile.Instance.firstCrateOpened & 2) == 0 && crateType == eCrateType.medium)
        {
            firstOpenedBool = OpenFirstCrate(paintJobs, crateType);
            Profile.Instance.firstCrateOpened |= 2;
            if (firstOpenedBool) return;
        }

        if ((Profile.Instance.firstCrateOpened & 4) == 0 && crateType == eCrateType.large)
        {
            firstOpenedBool = OpenFirstCrate(pilots, crateType);
            Profile.Instance.firstCrateOpened |= 4;
            if (firstOpenedBool) return;
        }

        // Second small and medium openings wait until both first small and first medium have
        // happened, which is what the mask value 3 checks.
        if ((Profile.Instance.firstCrateOpened & 8) == 0 && (Profile.Instance.firstCrateOpened & 3) == 3 && crateType == eCrateType.small)
        {
            firstOpenedBool = OpenSecondCrate(paintJobs, crateType);
            Profile.Instance.firstCrateOpened |= 8;
            if (firstOpenedBool) return;
        }

        if ((Profile.Instance.firstCrateOpened & 16) == 0 && (Profile.Instance.firstCrateOpened & 3) == 3 && crateType == eCrateType.medium)
        {
            firstOpenedBool = OpenSecondCrate(paintJobs, crateType);
            Profile.Instance.firstCrateOpened |= 16;
            if (firstOpenedBool) return;
        }

        if ((Profile.Instance.firstCrateOpened & 32) == 0 && crateType == eCrateType.large)
        {
            firstOpenedBool = OpenSecondCrate(pilots, crateType);
            Profile.Instance.firstCrateOpened |= 32;
            if (firstOpenedBool) return;
        }

        // Picks pilots or paint jobs with roughly even odds before the loot table chooses a card
        // by rarity.
        bool dropPilot = Random.Range(0.0f, 1.0f) > 0.5f;
        LootTable lootTable = CreateLootTable(dropPilot ? pilots : paintJobs, maxRarity, crateType, dropPilot);

        BaseTuning card = lootTable.DroppedItem;
        int count = ProtectedPlayerPrefs.GetInt(card.KeyID, 0);
        // Grants a random share of the card's Pieces, at least one. With the default 25 to 34
        // percent and 10 pieces, that is 2 or 3.
        int replenish = Mathf.Max(1, (int)(Random.Range(DropPercentRange.x / 100.0f, DropPercentRange.y / 100.0f) * card.Pieces));

        if (count < card.Pieces && (count + replenish) >= card.Pieces)
        {
            CheckAchievement(card);
        }

        count += replenish;
        int compensate = 0;
        if (count <= card.Pieces) {
            ProtectedPlayerPrefs.SetInt(card.KeyID, count);
        }
        else {
            ProtectedPlayerPrefs.SetInt(card.KeyID, card.Pieces);
            compensate = count - card.Pieces;
        }
        RefreshObjective(card.Type);
        CanvasManager.Instance.CreateCratePopupCanvas(new Lootinfo[] { new Lootinfo() { info = card, pieces = replenish, collected = count, compensate = compensate, type = crateType } }, crateType);
    }

    /// <summary>
    /// Chooses a starter card from the pool. A large crate tries a random tier-1 Uncommon first;
    /// otherwise it takes the first tier-1 Common already started, and failing that a random tier-1
    /// Common. It returns false and grants nothing when none fits.
    /// </summary>
    private bool OpenFirstCrate(List<BaseTuning> pool, eCrateType crateType)
    {
        BaseTuning card = null;

        if(crateType == eCrateType.large)
        {
            List<BaseTuning> uncommonCards = new List<BaseTuning>();
            for(int i = 0; i < pool.Count; ++i){
                if(pool[i].Rarity == eRarity.Uncommon && pool[i].Tier == 1)
                {
                    uncommonCards.Add(pool[i]);
                }
            }

            if (uncommonCards.Count > 0) card = uncommonCards[UnityEngine.Random.Range(0, uncommonCards.Count)];
        }

        if (card == null) {
            for (int i = 0; i < pool.Count; ++i) {
                if (pool[i].Rarity == eRarity.Common  && pool[i].Tier == 1 && ProtectedPlayerPrefs.GetInt(pool[i].KeyID, 0) > 0)
                {
                    card = pool[i];
                    break;
                }
            }
        }

        if (card == null)
        {
            List<BaseTuning> commonCards = new List<BaseTuning>();
            for (int i = 0; i < pool.Count; ++i)
            {
                if (pool[i].Rarity == eRarity.Common && pool[i].Tier == 1)
                {
                    commonCards.Add(pool[i]);
                }
            }

            if (commonCards.Count > 0) card = commonCards[UnityEngine.Random.Range(0, commonCards.Count)];
        }

        if (card != null)
        {
            int count = ProtectedPlayerPrefs.GetInt(card.KeyID, 0);
            int replenish = 0;

            // A large crate completes the card. Smaller crates finish a started card, or give half
            // of a new one; with 10 pieces, a count of 4 gets 6 and a count of 0 gets 5.
            if (crateType == eCrateType.large)
            {
                replenish = card.Pieces;
            }
            else
            {
                replenish = count > 0 ? card.Pieces - count : card.Pieces / 2;
            }

            // A zero grant, from an already complete card or a card with a single piece halved to
            // 0, is raised to 2 so the opening always yields pieces.
            if (replenish == 0) replenish += 2;

            if (count < card.Pieces && (count + replenish) >= card.Pieces)
            {
                CheckAchievement(card);
            }

            count += replenish;
            int compensate = 0;
            if (count <= card.Pieces)
            {
                ProtectedPlayerPrefs.SetInt(card.KeyID, count);
            }
            else
            {
                compensate = count - card.Pieces;
                ProtectedPlayerPrefs.SetInt(card.KeyID, card.Pieces);
            }
            // Guided openings also pay the crate's currency here, since the random path in
            // DropTuningCard is skipped after a true return.
            DropMoneyCrate(crateType);

            RefreshObjective(card.Type);
            CanvasManager.Instance.CreateCratePopupCanvas(new Lootinfo[] { new Lootinfo() { info = card, pieces = replenish, collected = count, compensate = compensate, type = crateType } }, crateType);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Same grant rules as OpenFirstCrate, but the card choice differs. A large crate tries a
    /// random unfinished tier-2 Common; otherwise it takes the first tier-1 Common that is started
    /// but unfinished, and failing that a random untouched tier-1 Common.
    /// </summary>
    private bool OpenSecondCrate(List<BaseTuning> pool, eCrateType crateType)
    {
        BaseTuning card = null;

        if (crateType == eCrateType.large)
        {
            List<BaseTuning> unfinishedCards = new List<BaseTuning>();
            for (int i = 0; i < pool.Count; ++i)
            {
                if (pool[i].Rarity == eRarity.Common && pool[i].Tier == 2 && ProtectedPlayerPrefs.GetInt(pool[i].KeyID, 0) < pool[i].Pieces)
                {
                    unfinishedCards.Add(pool[i]);
                }
            }

            if (unfinishedCards.Count > 0) card = unfinishedCards[UnityEngine.Random.Range(0, unfinishedCards.Count)];
        }

        if (card == null)
        {
            for (int i = 0; i < pool.Count; ++i)
            {
                if (pool[i].Rarity == eRarity.Common && pool[i].Tier == 1 && ProtectedPlayerPrefs.GetInt(pool[i].KeyID, 0) > 0 && ProtectedPlayerPrefs.GetInt(pool[i].KeyID, 0) < pool[i].Pieces)
                {
                    card = pool[i];
                    break;
                }
            }
        }

        if (card == null)
        {
            List<BaseTuning> unstartedCards = new List<BaseTuning>();
            for (int i = 0; i < pool.Count; ++i)
            {
                if (pool[i].Rarity == eRarity.Common && pool[i].Tier == 1 && ProtectedPlayerPrefs.GetInt(pool[i].KeyID, 0) == 0)
                {
                    unstartedCards.Add(pool[i]);
                }
            }

            if (unstartedCards.Count > 0) card = unstartedCards[UnityEngine.Random.Range(0, unstartedCards.Count)];
        }

        if (card != null)
        {
            int count = ProtectedPlayerPrefs.GetInt(card.KeyID, 0);
            int replenish = 0;

            if (crateType == eCrateType.large)
            {
                replenish = card.Pieces;
            }
            else
            {
                replenish = count > 0 ? card.Pieces - count : card.Pieces / 2;
            }

            if (replenish == 0) replenish += 2;

            if (count < card.Pieces && (count + replenish) >= card.Pieces)
            {
                CheckAchievement(card);
            }

            count += replenish;
            int compensate = 0;
            if (count <= card.Pieces)
            {
                ProtectedPlayerPrefs.SetInt(card.KeyID, count);
            }
            else
            {
                compensate = count - card.Pieces;
                ProtectedPlayerPrefs.SetInt(card.KeyID, card.Pieces);
            }
            DropMoneyCrate(crateType);
            RefreshObjective(card.Type);
            CanvasManager.Instance.CreateCratePopupCanvas(new Lootinfo[] { new Lootinfo() { info = card, pieces = replenish, collected = count, compensate = compensate, type = crateType } }, crateType);

            return true;
        }

        return false;
    }

    /// <summary>
    /// Value of a paint tier: each card adds (rarity value + 1) × (1 + tier/10). Tier 5 with rarity
    /// values 0 and 3 gives 1.5 × 1 + 1.5 × 4 = 7.5.
    /// </summary>
    public float CardValueCalculatorPaint(int tierId)
    {
        float multiplyier = (1.0f + ((float)tierId / 10.0f));
        BaseTuning[] tuning = GetPaintsFromTier(tierId);
        float result = 0.0f;
        for(int i = 0; i < tuning.Length; ++i)
        {
            result += (multiplyier * ((int)tuning[i].Rarity + 1));
        }
        return result;
    }

    /// <summary>
    /// Same formula as CardValueCalculatorPaint over the drivers of the tier; Setup scales it by 50
    /// rather than 5000.
    /// </summary>
    public float CardValueCalculatorDrive(int tierId)
    {
        float multiplyier = (1.0f + ((float)tierId / 10.0f));
        BaseTuning[] tuning = GetDriversFromTier(tierId);
        float result = 0.0f;
        for (int i = 0; i < tuning.Length; ++i)
        {
            result += (multiplyier * ((int)tuning[i].Rarity + 1));
        }
        return result;
    }

    /// <summary>
    /// Looks up a fragment value by the rarity's integer value in the table from row 14 of the
    /// tuning sheet, so every rarity value must be below the table length.
    /// </summary>
    public int FragmentPieces(BaseTuning bt) {
        return CardPiecesToFragment[(int)bt.Rarity];
    }

    /// <summary>
    /// Crate types other than small, medium and large grant no currency.
    /// </summary>
    public void DropMoneyCrate(eCrateType type)
    {
        Profile pf = Profile.Instance;
        if (type == eCrateType.small)
        {
            pf.AddSc(SmallLootCrateBaseSC, true);
            pf.AddGold(SmallLootCrateBaseHC, true);
        }
        else if (type == eCrateType.medium)
        {
            pf.AddSc(MediumLootCrateBaseSC, true);
            pf.AddGold(MediumLootCrateBaseHC, true);
        }
        else if (type == eCrateType.large)
        {
            pf.AddSc(LargeLootCrateBaseSC, true);
            pf.AddGold(LargeLootCrateBaseHC, true);
        }
    }

    /// <summary>
    /// Core single-card grant used by the named and list variants; a non-positive amount returns
    /// null and changes nothing.
    /// </summary>
    public Lootinfo DropTuningCard(BaseTuning bt, int added, bool restore = false) {
        if (added <= 0) return null;
        int count = ProtectedPlayerPrefs.GetInt(bt.KeyID, 0);
        if (count < bt.Pieces && (count + added) >= bt.Pieces)
        {
            CheckAchievement(bt);
        }
        count += added;
        int compensate = 0;
        if (count <= bt.Pieces) {
            ProtectedPlayerPrefs.SetInt(bt.KeyID, count);
        }
        else {
            ProtectedPlayerPrefs.SetInt(bt.KeyID, bt.Pieces);
            // With restore set, the count is still capped, but no overflow is reported as
            // compensate.
            if (!restore)
            {
                compensate = count - bt.Pieces;
            }
        }
        RefreshObjective(bt.Type);
        // collected holds the uncapped total, matching the other drop paths.
        return new Lootinfo() { info = bt, pieces = added, collected = count, compensate = compensate, type = eCrateType.none };
    }

    /// <summary>
    /// Only sets flags on Objectives; evaluating them is left to that class.
    /// </summary>
    void RefreshObjective(eTuningType type) {
        if (type == eTuningType.Pilot) {
            Objectives.Instance.getedPilotPieces = true;
        }
        else if(type == eTuningType.Paint){
            Objectives.Instance.gettedPiantjobPieces = true;
        }
    }

    /// <summary>
    /// A pieces value of 0 means grant the card's full Pieces, which completes it from any starting
    /// count.
    /// </summary>
    public void DropTuningCardByname(int UID, bool driver, int pieces = 0) {
        BaseTuning bt = driver ? GetDriverByUID(UID) : GetPaintjobByUID(UID);
        if (pieces == 0) {
            pieces = bt.Pieces;
        }
        Lootinfo loot = DropTuningCard(bt, pieces);
        if (loot != null) {
            CanvasManager.Instance.CreateCratePopupCanvas(new Lootinfo[] { loot }, eCrateType.cardpack);
        }
    }
    /// <summary>
    /// Skips cards that are already complete, so nothing is added to the list for them; 0 pieces
    /// again means the full Pieces.
    /// </summary>
    public void DropTuningCardBynameToList(int UID, bool driver, List<Lootinfo> loots, int pieces = 0, bool restore = false) {
        BaseTuning bt = driver ? GetDriverByUID(UID) : GetPaintjobByUID(UID);
        int count = ProtectedPlayerPrefs.GetInt(bt.KeyID, 0);
        if (count < bt.Pieces)
        {
            if (pieces == 0)
            {
                pieces = bt.Pieces;
            }
            Lootinfo loot = DropTuningCard(bt, pieces, restore);
            if (loot != null)
            {
                loots.Add(loot);
            }
        }
    }

    /// <summary>
    /// Collects results for a combined popup instead of showing one per card.
    /// </summary>
    public void DropTuningCardToList(BaseTuning bt, int pieces , List<Lootinfo> loots) {
        Lootinfo loot = DropTuningCard(bt, pieces);
        if (loot != null) {
            loots.Add(loot);
        }
    }

    /// <summary>
    /// Takes the card itself instead of a UID and grants exactly the given pieces, showing a popup
    /// only when a grant was made.
    /// </summary>
    public void DropTuningCardByname(BaseTuning bt, int pieces) {
        Lootinfo loot = DropTuningCard(bt, pieces);
        if (loot != null)
        {
            CanvasManager.Instance.CreateCratePopupCanvas(new Lootinfo[] { loot }, eCrateType.cardpack);
        }
    }
    #endregion Drop

    #region General skills values
    /// <summary>
    /// Replaced by BuildCommonSetup as the price table length × 0.01, so it tracks SKILL_PRIZE.
    /// </summary>
    public static float MAX_GENERAL_SKILL = 0.06f;

    /// <summary>
    /// Fragment cost of the next skill level, indexed by level × 100; replaced by row 13 of the
    /// tuning sheet.
    /// </summary>
    public static int[] SKILL_PRIZE = new int[] { 10, 20, 40, 80, 160, 320 };
    #endregion General skills values

    #region Fragments
    /// <summary>
    /// Indexed by rarity integer value in FragmentPieces; replaced by row 14 of the tuning sheet.
    /// </summary>
    int[] CardPiecesToFragment = new int[] { 1, 2, 4, 10 };
    #endregion Fragments

    [Header("Editor Only")]
    [Space(8)]
    public int TestRuns = 1000;

}
