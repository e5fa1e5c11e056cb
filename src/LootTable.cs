/*
 * Builds weighted tables of tuning cards and picks card drops. Most constructors store a running
 * total in CumulativeProbability for each Table entry, so entry i spans the totals from the
 * previous sum up to its own. The pilot constructor instead draws DroppedItem directly from a list
 * in which each card repeats according to its weight. DropItemFromCrate grants the crate type's
 * base soft and hard currency from TuningManager to Profile.
 */
using UnityEngine;
using System.Collections.Generic;

public class LootTable
{
    /// <summary>
    /// Sum of every weight added to Table; it matches the last CumulativeProbability value, or
    /// stays 0 while Table is empty.
    /// </summary>
    private int maxProbability;
    private eCrateType type;
    public List<BaseTuning> Table = new List<BaseTuning>();
    // The running total for each Table entry, kept here since cards are shared between tables.
    public List<int> CumulativeProbability = new List<int>();
    public BaseTuning DroppedItem;
    /// <summary>
    /// Set only by DropItemFromCrate, so both stay 0 until it runs.
    /// </summary>
    public int SC = 0, HC = 0;

    /// <summary>
    /// A card is added once for each entry in rarities that equals its rarity, so a repeated rarity
    /// adds it twice. Each entry's running total of (int)Chance goes to CumulativeProbability: chances
    /// 10 and 30 give 10 and 40, and maxProbability ends as the total.
    /// </summary>
    public LootTable(eRarity[] rarities, List<List<BaseTuning>> pools, eCrateType type)
    {
        this.type = type;
        foreach (var pool in pools)
        {
            foreach (var card in pool)
            {
                for (int i = 0; i < rarities.Length; i++)
                {
                    if (card.Rarity == rarities[i])
                    {
                        maxProbability += (int) card.Chance;
                        Table.Add(card);
                        CumulativeProbability.Add(maxProbability);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Single-pool form of the constructor above, with the same rarity matching and running totals.
    /// </summary>
    public LootTable(eRarity[] rarities, List<BaseTuning> pool, eCrateType type)
    {
        this.type = type;
        foreach (var card in pool)
        {
            for (int i = 0; i < rarities.Length; i++)
            {
                if (card.Rarity == rarities[i])
                {
                    maxProbability += (int)card.Chance;
                    Table.Add(card);
                    CumulativeProbability.Add(maxProbability);
                }
            }
        }
    }

    /// <summary>
    /// Picks one rarity with RandomRarity, adds copies of each card of that rarity to poolWithLuck,
    /// and draws DroppedItem uniformly from that list, so the number of copies acts as a weight.
    /// </summary>
    public LootTable(eRarity maxRarity, List<BaseTuning> pool, eCrateType type, bool pilot)
    {
        this.type = type;

        var rarity = RandomRarity(type, pilot);

        // Card tiers that count toward tierMatcheWeight: 1 to 4 by default, 4 to 7 for medium and
        // 7 to 10 for large, with both bounds inclusive.
        int tierMinLimit = 1;
        int tierMaxLimit = 4;
        switch (type)
        {
            case eCrateType.medium:
                {
                    tierMinLimit = 4;
                    tierMaxLimit = 7;
                }
                break;
            case eCrateType.large:
                {
                    tierMinLimit = 7;
                    tierMaxLimit = 10;
                }
                break;
        }

        List<BaseTuning> poolWithLuck = new List<BaseTuning>();

        foreach (var card in pool)
        {
            if (card.Rarity == rarity)
            {       
                // An unlocked card gets 1 copy. A locked card gets 1 + unlockedWeight, plus either
                // hasPieceWeight scaled by the share of pieces owned (truncated) or 1 if none are
                // owned, plus tierMatcheWeight when its tier is in range. With unlockedWeight 2,
                // hasPieceWeight 10, 3 of 6 pieces and a tier weight of 4, the card gets 1+2+5+4 =
                // 12 copies.
                int cardInPool = 1;

                cardInPool += TuningManager.Instance.ItemUnlocked(card) ? 0 : TuningManager.Instance.unlockedWeight;

                if (!TuningManager.Instance.ItemUnlocked(card))
                {
                    float ownedPieces = TuningManager.Instance.ItemPieces(card);
                    cardInPool += ownedPieces > 0f && !TuningManager.Instance.ItemUnlocked(card) ? (int)((TuningManager.Instance.hasPieceWeight) * (ownedPieces / card.Pieces)) : 1;
                    cardInPool += (card.Tier >= tierMinLimit && card.Tier <= tierMaxLimit) ? TuningManager.Instance.tierMatcheWeight : 0;
                }

                for (int i = 0; i < cardInPool; i++)
                {
                    poolWithLuck.Add(card);
                }
            }
        }

        // The pool needs at least one card of the drawn rarity; otherwise Range(0,0) returns 0 and
        // indexing the empty list throws.
        int ran = Random.Range(0, poolWithLuck.Count);
        DroppedItem = poolWithLuck[ran];
    }

    /// <summary>
    /// Counts the cards at or below maxRarity for each rarity index, 0 to 3, and adds each card's
    /// rarityWeight to allWeight.
    /// </summary>
    public LootTable(eRarity maxRarity, List<BaseTuning> pool, eCrateType type)
    {
        this.type = type;

        float[] rarityWeight = { 23f, 19f, 15f, 11f };

        float[] rarityCount = new float[4];
        float[] rarityProbability = { 11f, 15f, 19f, 23f };

        float allWeight = 0;
        for (int cardCount = 0; cardCount < pool.Count; cardCount++)
        {
            if (pool[cardCount].Rarity <= maxRarity)
            {
                int rarityIndex = (int)pool[cardCount].Rarity;
                rarityCount[rarityIndex]++;
                allWeight += rarityWeight[rarityIndex];
            }
        }
        
        // Each count divided by allWeight and then multiplied back by allWeight gives that count
        // again, so every recomputed entry is another rarity's count over this rarity's count,
        // times 100. For a large crate with 4 cards of rarity 0 and 2 of rarity 2,
        // rarityProbability[2] = 4/2*100 = 200.
        if (type == eCrateType.large && rarityCount[2] > 0 && rarityCount[3] > 0)
        {
            float commonWeightCount = rarityCount[0];
            float commonWeightFrequency = commonWeightCount / allWeight;
            float rareWeightCount = rarityCount[2];
            float rareWeightFrequency = rareWeightCount / allWeight;

            float uncommonWeightCount = rarityCount[1];
            float uncommonWeightFrequency = uncommonWeightCount / allWeight;
            float epicWeightCount = rarityCount[3];
            float epicWeightFrequency = epicWeightCount / allWeight;

            rarityProbability[2] = ((allWeight * commonWeightFrequency) / rarityCount[2]) * 100;
            rarityProbability[3] = ((allWeight * uncommonWeightFrequency) / rarityCount[3]) * 100;
            rarityProbability[1] = ((allWeight * rareWeightFrequency) / rarityCount[1]) * 100;
            rarityProbability[0] = ((allWeight * epicWeightFrequency) / rarityCount[0]) * 100;

            for (int cardCount = 0; cardCount < pool.Count; cardCount++)
            {             
                if (pool[cardCount].Rarity <= maxRarity)
                {
                    // Each card adds its rarity's value, truncated to int, so all cards of one
                    // rarity get equal spans.
                    maxProbability += (int)rarityProbability[(int)pool[cardCount].Rarity];
                    Table.Add(pool[cardCount]);
                    CumulativeProbability.Add(maxProbability);
                }
            }
        }        
        else if (type == eCrateType.medium && rarityCount[2] > 0)
        {
            float rareWeightCount = rarityCount[2];           
            float commonWeightCount = rarityCount[0];
            float commonWeightFrequency = commonWeightCount / allWeight;          
            float uncommonWeightCount = rarityCount[1];
            float uncommonWeightFrequency = uncommonWeightCount / allWeight;
            float rareWeightProbability = rareWeightCount / allWeight;


            rarityProbability[0] = ((allWeight * rareWeightProbability) / rarityCount[0]) * 100;
            rarityProbability[2] = ((allWeight * uncommonWeightFrequency) / rarityCount[2]) * 100;
            rarityProbability[1] = ((allWeight * commonWeightFrequency) / rarityCount[1]) * 100;

            for (int cardCount = 0; cardCount < pool.Count; cardCount++)
            {                
                if (pool[cardCount].Rarity <= maxRarity)
                {
                    maxProbability += (int)rarityProbability[(int)pool[cardCount].Rarity];
                    Table.Add(pool[cardCount]);
                    CumulativeProbability.Add(maxProbability);
                }
            }
        }
        else //no specific rare/epic
        {         
            // In all other cases, each card's own Chance, truncated to int, sets its span, as in
            // the rarity-list constructors.
            for (int cardCount = 0; cardCount < pool.Count; cardCount++)
            {
                if (pool[cardCount].Rarity <= maxRarity)
                {
                    maxProbability += (int)pool[cardCount].Chance;
                    Table.Add(pool[cardCount]);
                    CumulativeProbability.Add(maxProbability);
                }               
            }
        }  
    }

    /// <summary>
    /// Makes a single DropTuningCard call with Uncommon for the given crate type.
    /// </summary>
    public static void TestDrop(eCrateType type)
    {
        for (int i = 0; i < 1; i++)
        {
            TuningManager.Instance.DropTuningCard(eRarity.Uncommon, type);
        }
    }

    /// <summary>
    /// Fills a list with each rarity repeated by its weight and picks one entry uniformly. With
    /// pilot, the counts come from cardTypeChancesByCrateType for the crate. Otherwise small gives
    /// only Common, medium gives Common 1 in 3 and large gives Common 1 in 4, with Uncommon for the
    /// rest. Other types without pilot leave the list empty, and the final pick throws.
    /// </summary>
    private eRarity RandomRarity(eCrateType type, bool pilot)
    {
        List<eRarity> dropMask = new List<eRarity>();

        var cardTypeChance = TuningManager.Instance.cardTypeChancesByCrateType[(int)type];

        if (pilot)
        {
            for (int i = 0; i < cardTypeChance.commonChance; i++)
            {
                dropMask.Add(eRarity.Common);
            }
            for (int i = 0; i < cardTypeChance.uncommonChance; i++)
            {
                dropMask.Add(eRarity.Uncommon);
            }
            for (int i = 0; i < cardTypeChance.rareChance; i++)
            {
                dropMask.Add(eRarity.Rare);
            }
            for (int i = 0; i < cardTypeChance.epicChance; i++)
            {
                dropMask.Add(eRarity.Epic);
            }
        }
        else     
            switch (type)
            {
                case eCrateType.small:
                    {
                        dropMask.Add(eRarity.Common);                     
                    }
                    break;
                case eCrateType.medium:
                    {
                        dropMask.Add(eRarity.Common);                      
                        dropMask.Add(eRarity.Uncommon);                     
                        dropMask.Add(eRarity.Uncommon);
                    }
                    break;
                case eCrateType.large:
                    {
                        dropMask.Add(eRarity.Common);                     
                        dropMask.Add(eRarity.Uncommon);                     
                        dropMask.Add(eRarity.Uncommon);
                        dropMask.Add(eRarity.Uncommon);
                    }
                    break;
            }
        return dropMask[Random.Range(0, dropMask.Count)];
    }

    /// <summary>
    /// When instance is given, it replaces TuningManager.Instance as the source of the base
    /// amounts. HC goes to AddGold and SC to AddSc, both called with true. Crate types other than
    /// small, medium and large leave SC and HC unchanged.
    /// </summary>
    public void DropItemFromCrate(TuningManager instance = null)
    {
        //here SC and HC add
        switch (type)
        {
            case eCrateType.small:
                {
                    SC = (instance != null ? instance : TuningManager.Instance).SmallLootCrateBaseSC;
                    HC = (instance != null ? instance : TuningManager.Instance).SmallLootCrateBaseHC;
                }
                break;
            case eCrateType.medium:
                {
                    SC = (instance != null ? instance : TuningManager.Instance).MediumLootCrateBaseSC;
                    HC = (instance != null ? instance : TuningManager.Instance).MediumLootCrateBaseHC;
                }
                break;
            case eCrateType.large:
                {
                    SC = (instance != null ? instance : TuningManager.Instance).LargeLootCrateBaseSC;
                    HC = (instance != null ? instance : TuningManager.Instance).LargeLootCrateBaseHC;
                }
                break;
        }

        Profile.Instance.AddGold(HC, true);
        Profile.Instance.AddSc(SC, true);
    }
}
