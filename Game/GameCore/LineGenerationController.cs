/*
 * Produces rows of field items for a grid game from size and bonus frequencies that are fixed in
 * the constructor. PreFillOrderedLists turns those frequencies into two roulette tables, one with
 * bonuses and one without, plus colour splits for middle and large shapes. Every random draw reads
 * these tables with a roll of 1..100 from UnityEngine.Random. GenerateInitialLines and
 * GenerateLine use a three-size generator that never repeats the previous item when all sizes are
 * enabled, and a shuffling generator that keeps its bonus column in place otherwise or when the
 * level sets UseOldGeneration. With field checking on, GenerateLine first compares the current
 * level grid against the expected shares and may return a line packed with the most
 * underrepresented type. The generators share a bonus spacing countdown, the last item drawn and
 * the previous line, so the order of calls across lines affects the output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Enums;
using GameCore.Tools;
using JetBrains.Annotations;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Generates lines of shapes for random position.
    /// </summary>
    public class LineGenerationController
    {
        // Describes how match variants and chances for FieldItems.
        private Dictionary<FieldItems, byte> allowedItems;
        /// <summary>
        /// Size and bonus types, each with its share of the summed frequencies and with bonus
        /// shares halved, sorted ascending by share; it stays null until PreFillOrderedLists runs.
        /// </summary>
        private List<TupleX<ItemType, float>> listOrderedWithBonus;
        /// <summary>
        /// Holds only Small, Middle and Large, each as a share of the three size frequencies alone,
        /// so these shares sum to 1 apart from float rounding; it is sorted ascending like the list
        /// above.
        /// </summary>
        private List<TupleX<ItemType, float>> listOrderedWithoutBonus;

        /// <summary>
        /// Colour split for Middle and Large as (item, percent) pairs whose percents add up to 100;
        /// PreFillOrderedLists adds a key only when that size's frequency is above zero.
        /// </summary>
        private Dictionary<ItemType, List<TupleX<FieldItems, byte>>> ColoredVariants;
        /// <summary>
        /// Item drawn most recently by GenerateLine3 or GenerateLine2; it is kept across calls, so
        /// GenerateLine3 also avoids repeating the last item of the previous line at the start of
        /// the next one.
        /// </summary>
        private ItemType gen3LastItem;
        /// <summary>
        /// Countdown shared by both generators: while it is above zero only sizes are drawn. It
        /// resets to BonusSpacing after each bonus or when a call passes bonusLimit 0, and drops by
        /// one per non-bonus item, across lines too. After a bonus, five non-bonus items therefore
        /// follow before another bonus can be drawn.
        /// </summary>
        private int gen3BonusSpace;
        private const int BonusSpacing = 5;
        /// <summary>
        /// Last line handed out; GenerateLine3 and the checked GenerateLine look up its BonusWall
        /// column to adjust the cell in that column of the new line.
        /// </summary>
        private List<FieldItems> prevLine;

        /// <summary>
        /// Creates new instance of LineGenerationController.
        /// </summary>
        public LineGenerationController(
            byte smallItemsFrequency, 
            byte middleItemsFrequency,
            byte middleItemsColorVariationPercent,
            byte largeItemsFrequency, 
            byte largeItemsColorVariationPercent,
            byte bonusExplosiveFrequency,
            byte bonusWallFrequency, 
            byte bonusAnyColorFrequency)
        {
            // These values are stored only here and the setters are private, so the caches that
            // GetAllowedItems and PreFillOrderedLists build from them never go out of date.
            this.SmallItemsFrequency = smallItemsFrequency;
            this.MiddleItemsFrequency = middleItemsFrequency;
            this.MiddleItemsColorVariationPercent = middleItemsColorVariationPercent;
            this.LargeItemsFrequency = largeItemsFrequency;
            this.LargeItemsColorVariationPercent = largeItemsColorVariationPercent;
            this.BonusWallFrequency = bonusWallFrequency;
            this.BonusExplosiveFrequency = bonusExplosiveFrequency;
            this.BonusAnyColorFrequency = bonusAnyColorFrequency;
        }



        /// <summary>
        /// Frequency of small shapes. Value 0 means simbol will never match.
        /// </summary>
        public byte SmallItemsFrequency { get; private set; }

        /// <summary>
        /// Frequency of colored middle shapes in percents. Value 0 means simbol will never match.
        /// </summary>
        public byte MiddleItemsFrequency { get; private set; }

        /// <summary>
        /// Describes percent match probability for colored middle items.
        /// Value is 0 to 100. Value of 0 means 100% chance to match item 1, 100 - item 2, 50 - 50 percents chance for each.
        /// Only two colors can be spawned.
        /// </summary>
        public byte MiddleItemsColorVariationPercent { get; private set; }


        /// <summary>
        /// Frequency of colored large shapes in percents. Value 0 means simbol will never match.
        /// </summary>
        public byte LargeItemsFrequency { get; private set; }

        /// <summary>
        /// Describes percent match probability for colored large items.
        /// Value is 0 to 100. Value of 0 means 100% chance to match item 1, 100 - item 2, 50 - 50 percents chance for each.
        /// Only two colors can be spawned.
        /// </summary>
        public byte LargeItemsColorVariationPercent { get; private set; }
        
        /// <summary>
        /// Frequency of single wall bonus item in percents.
        /// </summary>
        public byte BonusWallFrequency { get; private set; }

        /// <summary>
        /// Frequency of single explosive bonus item in percents.
        /// </summary>
        public byte BonusExplosiveFrequency { get; private set; }

        /// <summary>
        /// Frequency of single any color bonus item in percents.
        /// </summary>
        public byte BonusAnyColorFrequency { get; private set; }

        /// <summary>
        /// Returns dictionary with allowed items for match and their chances.
        /// </summary>
        public Dictionary<FieldItems, byte> GetAllowedItems()
        {
            // Built on the first call; later calls return the same dictionary instance.
            if (allowedItems != null)
            {
                return allowedItems;
            }
            // Capacity 6 is only a hint: eight entries are added when every frequency is nonzero
            // and both colour percents are below 100.
            allowedItems  = new Dictionary<FieldItems, byte>(6);
            if (SmallItemsFrequency > 0)
            {
                allowedItems.Add(FieldItems.XSmall, SmallItemsFrequency);
            }
            if (MiddleItemsFrequency > 0)
            {
                allowedItems.Add(FieldItems.SmallGreen, MiddleItemsFrequency);
                // A colour percent of 100 gives SmallRed a weight of 100 − 100 = 0 in
                // ColoredVariants, so it is left out here; below 100 both colours are listed, each
                // with the full size frequency.
                if (MiddleItemsColorVariationPercent < 100)
                {
                    allowedItems.Add(FieldItems.SmallRed, MiddleItemsFrequency);
                }
            }
            if (LargeItemsFrequency > 0)
            {
                allowedItems.Add(FieldItems.StandartViolet, LargeItemsFrequency);
                // As for middle items: a percent of 100 leaves StandartPurpure at weight 0 in
                // ColoredVariants, so only StandartViolet is listed.
                if (LargeItemsColorVariationPercent < 100)
                {
                    allowedItems.Add(FieldItems.StandartPurpure, LargeItemsFrequency);
                }
            }
            if (BonusWallFrequency > 0)
            {
                allowedItems.Add(FieldItems.BonusWall, BonusWallFrequency);
            }
            if (BonusExplosiveFrequency > 0)
            {
                allowedItems.Add(FieldItems.ExplosiveDark, BonusExplosiveFrequency);
            }
            if (BonusAnyColorFrequency > 0)
            {
                allowedItems.Add(FieldItems.BonusAnyColor, BonusAnyColorFrequency);
            }
            return allowedItems;
        }

        private FieldItems GetRandomItemIncludeBonus()
        {
            PreFillOrderedLists();
            var rnd = UnityEngine.Random.Range(1, 101);
            var index = 0f;
            foreach (var pair in listOrderedWithBonus)
            {
                index += (pair.Second*100f);
                if (rnd <= index)
                {
                    return ConvertItemTypeToFieldItems(pair.First);
                }
            }
            // If due to float miscalculation still end up here - to return smaller item.
            return FieldItems.XSmall;
        }

        /// <summary>
        /// Roulette draw over listOrderedWithBonus. The int overload of Random.Range excludes its
        /// upper bound, so the roll is 1..100. Each entry's share times 100 is added to a running
        /// total until that total reaches the roll. With running totals of 5, 25, 55 and 95, a roll
        /// of 60 picks the fourth entry, and rolls above the last total fall through to Small.
        /// </summary>
        private ItemType GetRandomItemIncludeBonusInt()
        {
            PreFillOrderedLists();
            var rnd = UnityEngine.Random.Range(1, 101);
            var index = 0f;
            foreach (var pair in listOrderedWithBonus)
            {
                index += (pair.Second*100f);
                if (rnd <= index)
                {
                    return pair.First;
                }
            }
            // If due to float miscalculation still end up here - to return smaller item.
            return ItemType.Small;
        }


        /// <summary>
        /// Middle and Large get a fresh random colour from GetColoredVariant on every call, so
        /// converting the same ItemType twice can give different items; Unknown throws.
        /// </summary>
        private FieldItems ConvertItemTypeToFieldItems(ItemType it)
        {
            switch (it)
            {
                case ItemType.Small:
                    return FieldItems.XSmall;
                case ItemType.Middle:
                case ItemType.Large:
                    return GetColoredVariant(it);
                case ItemType.BonusWall:
                    return FieldItems.BonusWall;
                case ItemType.BonusAnyColor:
                    return FieldItems.BonusAnyColor;
                case ItemType.BonusExplosive:
                    return FieldItems.ExplosiveDark;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Inverse of ConvertItemTypeToFieldItems that folds both colours of a size into one type;
        /// any other value, ActionBonus included, throws ArgumentOutOfRangeException, and
        /// IsProportionsCorrect does not catch it.
        /// </summary>
        private ItemType ConvertFieldItemsToItemType(FieldItems fi)
        {
            switch (fi)
            {
                case FieldItems.XSmall:
                    return ItemType.Small;
                case FieldItems.SmallRed:
                case FieldItems.SmallGreen:
                    return ItemType.Middle;
                case FieldItems.StandartViolet:
                case FieldItems.StandartPurpure:
                    return ItemType.Large;
                case FieldItems.ExplosiveDark:
                    return ItemType.BonusExplosive;
                case FieldItems.BonusWall:
                    return ItemType.BonusWall;
                case FieldItems.BonusAnyColor:
                    return ItemType.BonusAnyColor;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }
        
        private FieldItems GetRandomItemExcludeBonus()
        {
            PreFillOrderedLists();
            var rnd = UnityEngine.Random.Range(1, 101);
            var index = 0f;
            foreach (var pair in listOrderedWithoutBonus)
            {
                index += (pair.Second * 100f);
                if (rnd <= index)
                {
                    switch (pair.First)
                    {
                        case ItemType.Small:
                            return FieldItems.XSmall;
                        case ItemType.Middle:
                            return GetColoredVariant(ItemType.Middle);
                        case ItemType.Large:
                            return GetColoredVariant(ItemType.Large);
                        default:
                            throw new ArgumentOutOfRangeException();
                    }
                }
            }
            // If due to float miscalculation still end up here - to return smaller item.
            return FieldItems.XSmall;
        }

        /// <summary>
        /// Same roulette as GetRandomItemIncludeBonusInt, but over the three size shares only. With
        /// Small 40, Middle 30 and Large 20, the running totals are about 22.2, 55.6 and 100. If
        /// float rounding leaves the last total just under 100, a roll of 100 falls through to
        /// Small.
        /// </summary>
        private ItemType GetRandomItemExcludeBonusInt()
        {
            PreFillOrderedLists();
            var rnd = UnityEngine.Random.Range(1, 101);
            var index = 0f;
            foreach (var pair in listOrderedWithoutBonus)
            {
                index += (pair.Second * 100f);
                if (rnd <= index)
                {
                    return pair.First;
                }
            }
            // If due to float miscalculation still end up here - to return smaller item.
            return ItemType.Small;
        }

        /// <summary>
        /// Generates line according to LineGenerationController variables.
        /// </summary>
        /// <param name="lineSize">Length of line</param>
        /// <param name="bonusLimit">Limit of bonus items before exluding random generation of any bonus</param>
        /// <param name="chekField">check for errors in field while generation (null as result)</param>
        public List<FieldItems> GenerateLine(byte lineSize, byte bonusLimit, bool chekField)
        {
            // With chekField on, a proportion-corrected line is tried first. A null result means
            // either the grid holds too few items or no type is short by 2 or more, and control
            // then drops to the standard generator below.
            if (chekField)
            {
                var res = GenerateLineWithCorrections(lineSize, bonusLimit);
                if (res != null)
                {
                    if (prevLine != null)
                    {
                        // When the previous line had a wall, the cell in the same column of the
                        // corrected line is examined. An ActionBonus there becomes the wall if
                        // every cell is XSmall; otherwise it is swapped with a random other cell
                        // that is not ActionBonus.
                        var bi = prevLine.IndexOf(FieldItems.BonusWall);
                        if (bi > -1 && res[bi] == FieldItems.ActionBonus)
                        {
                            if (res.All(c => c == FieldItems.XSmall))
                            {
                                res[bi] = FieldItems.BonusWall;
                            }
                            else
                            {
                                var r = UnityEngine.Random.Range(0, lineSize);
                                while (r == bi || res[r] == FieldItems.ActionBonus)
                                {
                                    r = UnityEngine.Random.Range(0, lineSize);
                                }
                                var ii = res[bi];
                                res[bi] = res[r];
                                res[r] = ii;
                            }
                        }
                    }
                    // Recorded so that the next call compares against this line's wall column.
                    this.prevLine = res;
                    return res;
                }
            }

            // Reached when checking is off or no correction applied; the private overload both
            // builds the line and records it in prevLine.
            GlobalSettings.Input.SetLog("standart");
            return GenerateLine(lineSize, bonusLimit);
        }

        /// <summary>
        /// Generates several lines for initialisation field.
        /// </summary>
        /// <param name="lineSize">Length of line</param>
        /// <param name="bonusLimitPerLine">Limit of bonus items before exluding random generation of any bonus</param>
        public List<List<FieldItems>> GenerateInitialLines(byte lineSize, byte bonusLimitPerLine, byte initialLines)
        {
            // Builds the roulette tables up front. IsProportionsCorrect and
            // GenerateLineWithCorrections read listOrderedWithBonus without building it, so this
            // call or an earlier draw has to come first.
            PreFillOrderedLists();
            var result = new List<List<FieldItems>>(initialLines);
            // The three-size generator runs only when Small, Middle and Large all have a nonzero
            // frequency; the level's UseOldGeneration switch forces GenerateLine2 instead.
            var use3 = SmallItemsFrequency > 0 && MiddleItemsFrequency > 0 && LargeItemsFrequency > 0;
            if (GlobalSettings.LevelManager.CurrentLevel.Settings.UseOldGeneration)
            {
                use3 = false;
            }
            for (var i = 0; i < initialLines; i++)
            {
                if (use3)
                {
                    // Each line goes into prevLine before the next one is made, so each
                    // wall-column check sees the line generated just before it.
                    prevLine = GenerateLine3(lineSize, bonusLimitPerLine);
                }
                else
                {
                    prevLine = GenerateLine2(lineSize, bonusLimitPerLine);
                }
                result.Add(prevLine);
            }
            return result;
        }


        public List<FieldItems> GenerateLineWithCorrections(byte lineSize, byte bonusLimit)
        {
            // prop.Second holds per-type counts from the grid and prop.Third the total item count;
            // First is true only when the grid has too few items to judge, and that skips all
            // correction.
            var prop = IsProportionsCorrect();
            if (prop.First == false)
            {
                var ratios = prop.Second;
                var ratiosover = new List<KeyValuePair<ItemType, float>>(ratios.Count);
                foreach (var fiType in ratios)
                {
                    // The gap for a type is count − total × share; only negative gaps are kept,
                    // stored as positive deficits. Example: 20 items on the grid, a Large share of
                    // 0.3 and 2 Large present give 2 − 6 = −4, stored as 4.
                    var val = fiType.Value - prop.Third*listOrderedWithBonus.First(c => c.First == fiType.Key).Second;
                    if (val < 0) ratiosover.Add(new KeyValuePair<ItemType, float>(fiType.Key, val * -1));
                }
               
                if (ratiosover.Count > 0)
                {
                    // The largest deficit wins and is rounded half away from zero, so 1.5 becomes
                    // 2; a result under 2 forces nothing, and null is returned.
                    var fr = ratiosover.OrderByDescending(c => c.Value).First();
                    var amountCorr = Convert.ToInt32(Math.Round(fr.Value, MidpointRounding.AwayFromZero));
                    if (amountCorr >= 2)
                    {
                        // A missing bonus type adds exactly one bonus, whatever the deficit, plus
                        // lineSize − 1 items from the standard generator. Passing bonusLimit 0
                        // resets the spacing countdown, so the first BonusSpacing draws of that
                        // filler exclude bonuses.
                        if (fr.Key == ItemType.BonusAnyColor || fr.Key == ItemType.BonusExplosive ||
                            fr.Key == ItemType.BonusWall)
                        {

                            var result = new List<FieldItems>(lineSize);
                            result.Add(ConvertItemTypeToFieldItems(fr.Key));
                            result.AddRange(GenerateLine((byte) (lineSize - 1), 0));
                            // The forced bonus was added first, so shuffling moves it to a random
                            // column.
                            Utils.Shuffle(result);
                            ZDebug.IF(true, () =>
                            {
                                GlobalSettings.Input.SetLog("Bonus1 " + fr.Key.ToString().Substring(1, 3) + " ITEMS < Lineseize " + amountCorr + "  PLUS " +
                                                            result.Skip(amountCorr)
                                                                .Select(c => c.ToString().Substring(0, 1))
                                                                .Aggregate((current, next) => current + ", " + next));
                            }, null);

                            return result;
                        }
                        else
                        {
                            // A deficit larger than the line fills every cell with the missing
                            // type: a deficit of 9 on a 7-wide line gives 7 cells of that type,
                            // each Middle or Large cell coloured separately.
                            if (amountCorr > lineSize)
                            {
                                var res = new List<FieldItems>(lineSize);
                                for (var i = 0; i < lineSize; i++)
                                    res.Add(ConvertItemTypeToFieldItems(fr.Key));
                                Utils.Shuffle(res);
                                ZDebug.IF(true, () =>
                                {
                                    GlobalSettings.Input.SetLog(fr.Key.ToString().Substring(0, 4) + " " +
                                                                amountCorr);
                                }, null);
                                return res;
                            }
                            else
                            {
                                var str = string.Empty;
                                int bonusesadd = 0;
                                var result = new List<FieldItems>(lineSize);
                                // The first amountCorr cells are the missing type, and the rest
                                // are redrawn until they differ from it, so the line holds exactly
                                // amountCorr of that type. Example: a deficit of 4 on a width of 7
                                // gives four forced cells plus three others. A deficit equal to
                                // lineSize makes the whole line that type.
                                for (var i = 0; i < lineSize;)
                                {
                                    if (i < amountCorr)
                                    {
                                        result.Add(ConvertItemTypeToFieldItems(fr.Key));
                                    }
                                    else
                                    {
                                        ItemType newItem;
                                        do
                                        {
                                            // bonusesadd counts bonuses drawn so far in this line;
                                            // once it reaches bonusLimit only sizes are drawn, and
                                            // with bonusLimit 0 no bonus is drawn at all. The
                                            // shared spacing countdown is neither read nor changed
                                            // here.
                                            newItem = bonusesadd < bonusLimit
                                                ? GetRandomItemIncludeBonusInt()
                                                : GetRandomItemExcludeBonusInt();
                                        } while (newItem == fr.Key);
                                        // str only feeds the log message built below.
                                        ZDebug.IF(true, () => { str += newItem.ToString().Substring(0, 1) + ","; }, null);
                                        if (newItem == ItemType.BonusAnyColor || newItem == ItemType.BonusExplosive ||
                                            newItem == ItemType.BonusWall)
                                        {
                                            bonusesadd++;
                                        }
                                        result.Add(ConvertItemTypeToFieldItems(newItem));
                                    }

                                    i++;
                                }

                                ZDebug.IF(true, () =>
                                {
                                    GlobalSettings.Input.SetLog(fr.Key.ToString().Substring(0, 4) + " " + amountCorr
                                                                + " " + str);
                                }, null);
                                // The forced cells were added first, so shuffling spreads them
                                // over random columns.
                                Utils.Shuffle(result);
                                return result;
                            }
                        }
                    }
                }

            }
            // null tells GenerateLine to fall back to the standard generator.
            return null;
        }

        private bool IsItemBonus(FieldItems fi)
        {
            switch (fi)
            {
                case FieldItems.ExplosiveDark:
                case FieldItems.BonusWall:
                case FieldItems.BonusAnyColor:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Both generators use this to decide whether to restart the spacing countdown and record
        /// the bonus column.
        /// </summary>
        private bool IsItemBonus(ItemType fi)
        {
            switch (fi)
            {
                case ItemType.BonusExplosive:
                case ItemType.BonusWall:
                case ItemType.BonusAnyColor:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Counts the occupied cells of the current level grid by item type, walking
        /// level.GameLines rows and 7 columns. Every type in listOrderedWithBonus starts at 0, so
        /// absent types still report a count that can produce a deficit.
        /// </summary>
        private TupleX<bool, Dictionary<ItemType, float>, int> IsProportionsCorrect()
        {

            GameLevel level = GlobalSettings.LevelManager.CurrentLevel;
            int allItems = 0;
            Dictionary<ItemType, float> amount = listOrderedWithBonus.Select(c => c.First).ToDictionary(c => c, k => 0f);

            for (int i = 0; i < level.GameLines; i++)
            {
                for (int j = 0; j < 7; j++)
                {
                    if (level.GameGrid[i, j] != null)
                    {
                        allItems++;
                        var fi = ConvertFieldItemsToItemType(level.GameGrid[i, j].ItemType);
                        // A type found on the grid but missing from the list is added with its own
                        // count.
                        if (amount.ContainsKey(fi))
                        {
                            amount[fi]++;
                        }
                        else
                        {
                            amount[fi] = 1;
                        }
                    }
                }
            }

            int minItems;

            // Minimum item count before proportions are judged: 6 for a 3-line level and 12
            // otherwise. A 6-line level holding 11 items therefore returns true, and no correction
            // happens.
            switch (level.GameLines)
            {
                case 6:
                    minItems = 12; break;
                case 3:
                    minItems = 6; break;
                default:
                    minItems = 12; break;
            }
            if (allItems < minItems)
                return new TupleX<bool, Dictionary<ItemType, float>, int>(
                    true,
                    null,
                    0);
            // false here means the proportions should be checked, not that they are wrong; the
            // caller decides from the counts.
            return new TupleX<bool, Dictionary<ItemType, float>, int>(
                   false,
                amount,
                allItems);
        }

        /// <summary>
        /// Uses the same generator choice as GenerateInitialLines. GenerateLine3 stores prevLine
        /// itself, so only the GenerateLine2 branch assigns it here.
        /// </summary>
        private List<FieldItems> GenerateLine(byte lineSize, byte bonusLimit)
        {
            var use3 = SmallItemsFrequency > 0 && MiddleItemsFrequency > 0 && LargeItemsFrequency > 0;
            if (GlobalSettings.LevelManager.CurrentLevel.Settings.UseOldGeneration)
            {
                use3 = false;
            }
            if (use3)
            {
                return GenerateLine3(lineSize, bonusLimit);
            }
            prevLine = GenerateLine2(lineSize, bonusLimit);
            return prevLine;
        }

        private List<FieldItems> GenerateLine3(byte lineSize, byte bonusLimit)
        {
            // bonusLimit is tested only for 0, which resets the spacing so that the first
            // BonusSpacing items of this call exclude bonuses; any other value leaves the shared
            // countdown as it is.
            if (bonusLimit == 0)
            {
                gen3BonusSpace = BonusSpacing;
            }
            var tempResult = new List<FieldItems>(lineSize);
            var result = new List<ItemType>(lineSize);
            int bonusPos = -1;
            for (int i = 0; i < lineSize; i++)
            {
                ItemType item;
                // Redraws until the item differs from gen3LastItem, so no two consecutive items
                // match, including the first item of this line and the last item of the previous
                // one. The loop ends because all three sizes are enabled whenever this generator
                // runs.
                do
                {
                    if (gen3BonusSpace > 0)
                    {
                        item = GetRandomItemExcludeBonusInt();
                    }
                    else
                    {
                        item = GetRandomItemIncludeBonusInt();
                    }
                } while (item == gen3LastItem);
                // A bonus restarts the spacing countdown, and its column is remembered so the
                // swaps below leave it in place; if two bonuses fall in one line, only the later
                // column is protected.
                if (IsItemBonus(item))
                {
                    gen3BonusSpace = BonusSpacing;
                    bonusPos = i;
                }
                else
                {
                    gen3BonusSpace --;  
                }
                gen3LastItem = item;
                result.Add(item);
            }

            var prevWallIndex = -1;
            if (prevLine != null)
            {
               prevWallIndex = prevLine.IndexOf(FieldItems.BonusWall);
            }
            bool bw = prevWallIndex > -1;
            // One random swap of two columns, neither of them the bonus; these loops need lineSize
            // of at least 2, or 3 when a bonus was placed, to finish.
            var firstIndex = UnityEngine.Random.Range(0, lineSize);
            while (firstIndex == bonusPos)
            {
                firstIndex = UnityEngine.Random.Range(0, lineSize);
            }
            var secondIndex = UnityEngine.Random.Range(0, lineSize);
            while (secondIndex == firstIndex || secondIndex == bonusPos)
            {
                secondIndex = UnityEngine.Random.Range(0, lineSize);
            }
            
            var temp = result[firstIndex];
            result[firstIndex] = result[secondIndex];
            result[secondIndex] = temp;

            try
            {
                // If the column under the previous line's wall holds Small, it is swapped with a
                // column that is neither Small nor the bonus. For example, with the wall at column
                // 3, a Small at result[3] and a Large at result[5], result[3] can become Large.
                if (bw && result[prevWallIndex] == ItemType.Small)
                {
                    firstIndex = prevWallIndex;
                    while (secondIndex == firstIndex || secondIndex == bonusPos ||
                        result[secondIndex] == ItemType.Small)
                    {
                        secondIndex = UnityEngine.Random.Range(0, lineSize);
                    }
                    temp = result[firstIndex];
                    result[firstIndex] = result[secondIndex];
                    result[secondIndex] = temp;
                }

            }
            catch (Exception)
            {
            }

            // Colours for Middle and Large are chosen only here, at conversion, so the no-repeat
            // rule above compares sizes and not colours.
            for (int i = 0; i < result.Count; i++)
            {
                tempResult.Add(ConvertItemTypeToFieldItems(result[i]));
            }
            prevLine = tempResult;
            return tempResult;
        }

        /// <summary>
        /// Draws item by item under the same shared spacing countdown as GenerateLine3, but without
        /// the no-repeat check; it then shuffles the line and puts the bonus back in its drawn
        /// column.
        /// </summary>
        private List<FieldItems> GenerateLine2(byte lineSize, byte bonusLimit)
        {
            if (bonusLimit == 0)
            {
                gen3BonusSpace = BonusSpacing;
            }
            var result = new List<FieldItems>(lineSize);


            ItemType item;
            // ActionBonus marks that no bonus was drawn; ConvertItemTypeToFieldItems never returns
            // it.
            FieldItems bonusItem = FieldItems.ActionBonus;
            int bonusPos = -1;
            for (int i = 0; i < lineSize; i++)
            {
                if (gen3BonusSpace > 0)
                {
                    item = GetRandomItemExcludeBonusInt();
                }
                else
                {
                    item = GetRandomItemIncludeBonusInt();
                }
                
                if (IsItemBonus(item))
                {
                    gen3BonusSpace = BonusSpacing;
                    bonusItem = ConvertItemTypeToFieldItems(item);
                    bonusPos = i;
                }
                else
                    gen3BonusSpace--;
                // Written so that a later GenerateLine3 call avoids repeating this item.
                gen3LastItem = item;

                
                result.Add(ConvertItemTypeToFieldItems(item));
            }

            // The shuffle moves every cell, the bonus included, so its column is restored below.
            Utils.Shuffle(result);

            // Restore bonus item position
            if (bonusItem != FieldItems.ActionBonus)
            {
                // Finds the first cell holding the bonus item and swaps it back to bonusPos.
                // Example: a bonus drawn at column 2 lands at column 5 after the shuffle;
                // result[5] takes result[2], and result[2] gets the bonus. Only the last bonus
                // drawn is restored.
                var bonusIndex = 0;
                foreach (var fi in result)
                {
                    if (fi == bonusItem)
                        break;
                    bonusIndex++;
                }
                if (bonusIndex != bonusPos)
                {
                    result[bonusIndex] = result[bonusPos];
                    result[bonusPos] = bonusItem;
                }
            }
            return result;
        }

        private enum ItemType
        {
            Unknown = 0,
            Small = 1,
            Middle = 2,
            Large = 3,
            BonusWall = 4,
            BonusAnyColor = 5,
            BonusExplosive = 6,
        }


        /// <summary>
        /// Picks a colour by percent roulette. A Middle colour percent of 30 gives SmallRed 70 and
        /// SmallGreen 30, so rolls 1..70 yield SmallRed and rolls 71..100 yield SmallGreen; a
        /// percent of 0 makes SmallGreen unreachable. A size with frequency 0 has no entry and
        /// would throw, but the draws never return such a size.
        /// </summary>
        private FieldItems GetColoredVariant(ItemType it)
        {
            List<TupleX<FieldItems, byte>> list;
            switch (it)
            {
                case ItemType.Middle:
                case ItemType.Large:
                    list = ColoredVariants[it];
                    break;
                default:
                    throw new ArgumentOutOfRangeException("it", it, null);
            }
            var rnd = UnityEngine.Random.Range(1, 101);
            var index = 0f;
            foreach (var pair in list)
            {
                index += pair.Second;
                if (rnd <= index)
                {
                    return pair.First;
                }
            }
            return list[0].First;
        }

        /// <summary>
        /// Sort items by chance and fills ColoredVariants.
        /// </summary>
        private void PreFillOrderedLists()
        {
            // Runs its body once: after the first call both lists exist and it returns
            // immediately.
            if (listOrderedWithBonus != null || listOrderedWithoutBonus != null)
            {
                return;
            }
            // Adding the byte frequencies yields int sums, so the totals cannot wrap at 255; each
            // share is a frequency divided by its total in float.
            var total = SmallItemsFrequency + MiddleItemsFrequency + LargeItemsFrequency +
                BonusWallFrequency + BonusAnyColorFrequency + BonusExplosiveFrequency;
            var totalWitoutBonus = SmallItemsFrequency + MiddleItemsFrequency + LargeItemsFrequency;
            ColoredVariants = new Dictionary<ItemType, List<TupleX<FieldItems, byte>>>(2);
            var withBonus = new List<TupleX<ItemType, float>>(7);
            var withoutBonus = new List<TupleX<ItemType, float>>(3);
            if (SmallItemsFrequency > 0)
            {
                withBonus.Add(new TupleX<ItemType, float>(ItemType.Small, (float)SmallItemsFrequency / (float)total));
                withoutBonus.Add(new TupleX<ItemType, float>(ItemType.Small, (float)SmallItemsFrequency / (float)totalWitoutBonus));
            }
            if (MiddleItemsFrequency > 0)
            {
                withBonus.Add(new TupleX<ItemType, float>(ItemType.Middle, (float)MiddleItemsFrequency / (float)total));
                withoutBonus.Add(new TupleX<ItemType, float>(ItemType.Middle, (float)MiddleItemsFrequency / (float)totalWitoutBonus));
                var cols = new List<TupleX<FieldItems, byte>>(2);
                cols.Add(new TupleX<FieldItems, byte>(FieldItems.SmallRed, (byte)(100 - MiddleItemsColorVariationPercent)));
                cols.Add(new TupleX<FieldItems, byte>(FieldItems.SmallGreen, MiddleItemsColorVariationPercent));
                ColoredVariants.Add(ItemType.Middle, cols);
            }
            if (LargeItemsFrequency > 0)
            {
                withBonus.Add(new TupleX<ItemType, float>(ItemType.Large, (float)LargeItemsFrequency / (float)total));
                withoutBonus.Add(new TupleX<ItemType, float>(ItemType.Large, (float)LargeItemsFrequency / (float)totalWitoutBonus));
                var cols = new List<TupleX<FieldItems, byte>>(2);
                // Mirrors the Middle split: StandartPurpure gets 100 − percent and StandartViolet
                // gets the percent.
                cols.Add(new TupleX<FieldItems, byte>(FieldItems.StandartPurpure, (byte)(100 - LargeItemsColorVariationPercent)));
                cols.Add(new TupleX<FieldItems, byte>(FieldItems.StandartViolet, LargeItemsColorVariationPercent));
                ColoredVariants.Add(ItemType.Large, cols);
            }
            if (BonusWallFrequency > 0)
            {
                // Bonus shares are halved, so any nonzero bonus frequency makes the with-bonus
                // shares sum below 1. Small 40, Middle 30, Large 20 and wall 10 give 0.40, 0.30,
                // 0.20 and 0.05, which leaves rolls 96..100 to the Small fallback.
                withBonus.Add(new TupleX<ItemType, float>(ItemType.BonusWall, (float)BonusWallFrequency / 2f / (float)total));
            }
            if (BonusExplosiveFrequency > 0)
            {
                withBonus.Add(new TupleX<ItemType, float>(ItemType.BonusExplosive, (float)BonusExplosiveFrequency / 2f / (float)total));
            }
            if (BonusAnyColorFrequency > 0)
            {
                withBonus.Add(new TupleX<ItemType, float>(ItemType.BonusAnyColor, (float)BonusAnyColorFrequency / 2f / (float)total));
            }


            // Ascending order changes only which roll numbers map to which type, not the odds; the
            // rarest type takes the lowest rolls.
            listOrderedWithBonus = withBonus.OrderBy(c => c.Second).ToList();
            listOrderedWithoutBonus = withoutBonus.OrderBy(c => c.Second).ToList();
        }
    }
}
