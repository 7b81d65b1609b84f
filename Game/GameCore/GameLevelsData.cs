/*
 * Supplies the game's level catalogue for three modes: adventure, puzzle and tutorial. Each mode
 * is a lazy sequence of GameLevelWrapper objects that hold factory delegates, and the delegates
 * build GameLevelSettings only when invoked. Adventure levels read one row of the byte table
 * LevelMatrix and turn its spawn weights, timeouts and ability locks into constructor arguments.
 * Puzzles and tutorials write hand-listed FieldItem cells into GameGridProto, and tutorials plus a
 * few scripted levels build TutorialScriptString from the command and format constants at the top.
 * Availability lists combine the fixed counts with progress and stars from GameSettings and the
 * free-version limit from GlobalSettings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore.Enums;
using GameCore.Tools;

namespace GameCore
{
    /// <summary>
    /// Левелы игры
    /// </summary>
    public class GameLevelsData : ILevelsDataProvider
    {
        #region Formats

        /// <summary>
        /// Five placeholders, all wrapped in single quotes. The first is an image key, either a
        /// literal string such as Finger or an enum value, which AppendFormat writes out by its
        /// member name. The other four are numbers that are copied into the script exactly as the
        /// callers give them.
        /// </summary>
        private const string fmtMonsterImage = "I0'{0};{1};{2};{3};{4}'";
        /// <summary>
        /// Two numeric placeholders. The super-food, soda and pepper tutorials use it, always
        /// before the player's first scripted action.
        /// </summary>
        private const string fmtPutBonus = "S0'{0};{1}'";
        /// <summary>
        /// Same two-number layout as fmtPutBonus but with a different token prefix. Only the
        /// infected-creatures tutorial emits it, four times in two pairs.
        /// </summary>
        private const string fmtPutIllItem = "Z0'{0};{1}'";
        /// <summary>
        /// Wraps one localized message in single quotes. The text comes from
        /// Localisation.GetTutorialTexts and is inserted verbatim, with no escaping.
        /// </summary>
        private const string fmtShowTutorialMessage = "M'{0}'";
        /// <summary>
        /// The same as fmtShowTutorialMessage but followed by the exact text of cHideAllImages.
        /// Images appended just before it are therefore hidden straight after the message token,
        /// which is why callers append the images first and this format second.
        /// </summary>
        private const string fmtShowTutorialMessageWithImages = "M'{0}'A0'HideAll' ";

        #endregion

        #region Commands

        /// <summary>
        /// Differs from cInitSimple only by the extra R1 token between the hide and W1. The last
        /// five tutorials and the two scripted levels (the fourth adventure level and the first
        /// puzzle) start with it. The first five tutorials start with cInitSimple.
        /// </summary>
        private const string cInit = "A0'HideAll' R1W1";
        private const string cInitSimple = "A0'HideAll' W1";
        /// <summary>
        /// The trailing space belongs to the token text. fmtShowTutorialMessageWithImages ends with
        /// this identical text.
        /// </summary>
        private const string cHideAllImages = "A0'HideAll' ";
        private const string cMoveRightNormal = "R1";
        private const string cMoveRightNormal2 = "R2";
        private const string cMoveRightNormal3 = "R3";
        /// <summary>
        /// Holds the same text, R1, as cMoveRightNormal. cMoveLeftQuick likewise equals
        /// cMoveLeftNormal, so swapping the quick and normal constants changes no script.
        /// </summary>
        private const string cMoveRightQuick = "R1";
        private const string cMoveLeftNormal = "L1";
        private const string cMoveLeftNormal2 = "L2";
        private const string cMoveLeftNormal3 = "L3";
        private const string cMoveLeftNormal4 = "L4";
        private const string cMoveLeftNormal5 = "L5";
        private const string cMoveLeftQuick = "L1";
        /// <summary>
        /// The F1 token. Both grab macros below put it after each of their two moves.
        /// </summary>
        private const string cAction = "F1";
        /// <summary>
        /// Concatenated at compile time into L1F1R1F1: left move, action, right move, action. The
        /// any-colour tutorial appends it twice in a row.
        /// </summary>
        private const string cGrabFromLeftAndReturn = cMoveLeftNormal + cAction + cMoveRightNormal + cAction;
        /// <summary>
        /// Expands to R1F1L1F1. The basics and dark-explosive tutorials append it twice in a row,
        /// and the chain tutorial appends it once.
        /// </summary>
        private const string cGrabFromRightAndReturn = cMoveRightNormal + cAction + cMoveLeftNormal + cAction;

        #endregion

        /// <summary>
        /// One pre-placed grid cell with 1-based Row and Column. Every writer in this class maps it
        /// to GameGridProto[Column - 1, 7 - Row].
        /// </summary>
        private struct FieldItem
        {
            /// <summary>
            /// 1-based and stored at the second index 7 - Row, so Row 1 lands at index 6 and Row 6
            /// at index 1. A Row above 7 gives a negative index.
            /// </summary>
            public int Row;
            /// <summary>
            /// 1-based and stored at the first index Column - 1, so Column 1 lands at index 0. A
            /// Column of 0 gives index -1.
            /// </summary>
            public int Column;
            public FieldItems Item;

            public FieldItem(int row, int column, FieldItems item)
            {
                Row = row;
                Column = column;
                Item = item;
            }
        }

        #region Level matrix

        /// <summary>
        /// Each member's integer value is its column index in LevelMatrix. Numbering starts at 1
        /// because column 0 holds the level number, which GetBasicSettings never reads. Members
        /// must keep the order of the table columns, because inserting one would shift every later
        /// column lookup.
        /// </summary>
        private enum LevelMatrixField : int
        {
            MaxPoints = 1,
            InitialRows,
            BonusTimeout,
            Gamelines,
            SmallSizeChance,
            MiddleSizeChance,
            MiddleSizeColorVariationChance,
            LargeSizeChance,
            LargeSizeColorVariationChance,
            ItemBonusWallChance,
            ItemBonusDarkExplosiveChance,
            ItemBonusAnyColorChance,
            /// <summary>
            /// Column 13 holds twice the drop interval as a whole byte. GetBasicSettings divides it
            /// by 2f, so 40 becomes 20 and 25 would become 12.5.
            /// </summary>
            DropIntervalX2,
            /// <summary>
            /// Column 14. It is the infected-item weight and is also one of the seven terms of
            /// sumX2 in GetBasicSettings.
            /// </summary>
            IlltemChance,
            /// <summary>
            /// Columns 15 to 17 are lock flags. A 0 adds the matching BonusType to the level's
            /// ability list and any other value leaves it out.
            /// </summary>
            ActionBonusApple,
            ActionBonusPepper,
            ActionBonusSoda,
        }

        /// <summary>
        /// 27 rows of 18 bytes each, one row per adventure level. Row index r holds level number r
        /// + 1 in column 0, and GetBasicSettings takes the row index, so row 0 is level 1. As
        /// bytes, every entry is limited to 0 to 255.
        /// </summary>
        private static byte[,] LevelMatrix = new byte[,]
        {
            //            #0 - level number
            //            #1 - maxPoints
            //            #2 - intial height
            //            #3 - bonus timeout
            //            #4 - gamelines
            //            #5 - spawn rate small >= 
            //            #6 - spawn rate middle >=
            //            #7 - middle color var >=
            //            #8 - spawn rate large, >=
            //            #9 - large color var
            //            #10 - item bonus wall
            //            #11 - item bonus dark explosive
            //            #12 - item bonus anycolor
            //            #13 - drop interval x2
            //            #14 - illitem chance
            //            #15 - ActionBonus_Apple (unlocks)
            //            #16 - ActionBonus_Pepper (unlocks)
            //            #17 - ActionBonus_Soda (unlocks)
            {
                1,
                25,
                3,
                0,
                6,
                7,
                8,
                100,
                7,
                100,
                0,
                0,
                0,
                40,
                0,
                0,
                0,
                0
            },
            {
                2,
                30,
                3,
                0,
                6,
                7,
                8,
                100,
                7,
                100,
                0,
                0,
                0,
                38,
                0,
                0,
                0,
                0
            },
            {
                3,
                35,
                3,
                0,
                6,
                7,
                8,
                100,
                7,
                100,
                0,
                0,
                0,
                36,
                0,
                0,
                0,
                0
            },
            {
                4,
                40,
                3,
                0,
                6,
                7,
                8,
                79,
                7,
                81,
                0,
                0,
                0,
                36,
                0,
                0,
                0,
                0
            },

            {
                5,
                70,
                3,
                0,
                6,
                0,
                3,
                70,
                7,
                70,
                0,
                0,
                0,
                28,
                0,
                0,
                0,
                0
            },
            {
                6,
                50,
                5,
                0,
                3,
                7,
                8,
                100,
                7,
                100,
                0,
                0,
                0,
                28,
                0,
                0,
                0,
                0
            },

            {
                7,
                55,
                4,
                0,
                6,
                7,
                8,
                62,
                7,
                62,
                0,
                2,
                0,
                32,
                0,
                0,
                0,
                0
            },
            {
                8,
                65,
                4,
                0,
                6,
                2,
                1,
                51,
                24,
                51,
                0,
                9,
                0,
                30,
                0,
                0,
                0,
                0
            },
            {
                9,
                65,
                4,
                0,
                6,
                7,
                8,
                51,
                7,
                48,
                0,
                2,
                0,
                35,
                0,
                0,
                0,
                0
            },

            {
                10,
                65,
                4,
                35,
                6,
                7,
                8,
                57,
                7,
                43,
                0,
                2,
                0,
                26,
                0,
                1,
                0,
                0
            },
            {
                11,
                65,
                4,
                35,
                6,
                7,
                8,
                49,
                7,
                52,
                0,
                2,
                0,
                24,
                0,
                1,
                0,
                0
            },
            {
                12,
                50,
                5,
                35,
                3,
                7,
                8,
                51,
                7,
                53,
                0,
                0,
                0,
                20,
                0,
                1,
                0,
                0
            },

            {
                13,
                60,
                4,
                35,
                6,
                7,
                8,
                52,
                7,
                44,
                0,
                2,
                0,
                28,
                2,
                1,
                0,
                0
            },
            {
                14,
                70,
                4,
                35,
                6,
                7,
                8,
                55,
                7,
                53,
                0,
                2,
                0,
                26,
                2,
                1,
                0,
                0
            },
            {
                15,
                70,
                5,
                35,
                6,
                7,
                8,
                48,
                7,
                48,
                0,
                2,
                0,
                28,
                3,
                1,
                0,
                0
            },

            {
                16,
                65,
                4,
                40,
                6,
                7,
                8,
                50,
                7,
                50,
                0,
                0,
                2,
                24,
                0,
                1,
                0,
                0
            },
            {
                17,
                70,
                4,
                40,
                6,
                7,
                8,
                48,
                7,
                49,
                0,
                0,
                5,
                22,
                2,
                1,
                0,
                0
            },

            {
                18,
                100,
                4,
                30,
                6,
                7,
                8,
                58,
                7,
                58,
                0,
                0,
                7,
                30,
                0,
                0,
                0,
                0
            },
            {
                19,
                70,
                4,
                30,
                6,
                7,
                8,
                53,
                7,
                44,
                0,
                2,
                2,
                18,
                2,
                0,
                0,
                1
            },
            {
                20,
                70,
                4,
                30,
                6,
                7,
                8,
                55,
                7,
                51,
                0,
                2,
                2,
                16,
                2,
                0,
                0,
                1
            },
            {
                21,
                55,
                5,
                30,
                3,
                7,
                8,
                56,
                7,
                45,
                0,
                0,
                1,
                10,
                0,
                0,
                0,
                1
            },

            {
                22,
                60,
                4,
                35,
                6,
                7,
                8,
                69,
                7,
                65,
                2,
                1,
                0,
                20,
                0,
                1,
                0,
                0
            },
            {
                23,
                65,
                4,
                35,
                6,
                7,
                8,
                45,
                7,
                55,
                2,
                1,
                1,
                18,
                0,
                1,
                0,
                0
            },
            {
                24,
                50,
                4,
                35,
                6,
                6,
                8,
                55,
                7,
                55,
                5,
                0,
                2,
                16,
                0,
                1,
                0,
                0
            },

            {
                25,
                70,
                4,
                27,
                6,
                7,
                8,
                51,
                7,
                48,
                2,
                2,
                2,
                14,
                0,
                0,
                1,
                0
            },
            {
                26,
                50,
                1,
                23,
                6,
                7,
                8,
                56,
                7,
                48,
                0,
                2,
                2,
                11,
                0,
                0,
                1,
                0
            },
            {
                27,
                100,
                4,
                35,
                6,
                7,
                8,
                49,
                7,
                49,
                4,
                1,
                4,
                14,
                1,
                0,
                1,
                0
            },
        };

        #endregion

        #region Adventure levels

        /// <summary>
        /// Counter that GetPuzzleBaseSettings reads to pick the background. GetAllPuzzles resets it
        /// to 1 and increments it after each yield, so it reflects how far that enumeration has
        /// advanced at the moment a puzzle factory runs.
        /// </summary>
        private int lnumber = 1;

        /// <summary>
        /// Walks GetAllLevels in order, numbering tutorials and ordinary levels with separate
        /// counters. Each wrapper receives the factory delegate rather than built settings, so
        /// GetBasicSettings and the tutorial builders run only when someone invokes that delegate.
        /// </summary>
        public IEnumerable<GameLevelWrapper> PrepareLevels()
        {
            var lnum = 1;
            var tnum = 1;

            foreach (var lvl in GetAllLevels())
            {
                // Second is the tutorial flag. A tutorial wrapper carries its own number tnum and,
                // as its last argument, the current lnum, which is the number the next ordinary
                // level will get. For example, the basics tutorial gets tnum 1 and lnum 1, and the
                // chain tutorial, coming after one ordinary level, gets tnum 2 and lnum 2.
                if (lvl.Second)
                {
                    yield return new GameLevelWrapper(lvl.First, tnum, Localisation.GetString(CommonStrings.Tutorial),
                        lvl.Second, lnum);
                    tnum++;
                }
                else
                {
                    // Only ordinary levels are tested against the free limit. Without the full
                    // game the iterator stops at the first ordinary level numbered above 10, which
                    // also ends the sequence for any tutorial listed after it.
                    if (!GlobalSettings.IsFullGame && lnum > 10)
                        break;

                    // The display name is the localized prefix with the number appended, for
                    // example the prefix followed by 3 for the third ordinary level. The tutorial
                    // flag passed here is false and the trailing argument is null.
                    yield return new GameLevelWrapper(lvl.First, lnum,
                        Localisation.GetString(CommonStrings.LevelPrefix) + lnum, lvl.Second, null);
                    lnum++;
                }
            }
        }

        /// <summary>
        /// Fixed interleaving of five tutorials (flag true) with ten ordinary levels (flag false).
        /// The ordinary entries use LevelMatrix rows 0 to 9 in order, so PrepareLevels numbers them
        /// 1 to 10. Row 3 goes through an inline delegate that turns it into a scripted level.
        /// </summary>
        private IEnumerable<TupleX<Func<GameLevelSettings>, bool>> GetAllLevels()
        {
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetTutorialBasic, true);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(0), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetTutorialChainReaction, true);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(1), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetTutorialFoodChain, true);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(2), false);
            yield return
                new TupleX<Func<GameLevelSettings>, bool>(
                    delegate
                    {
                        // Row 3 keeps all its table-derived values, but the level becomes a
                        // non-interactive script that cannot be skipped. The script starts with
                        // cInit, shows one message with the hide-images suffix and ends with E0,
                        // the same pattern GetPuzzle01 uses.
                        GameLevelSettings gameLevelSettings = GetBasicSettings(3);
                        gameLevelSettings.UserInteractionEnabled = false;
                        gameLevelSettings.TutorialCanBeSkipped = false;
                        // The message is a literal string rather than a Localisation lookup, so it
                        // reads the same in every language.
                        gameLevelSettings.TutorialScriptString = cInit + String.Format(fmtShowTutorialMessageWithImages,
                            "Congratulations!\r\n\r\nPuzzle Mode was Unlocked!") + "E0";
                        return gameLevelSettings;
                    }, false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(4), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(5), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetTutorialDarkExplosive, true);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(6), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(7), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(8), false);
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetTutorialSuperFoods, true);
            yield return new TupleX<Func<GameLevelSettings>, bool>(() => GetBasicSettings(9), false);
        }

        /// <summary>
        /// Converts LevelMatrix row lnum (0-based) into adventure settings. Every per-level number
        /// comes from that row. The other constructor arguments are constants shared by every
        /// adventure level, and ordinary levels always get GameMode.Adventure and a true value in
        /// the second slot.
        /// </summary>
        private GameLevelSettings GetBasicSettings(int lnum)
        {
            // Capacity 3 matches the three lock columns checked below. The list ends with zero to
            // three entries, added in the order Apple, Pepper, Soda.
            var abilities = new List<BonusType>(3);

            //По умолчанию все абилки доступны. Блокируем, при необходимости. 0 - доступно, 1 - нет. 
            if (LevelMatrix[lnum, (int) LevelMatrixField.ActionBonusApple] == 0)
                abilities.Add(BonusType.Apple);
            // Worked example with row 9 (level 10): Apple is 1 while Pepper and Soda are 0, so
            // abilities becomes [Pepper, Soda]. Rows 24 to 26 instead lock Pepper, and rows 18 to
            // 20 lock Soda.
            if (LevelMatrix[lnum, (int) LevelMatrixField.ActionBonusPepper] == 0)
                abilities.Add(BonusType.Pepper);
            if (LevelMatrix[lnum, (int) LevelMatrixField.ActionBonusSoda] == 0)
                abilities.Add(BonusType.Soda);

            // Total of the seven spawn weights, used only as the denominator of the infected-item
            // share. Row 0 gives 7 + 8 + 7 + 0 + 0 + 0 + 0 = 22. The two colour-variation columns
            // and the drop interval are not part of the sum, and the byte values are added as int
            // before the result is stored as float.
            float sumX2 =
                LevelMatrix[lnum, (int) LevelMatrixField.SmallSizeChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.MiddleSizeChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.LargeSizeChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusWallChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusDarkExplosiveChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusAnyColorChance]
                + LevelMatrix[lnum, (int) LevelMatrixField.IlltemChance];

            // The infected-item weight as a share of sumX2. For row 12 (level 13) it is 2 / (7 + 8
            // + 7 + 0 + 2 + 0 + 2) = 2/26, about 0.077, which is passed below as about 7.7 after
            // multiplying by 100. Rows with an infected weight of 0 give 0. Because the division
            // is in float, a row whose seven weights were all zero would give NaN instead of
            // throwing.
            float illitemChance
                = LevelMatrix[lnum, (int) LevelMatrixField.IlltemChance]
                  /
                  sumX2;
            // The drop interval is stored doubled, so row 0's 40 becomes 20f. Integer division in
            // (byte)(lnum/3) gives 0 for rows 0 to 2, 1 for rows 3 to 5 and 3 for row 9;
            // GetPuzzleBaseSettings fills this same slot from backgroundId. Bonus timeout and
            // infected chance each appear twice, as a greater-than-zero flag and as the value.
            // LineGenerationController receives the dark-explosive weight before the wall weight,
            // the reverse of the table's column order, and the two bonus tutorials rely on that
            // order.
            var gameLevelSettings
                = new GameLevelSettings(
                    LevelMatrix[lnum, (int) LevelMatrixField.Gamelines],
                    true,
                    abilities,
                    null,
                    LevelMatrix[lnum, (int) LevelMatrixField.DropIntervalX2]/2f,
                    false, 1f, null, GameMode.Adventure,
                    LevelMatrix[lnum, (int) LevelMatrixField.InitialRows],
                    true,
                    false,
                    (byte) (lnum/3),
                    LevelMatrix[lnum, (int) LevelMatrixField.BonusTimeout] > 0,
                    LevelMatrix[lnum, (int) LevelMatrixField.BonusTimeout],
                    15f,
                    LevelMatrix[lnum, (int) LevelMatrixField.IlltemChance] > 0,
                    illitemChance*100f,
                    30f,
                    25,
                    35,
                    GameMode.Adventure
                    )

                {
                    Number = lnum + 1,
                    PointsMax = LevelMatrix[lnum, (int) LevelMatrixField.MaxPoints],
                    LineGenerationController =
                        new LineGenerationController(
                            LevelMatrix[lnum, (int) LevelMatrixField.SmallSizeChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.MiddleSizeChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.MiddleSizeColorVariationChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.LargeSizeChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.LargeSizeColorVariationChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusDarkExplosiveChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusWallChance],
                            LevelMatrix[lnum, (int) LevelMatrixField.ItemBonusAnyColorChance])
                };

            // Number is 1-based, so this picks out row index 7 alone. No other adventure level
            // sets UseOldGeneration here.
            if (gameLevelSettings.Number == 8)
                gameLevelSettings.UseOldGeneration = true;

            return gameLevelSettings;
        }

        /// <summary>
        /// Builds the adventure settings for row 12, whose column 0 holds 13, without any further
        /// changes.
        /// </summary>
        private GameLevelSettings GetLevel00Test()
        {
            var gameLevelSettings = GetBasicSettings(12);
            return gameLevelSettings;
        }

        #endregion

        #region Puzzles

        /// <summary>
        /// Numbers puzzles from 1 in enumeration order and applies the same free-version cutoff as
        /// PrepareLevels, so without the full game the sequence ends after puzzle 10. Each wrapper
        /// carries the factory and the flag from GetAllPuzzles, which is false for every puzzle,
        /// and the localized short prefix with the number as its name.
        /// </summary>
        public IEnumerable<GameLevelWrapper> PreparePuzzles()
        {
            var lnum = 1;

            foreach (var lvlSettings in GetAllPuzzles())
            {
                if (!GlobalSettings.IsFullGame && lnum > 10)
                    break;

                yield return new GameLevelWrapper(lvlSettings.First, lnum,
                    Localisation.GetString(CommonStrings.PuzzleShortPrefix) + lnum, lvlSettings.Second, null);
                lnum++;
            }
        }

        /// <summary>
        /// Shared builder for puzzle grids. It passes the move limit, the gameLines value (6 unless
        /// given) and Puzzle mode to the constructor, then writes each FieldItem into
        /// GameGridProto. Every puzzle in this class keeps its Column values within its own
        /// gameLines value.
        /// </summary>
        private GameLevelSettings GetPuzzleBaseSettings(
            int moveAmount,
            FieldItem[] fieldItems,
            byte gameLines = 6)
        {
            var availableItems = new List<FieldItems>(10);
            var gotItems = fieldItems.Select(c => c.Item).Distinct().ToList();

            foreach (FieldItems fieldItem in Enum.GetValues(typeof (FieldItems)))
                if (!gotItems.Contains(fieldItem)) availableItems.Add(fieldItem);

            // Reads the shared lnumber, so the result depends on when the factory runs. If it is
            // invoked while GetAllPuzzles is paused at puzzle n, lnumber is n, and puzzles 1 to 10
            // map to 0,0,1,1,1,2,2,2,3,3. If it is invoked after that enumeration finished,
            // lnumber is 11 and the value is 3.
            var backgroundId = (byte) (lnumber/3);
            var useBlinkAnimation = false;

            // Compared with adventure levels, puzzles pass no ability list, a fixed 8f in the
            // drop-interval slot, 0 initial rows, and false for both the bonus and infected-item
            // flags. moveAmount fills the slot that adventure levels and tutorials leave null.
            var gameLevelSettings =
                new GameLevelSettings(
                    gameLines,
                    useBlinkAnimation,
                    null,
                    null,
                    8f,
                    false, 1f, moveAmount, GameMode.Puzzle, 0, true, false, backgroundId, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Puzzle)
                {
                    SkipLevelNameAnimation = false
                };

            // Later entries overwrite earlier ones at the same cell. For example, FieldItem(1, 1)
            // writes [0, 6] and FieldItem(3, 4) writes [3, 4]. A Row above 7 or a Column below 1
            // produces a negative index, and the array write throws IndexOutOfRangeException.
            foreach (var fieldItem in fieldItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            return gameLevelSettings;
        }

        /// <summary>
        /// Pairs each puzzle factory with the flag false. Because this is an iterator, each
        /// lnumber++ runs only when the consumer asks for the next item, and lnumber = 1 runs at
        /// the start of every new enumeration. Starting a second enumeration therefore resets the
        /// counter the first one was advancing.
        /// </summary>
        private IEnumerable<TupleX<Func<GameLevelSettings>, bool>> GetAllPuzzles()
        {
            lnumber = 1;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle01, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle02, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle03, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle04, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle05, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle06, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle07, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle08, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle09, false);
            lnumber++;
            yield return new TupleX<Func<GameLevelSettings>, bool>(GetPuzzle10, false);
            lnumber++;
        }

        /// <summary>
        /// Three moves on six lines with six cells. The first puzzle is also played as a script:
        /// user input is off, skipping is disabled, it shows the first Puzzle1 text with the
        /// hide-images suffix, and it ends with E0.
        /// </summary>
        private GameLevelSettings GetPuzzle01()
        {
            var gameLevelSettings =
                GetPuzzleBaseSettings(3,
                    new[]
                    {
                        new FieldItem(1, 1, FieldItems.XSmall)
                        , new FieldItem(1, 2, FieldItems.SmallGreen)
                        , new FieldItem(1, 3, FieldItems.SmallGreen)
                        , new FieldItem(1, 4, FieldItems.SmallGreen)
                        , new FieldItem(1, 6, FieldItems.SmallGreen)
                        , new FieldItem(2, 2, FieldItems.XSmall)
                    }, 6);
            gameLevelSettings.UserInteractionEnabled = false;
            gameLevelSettings.TutorialCanBeSkipped = false;
            gameLevelSettings.TutorialScriptString = cInit + String.Format(fmtShowTutorialMessageWithImages,
                Localisation.GetTutorialTexts(Tutorials.Puzzle1)[0]) + "E0";
            return gameLevelSettings;
        }

        /// <summary>
        /// Two moves on four lines with five cells. Columns reach 4, matching gameLines, and
        /// FieldItem(3, 3) lands at [2, 4].
        /// </summary>
        private GameLevelSettings GetPuzzle02()
        {
            return GetPuzzleBaseSettings(2,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.StandartViolet)
                    , new FieldItem(1, 3, FieldItems.StandartViolet)
                    , new FieldItem(1, 4, FieldItems.StandartViolet)
                    , new FieldItem(2, 3, FieldItems.SmallGreen)
                    , new FieldItem(3, 3, FieldItems.XSmall)
                }, 4);
        }

        /// <summary>
        /// Three moves on five lines with nine cells over three rows. The top entries FieldItem(3,
        /// 2) and FieldItem(3, 4) land at [1, 4] and [3, 4].
        /// </summary>
        private GameLevelSettings GetPuzzle03()
        {
            return GetPuzzleBaseSettings(3,
                new[]
                {
                    new FieldItem(1, 2, FieldItems.StandartViolet)
                    , new FieldItem(1, 3, FieldItems.StandartViolet)
                    , new FieldItem(1, 4, FieldItems.StandartViolet)
                    , new FieldItem(1, 5, FieldItems.XSmall)
                    , new FieldItem(2, 2, FieldItems.SmallGreen)
                    , new FieldItem(2, 3, FieldItems.SmallGreen)
                    , new FieldItem(2, 4, FieldItems.SmallGreen)
                    , new FieldItem(3, 2, FieldItems.XSmall)
                    , new FieldItem(3, 4, FieldItems.XSmall)
                }, 5);
        }

        /// <summary>
        /// Five moves, the largest limit after puzzle 10, on five lines with six cells. The single
        /// StandartViolet cell sits at row 2, column 4, which is [3, 5].
        /// </summary>
        private GameLevelSettings GetPuzzle04()
        {
            return GetPuzzleBaseSettings(5,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.XSmall), new FieldItem(1, 2, FieldItems.SmallGreen)
                    , new FieldItem(1, 3, FieldItems.SmallGreen), new FieldItem(1, 4, FieldItems.SmallGreen)
                    , new FieldItem(2, 2, FieldItems.XSmall), new FieldItem(2, 4, FieldItems.StandartViolet)
                }, 5);
        }

        /// <summary>
        /// Two moves on six lines with eight cells. Columns 1 and 6 hold XSmall at the edges of row
        /// 1, which land at [0, 6] and [5, 6].
        /// </summary>
        private GameLevelSettings GetPuzzle05()
        {
            return GetPuzzleBaseSettings(2,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.XSmall)
                    , new FieldItem(1, 3, FieldItems.SmallGreen)
                    , new FieldItem(1, 4, FieldItems.SmallGreen)
                    , new FieldItem(1, 6, FieldItems.XSmall)
                    , new FieldItem(2, 3, FieldItems.StandartViolet)
                    , new FieldItem(2, 4, FieldItems.StandartViolet)
                    , new FieldItem(3, 3, FieldItems.SmallGreen)
                    , new FieldItem(3, 4, FieldItems.XSmall)
                }, 6);
        }

        /// <summary>
        /// Four moves on five lines with ten cells mixing SmallGreen, StandartPurpure and
        /// StandartViolet. Row 4 holds only FieldItem(4, 4), which lands at [3, 3].
        /// </summary>
        private GameLevelSettings GetPuzzle06()
        {
            return GetPuzzleBaseSettings(4,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.SmallGreen)
                    , new FieldItem(1, 2, FieldItems.StandartPurpure)
                    , new FieldItem(1, 3, FieldItems.StandartPurpure)
                    , new FieldItem(1, 4, FieldItems.StandartPurpure)
                    , new FieldItem(1, 5, FieldItems.SmallGreen)
                    , new FieldItem(2, 2, FieldItems.StandartViolet)
                    , new FieldItem(2, 4, FieldItems.StandartViolet)
                    , new FieldItem(3, 2, FieldItems.SmallGreen)
                    , new FieldItem(3, 4, FieldItems.StandartViolet)
                    , new FieldItem(4, 4, FieldItems.SmallGreen)
                }, 5);
        }

        /// <summary>
        /// Three moves on five lines with fifteen cells. Rows 1 and 2 fill all five and four
        /// columns respectively.
        /// </summary>
        private GameLevelSettings GetPuzzle07()
        {
            return GetPuzzleBaseSettings(3,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.StandartPurpure)
                    , new FieldItem(1, 2, FieldItems.StandartPurpure)
                    , new FieldItem(1, 3, FieldItems.StandartPurpure)
                    , new FieldItem(1, 4, FieldItems.StandartPurpure)
                    , new FieldItem(1, 5, FieldItems.StandartPurpure)
                    , new FieldItem(2, 1, FieldItems.StandartPurpure)
                    , new FieldItem(2, 2, FieldItems.StandartViolet)
                    , new FieldItem(2, 3, FieldItems.StandartPurpure)
                    , new FieldItem(2, 4, FieldItems.StandartViolet)
                    , new FieldItem(3, 1, FieldItems.StandartViolet)
                    , new FieldItem(3, 2, FieldItems.SmallGreen)
                    , new FieldItem(3, 3, FieldItems.StandartViolet)
                    , new FieldItem(3, 4, FieldItems.XSmall)
                    , new FieldItem(4, 3, FieldItems.XSmall)
                    , new FieldItem(4, 4, FieldItems.SmallGreen)
                }, 5);
        }

        /// <summary>
        /// Three moves on six lines with twenty-two cells, the most of any puzzle here. The highest
        /// cell, FieldItem(6, 5), lands at [4, 1].
        /// </summary>
        private GameLevelSettings GetPuzzle08()
        {
            return GetPuzzleBaseSettings(3,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.SmallGreen)
                    , new FieldItem(1, 2, FieldItems.SmallGreen)
                    , new FieldItem(1, 3, FieldItems.StandartPurpure)
                    , new FieldItem(1, 4, FieldItems.StandartViolet)
                    , new FieldItem(1, 5, FieldItems.SmallRed)
                    , new FieldItem(1, 6, FieldItems.SmallRed)
                    , new FieldItem(2, 1, FieldItems.SmallGreen)
                    , new FieldItem(2, 2, FieldItems.StandartPurpure)
                    , new FieldItem(2, 3, FieldItems.StandartPurpure)
                    , new FieldItem(2, 4, FieldItems.StandartViolet)
                    , new FieldItem(2, 5, FieldItems.StandartViolet)
                    , new FieldItem(2, 6, FieldItems.StandartViolet)
                    , new FieldItem(3, 1, FieldItems.StandartPurpure)
                    , new FieldItem(3, 2, FieldItems.StandartPurpure)
                    , new FieldItem(3, 5, FieldItems.XSmall)
                    , new FieldItem(3, 6, FieldItems.SmallRed)
                    , new FieldItem(4, 1, FieldItems.XSmall)
                    , new FieldItem(4, 5, FieldItems.XSmall)
                    , new FieldItem(4, 6, FieldItems.XSmall)
                    , new FieldItem(5, 1, FieldItems.XSmall)
                    , new FieldItem(5, 5, FieldItems.SmallGreen)
                    , new FieldItem(6, 5, FieldItems.XSmall)
                }, 6);
        }

        /// <summary>
        /// Three moves on five lines with eighteen cells. Column 4 is stacked from row 1 to row 6,
        /// which is second indices 6 down to 1.
        /// </summary>
        private GameLevelSettings GetPuzzle09()
        {
            return GetPuzzleBaseSettings(3,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.StandartPurpure)
                    , new FieldItem(1, 2, FieldItems.StandartViolet)
                    , new FieldItem(1, 3, FieldItems.StandartViolet)
                    , new FieldItem(1, 4, FieldItems.StandartViolet)
                    , new FieldItem(1, 5, FieldItems.StandartViolet)
                    , new FieldItem(2, 1, FieldItems.SmallGreen)
                    , new FieldItem(2, 2, FieldItems.StandartPurpure)
                    , new FieldItem(2, 3, FieldItems.StandartPurpure)
                    , new FieldItem(2, 4, FieldItems.StandartViolet)
                    , new FieldItem(2, 5, FieldItems.StandartViolet)
                    , new FieldItem(3, 1, FieldItems.StandartViolet)
                    , new FieldItem(3, 2, FieldItems.SmallRed)
                    , new FieldItem(3, 4, FieldItems.StandartPurpure)
                    , new FieldItem(3, 5, FieldItems.StandartViolet)
                    , new FieldItem(4, 4, FieldItems.StandartViolet)
                    , new FieldItem(4, 5, FieldItems.StandartViolet)
                    , new FieldItem(5, 4, FieldItems.SmallGreen)
                    , new FieldItem(6, 4, FieldItems.SmallGreen)
                }, 5);
        }

        /// <summary>
        /// Six moves on six lines with sixteen cells. Rows 1 and 2 fill every column, and
        /// FieldItem(4, 6) lands at [5, 3].
        /// </summary>
        private GameLevelSettings GetPuzzle10()
        {
            return GetPuzzleBaseSettings(6,
                new[]
                {
                    new FieldItem(1, 1, FieldItems.SmallGreen)
                    , new FieldItem(1, 2, FieldItems.SmallGreen)
                    , new FieldItem(1, 3, FieldItems.SmallGreen)
                    , new FieldItem(1, 4, FieldItems.SmallGreen)
                    , new FieldItem(1, 5, FieldItems.SmallGreen)
                    , new FieldItem(1, 6, FieldItems.SmallGreen)

                    , new FieldItem(2, 1, FieldItems.StandartPurpure)
                    , new FieldItem(2, 2, FieldItems.XSmall)
                    , new FieldItem(2, 3, FieldItems.StandartPurpure)
                    , new FieldItem(2, 4, FieldItems.XSmall)
                    , new FieldItem(2, 5, FieldItems.StandartPurpure)
                    , new FieldItem(2, 6, FieldItems.StandartPurpure)

                    , new FieldItem(3, 2, FieldItems.XSmall)
                    , new FieldItem(3, 5, FieldItems.XSmall)
                    , new FieldItem(3, 6, FieldItems.XSmall)
                    , new FieldItem(4, 6, FieldItems.XSmall)
                }, 6);
        }

        #endregion

        #region Status Get

        /// <summary>
        /// Fixed totals per mode. Adventure's 27 equals the number of LevelMatrix rows. These
        /// numbers size and bound the status lists below, independently of how many entries the
        /// Prepare methods yield.
        /// </summary>
        public int Count(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.Adventure:
                    return 27;
                case GameMode.Puzzle:
                    return 63;
                case GameMode.Tutorial:
                    return 10;
                default:
                    // Any mode outside the three cases throws ArgumentOutOfRangeException.
                    // GetLevels and GetLevelAvailabilityStatuses pass such modes through to this
                    // throw.
                    throw new ArgumentOutOfRangeException("gameMode", gameMode, null);
            }
        }

        /// <summary>
        /// Returns the lazy sequences directly, so nothing runs until the caller enumerates. Each
        /// new enumeration restarts the iterator, which for puzzles resets lnumber.
        /// </summary>
        public IEnumerable<GameLevelWrapper> GetLevels(GameMode gameMode)
        {
            switch (gameMode)
            {
                case GameMode.Adventure:
                    return PrepareLevels();
                case GameMode.Puzzle:
                    return PreparePuzzles();
                case GameMode.Tutorial:
                    return PrepareTutorials();
                default:
                    throw new ArgumentOutOfRangeException("gameMode", gameMode, null);
            }
        }

        /// <summary>
        /// Produces one status per level number from 1 to Count(gameMode). Puzzle and Tutorial have
        /// their own rules. Every other mode falls through to the progress-based rules below.
        /// </summary>
        public List<LevelAvailabilityStatus> GetLevelAvailabilityStatuses(GameMode gameMode)
        {
            if (gameMode == GameMode.Puzzle)
                return GetLevelAvailabilityStatusesPuzzles();

            // Every tutorial is reported as Passed with no stars, so none is ever locked.
            if (gameMode == GameMode.Tutorial)
            {
                var retList = new List<LevelAvailabilityStatus>(Count(gameMode));
                for (int i = 1; i <= Count(gameMode); i++)
                {
                    retList.Add(new LevelAvailabilityStatus(i, LevelAvailability.Passed, PuzzleStar.None));
                }
                return retList;
            }

            var retAdvList = new List<LevelAvailabilityStatus>(Count(gameMode));
            // Levels up to lastLevelNumber are Passed, the next one is Avail and the rest are
            // Locked. For example, with the full game and lastLevelNumber 3: levels 1 to 3 are
            // Passed, 4 is Avail and 5 to 27 are Locked. With 0, only level 1 is Avail.
            var lastLevelNumber = GameSettings.GetLastLevelNumber(gameMode);
            for (int i = 1; i <= Count(gameMode); i++)
            {
                // The free-version check runs first, so without the full game levels 11 to 27
                // report NotAvailInFree even when lastLevelNumber is above 10.
                if (!GlobalSettings.IsFullGame && i > 10)
                {
                    retAdvList.Add(new LevelAvailabilityStatus(i, LevelAvailability.NotAvailInFree, PuzzleStar.None));
                }
                else if (i <= lastLevelNumber)
                {
                    retAdvList.Add(new LevelAvailabilityStatus(i, LevelAvailability.Passed, PuzzleStar.None));
                }
                else if (i == lastLevelNumber + 1)
                {
                    retAdvList.Add(new LevelAvailabilityStatus(i, LevelAvailability.Avail, PuzzleStar.None));
                }
                else
                {
                    retAdvList.Add(new LevelAvailabilityStatus(i, LevelAvailability.Locked, PuzzleStar.None));
                }
            }
            return retAdvList;
        }

        /// <summary>
        /// Puzzles have no unlock order. Within the free limit each one is Avail, or Passed once
        /// its star rating is something other than None.
        /// </summary>
        private List<LevelAvailabilityStatus> GetLevelAvailabilityStatusesPuzzles()
        {
            var retList = new List<LevelAvailabilityStatus>(Count(GameMode.Puzzle));
            // starsList is indexed at puzzle number minus 1 for every number that passes the
            // free-version check. With the full game it must therefore hold at least 63 entries,
            // or the lookup fails.
            var starsList = GameSettings.GetLevelStars(GameMode.Puzzle);

            for (int i = 1; i <= Count(GameMode.Puzzle); i++)
            {
                if (!GlobalSettings.IsFullGame && i > 10)
                {
                    retList.Add(new LevelAvailabilityStatus(i, LevelAvailability.NotAvailInFree, PuzzleStar.None));
                }
                else
                {
                    // The star rating is copied into the status as it is. A puzzle with any rating
                    // other than None becomes Passed with that rating, and one with None stays
                    // Avail with None.
                    retList.Add(
                        new LevelAvailabilityStatus(
                            i,
                            starsList[i - 1] != PuzzleStar.None
                                ? LevelAvailability.Passed
                                : LevelAvailability.Avail, starsList[i - 1]));
                }
            }

            return retList;
        }

        #endregion

        #region Tutorials

        /// <summary>
        /// Tutorial mode yields every factory from GetAllTutorials with the tutorial flag true,
        /// numbered from 1. All of them share the localized Tutorial label as name, and no
        /// free-version cutoff applies here.
        /// </summary>
        public IEnumerable<GameLevelWrapper> PrepareTutorials()
        {
            var tnum = 1;

            foreach (var lvl in GetAllTutorials())
            {
                yield return new GameLevelWrapper(lvl, tnum, Localisation.GetString(CommonStrings.Tutorial), true, null);
                tnum++;
            }
        }

        /// <summary>
        /// Ten factories in a fixed order. The first five are the ones interleaved into the
        /// adventure sequence, and TutorialNames lists the names in this same order.
        /// </summary>
        private IEnumerable<Func<GameLevelSettings>> GetAllTutorials()
        {
            yield return GetTutorialBasic;
            yield return GetTutorialChainReaction;
            yield return GetTutorialFoodChain;
            yield return GetTutorialDarkExplosive;
            yield return GetTutorialSuperFoods;
            yield return GetTutorialInfectedCreatures;
            yield return GetTutorialBonusAnyColor;
            yield return GetTutorialActionBonusSoda;
            yield return GetTutorialBonusWall;
            yield return GetTutorialBonusPepper;
        }

        /// <summary>
        /// Static initializer that runs once during type initialization, so the names are in
        /// whatever language Localisation reports at that moment. Index i matches the i-th factory
        /// of GetAllTutorials.
        /// </summary>
        public static string[] TutorialNames =
        {
            Localisation.GetTutorialName(Tutorials.GameplayBasics)
            , Localisation.GetTutorialName(Tutorials.Chains)
            , Localisation.GetTutorialName(Tutorials.FoodChains)
            , Localisation.GetTutorialName(Tutorials.DarkExplosive)
            , Localisation.GetTutorialName(Tutorials.SuperFoods)
            , Localisation.GetTutorialName(Tutorials.InfectedCreatures)
            , Localisation.GetTutorialName(Tutorials.BonusAnyColor)
            , Localisation.GetTutorialName(Tutorials.Soda)
            , Localisation.GetTutorialName(Tutorials.Wall)
            , Localisation.GetTutorialName(Tutorials.Pepper)
        };

        /// <summary>
        /// Constructor arguments that every tutorial repeats: Adventure mode, 8f in the
        /// drop-interval slot, no move limit, 0 initial rows, and false for the bonus and infected
        /// flags. The background slot varies, 0 here, and so do the ability list and the gameLines
        /// value. Name, PointsMax, grid cells and script are set after construction.
        /// </summary>
        private GameLevelSettings GetTutorialBasic()
        {
            var gameLevelSettings = new GameLevelSettings(
                6, false, null, null, 8f, false, 1f, null, GameMode.Adventure, 0, false, true, 0, false,
                30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure
                );

            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.GameplayBasics);
            gameLevelSettings.PointsMax = 5;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            // Row and Column are 1-based and converted by the loop below. For example,
            // FieldItem(2, 3) lands at [2, 5] and FieldItem(1, 5) at [4, 6].
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 3, FieldItems.XSmall), new FieldItem(1, 4, FieldItems.SmallGreen),
                new FieldItem(1, 5, FieldItems.StandartViolet), new FieldItem(2, 3, FieldItems.XSmall),
                new FieldItem(2, 4, FieldItems.SmallGreen), new FieldItem(3, 4, FieldItems.SmallGreen)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            // messages[i++] consumes the texts in order. This script reads seven of them, so the
            // GameplayBasics text array needs at least seven entries.
            var messages = Localisation.GetTutorialTexts(Tutorials.GameplayBasics);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            // 1000 is only the starting capacity. StringBuilder grows if the script turns out
            // longer.
            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInitSimple);
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W1");
            // Literal key Finger with four numbers passed through unchanged. Each finger image
            // here is followed by W1 and then cHideAllImages, so it is gone before the next move
            // token.
            sb.AppendFormat(fmtMonsterImage, "Finger", 430, -805, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cMoveRightNormal3);
            sb.Append("W1");
            sb.AppendFormat(fmtMonsterImage, "Finger", -280, -805, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cMoveLeftNormal5);
            sb.Append("W1");
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.AppendFormat(fmtMonsterImage, "Finger", 150, -805, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cMoveRightNormal3);
            sb.Append("W1");
            sb.AppendFormat(fmtMonsterImage, "Finger", 150, -705, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cAction);
            // This Player image comes before the with-images message, whose suffix hides it right
            // after that message token.
            sb.AppendFormat(fmtMonsterImage, "Player", 0, 425, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.AppendFormat(fmtMonsterImage, "Finger", -150, -805, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cMoveLeftNormal2);
            sb.AppendFormat(fmtMonsterImage, "Finger", -150, -705, 315, 315);
            sb.Append("W1");
            sb.Append(cHideAllImages);
            sb.Append(cAction);
            // For Russian the three images that follow get different numbers: 220 instead of 168
            // for the first two, and 178 and 124 instead of 265 and 168 for the third. The keys
            // are the same in both branches.
            if (Localisation.GetCurrentLanguage() == Supportedlanguages.Ru)
            {
                // An enum passed as a format argument is written by its member name, so this emits
                // XSmall. On the next line, FieldItems.XSmall + "2" concatenates the name with 2
                // and gives XSmall2.
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall, -255, 220, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall + "2", -166, 220, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen, 178, 124, 157.5, 157.5);
            }
            else
            {
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall, -255, 168, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall + "2", -166, 168, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen, 265, 168, 157.5, 157.5);
            }
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            // Needed here because the message just before it used fmtShowTutorialMessage, which
            // has no hide suffix. Without it the three images would stay on through the moves that
            // follow.
            sb.Append(cHideAllImages);
            sb.Append(cGrabFromRightAndReturn);
            sb.Append(cGrabFromRightAndReturn);
            sb.Append("W2");
            // These three image tokens go through Utils.FormatX instead of AppendFormat, with the
            // same format and argument layout. The keys become SmallGreen, SmallGreen2 and
            // StandartViolet.
            sb.Append(Utils.FormatX(fmtMonsterImage, FieldItems.SmallGreen, -170, 300, 157.5, 157.5));
            sb.Append(Utils.FormatX(fmtMonsterImage, FieldItems.SmallGreen + "2", -170, 206, 157.5, 157.5));
            sb.Append(Utils.FormatX(fmtMonsterImage, FieldItems.StandartViolet, 170, 300, 157.5, 157.5));
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append(cHideAllImages);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append("W2");
            // The last two texts close the script, each preceded by W2. The count of messages[i++]
            // reads is seven in total.
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W2");
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);

            gameLevelSettings.TutorialScriptString = sb.ToString();

            return gameLevelSettings;
        }

        /// <summary>
        /// Seven cells on six lines, PointsMax 10 and background slot 0. The script starts with
        /// cInitSimple and reads two texts, the second one midway through the move sequence.
        /// </summary>
        private GameLevelSettings GetTutorialChainReaction()
        {
            var gameLevelSettings = new GameLevelSettings(
                6, false, null, null, 8f, false, 1f, null, GameMode.Adventure, 0, false, true, 0, false,
                30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure
                );
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.Chains);
            gameLevelSettings.PointsMax = 10;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.SmallGreen), new FieldItem(1, 2, FieldItems.XSmall),
                new FieldItem(1, 3, FieldItems.SmallGreen), new FieldItem(1, 4, FieldItems.SmallGreen),
                new FieldItem(1, 6, FieldItems.SmallGreen), new FieldItem(2, 6, FieldItems.XSmall),
                new FieldItem(3, 6, FieldItems.SmallGreen)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.Chains);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInitSimple);
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append(cMoveRightNormal2);
            // Expands inline to R1F1L1F1 between the surrounding move tokens.
            sb.Append(cGrabFromRightAndReturn);
            sb.Append(cMoveLeftNormal4);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveRightNormal3);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal2);
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append("W1");
            sb.Append(cAction);

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Six cells on six lines with PointsMax 10. Every one of its five messages uses the
        /// with-images format, so each batch of images appended before a message is hidden right
        /// after it.
        /// </summary>
        private GameLevelSettings GetTutorialFoodChain()
        {
            var gameLevelSettings = new GameLevelSettings(
                6, false, null, null, 8f, false, 1f, null, GameMode.Adventure, 0, false, true, 0, false,
                30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure
                );

            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.FoodChains);
            gameLevelSettings.PointsMax = 10;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.XSmall), new FieldItem(1, 2, FieldItems.SmallGreen),
                new FieldItem(1, 3, FieldItems.StandartViolet), new FieldItem(1, 5, FieldItems.StandartViolet),
                new FieldItem(1, 6, FieldItems.XSmall), new FieldItem(2, 5, FieldItems.SmallGreen)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.FoodChains);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInitSimple);
            // The enum name concatenated with Full gives the key SmallGreenFull. The same key
            // appears again later with other numbers.
            sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen + "Full", 0, 250, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W2");
            sb.Append(cMoveLeftNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append("W2");
            sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen + "Full", 0, 444, 200, 200);
            sb.AppendFormat(fmtMonsterImage, FieldItems.StandartViolet, 0, 165, 200, 200);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W2");
            sb.Append(cAction);
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append("W2");
            sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen, 0, 120, 200, 200);
            sb.AppendFormat(fmtMonsterImage, FieldItems.StandartViolet, 0, 300, 200, 200);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            // Same kind of language branch as in the basics tutorial: the three keys match, only
            // the numbers differ for Russian.
            if (Localisation.GetCurrentLanguage() == Supportedlanguages.Ru)
            {
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall, 252, 642, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen, 121, 530, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.StandartViolet, -4, 325, 157.5, 157.5);
            }
            else
            {
                sb.AppendFormat(fmtMonsterImage, FieldItems.XSmall, -60, 630, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.SmallGreen, 200, 630, 157.5, 157.5);
                sb.AppendFormat(fmtMonsterImage, FieldItems.StandartViolet, 0, 370, 157.5, 157.5);
            }
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append(cMoveRightNormal3);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append("W4");
            // BonusCoin is a literal key, shown together with the closing message after W4.
            sb.AppendFormat(fmtMonsterImage, "BonusCoin", 0, 70, 120, 120);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Background slot 2 and PointsMax 25. The replacement LineGenerationController has every
        /// weight 0 except the sixth argument, which is the dark-explosive weight in
        /// GetBasicSettings' argument order, so that is the only nonzero spawn weight.
        /// </summary>
        private GameLevelSettings GetTutorialDarkExplosive()
        {
            var gameLevelSettings = new GameLevelSettings(
                6, false, null, null, 8f, false, 1f, null, GameMode.Adventure, 0, false, true, 2, false,
                30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure
                );
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.DarkExplosive);
            gameLevelSettings.PointsMax = 25;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.LineGenerationController = new LineGenerationController(0, 0, 0
                , 0, 0, 1, 0, 0);
            gameLevelSettings.ShowTutorialHeader = true;
            // The ExplosiveDark cell at row 2, column 4 lands at [3, 5], with StandartViolet and
            // StandartPurpure cells placed around it.
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 3, FieldItems.SmallGreen), new FieldItem(1, 4, FieldItems.StandartPurpure),
                new FieldItem(1, 5, FieldItems.StandartPurpure), new FieldItem(2, 3, FieldItems.StandartViolet),
                new FieldItem(2, 4, FieldItems.ExplosiveDark), new FieldItem(2, 5, FieldItems.StandartViolet),
                new FieldItem(3, 3, FieldItems.StandartViolet), new FieldItem(3, 5, FieldItems.StandartViolet),
                new FieldItem(4, 5, FieldItems.SmallGreen), new FieldItem(5, 5, FieldItems.XSmall)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.DarkExplosive);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInitSimple);
            sb.AppendFormat(fmtMonsterImage, FieldItems.ExplosiveDark, 0, 220, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            // Two texts in a row: the first hides its image after it, the second is plain. The
            // grab macro is then appended twice.
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append(cMoveRightNormal);
            sb.Append(cGrabFromRightAndReturn);
            sb.Append(cGrabFromRightAndReturn);

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Ability list Soda and Pepper, background slot 3 and PointsMax 15. Seven cells on six
        /// lines, and the script reads two texts.
        /// </summary>
        private GameLevelSettings GetTutorialSuperFoods()
        {
            var gameLevelSettings =
                new GameLevelSettings(6, false,
                    new List<BonusType>() {BonusType.Soda, BonusType.Pepper},
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 3, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.SuperFoods);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 3, FieldItems.SmallGreen), new FieldItem(1, 4, FieldItems.SmallGreen),
                new FieldItem(1, 5, FieldItems.StandartViolet), new FieldItem(1, 6, FieldItems.SmallGreen),
                new FieldItem(2, 3, FieldItems.XSmall), new FieldItem(2, 4, FieldItems.XSmall),
                new FieldItem(2, 6, FieldItems.SmallRed)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.SuperFoods);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInitSimple);
            // Emitted before the first message, with 5 and 5 filling the two placeholders.
            sb.AppendFormat(fmtPutBonus, 5, 5);
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal3);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append("W3");
            // BonusType.Apple is written as Apple and serves as the image key for the closing
            // message.
            sb.AppendFormat(fmtMonsterImage, BonusType.Apple, 0, 180, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append(cAction);
            sb.Append("W1");

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Same ability list as the super-food tutorial, with background slot 4 and nine cells. The
        /// script starts with cInit, emits four ill-item tokens in two pairs each followed by a
        /// wait token and a message, and reads five texts in total.
        /// </summary>
        private GameLevelSettings GetTutorialInfectedCreatures()
        {
            var gameLevelSettings =
                new GameLevelSettings(6, false,
                    new List<BonusType>() {BonusType.Soda, BonusType.Pepper },
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 4, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.InfectedCreatures);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.XSmall), new FieldItem(1, 2, FieldItems.XSmall),
                new FieldItem(1, 3, FieldItems.SmallGreen), new FieldItem(1, 4, FieldItems.SmallGreen),
                new FieldItem(1, 5, FieldItems.SmallRed), new FieldItem(1, 6, FieldItems.SmallRed),
                new FieldItem(2, 1, FieldItems.StandartViolet), new FieldItem(2, 2, FieldItems.XSmall),
                new FieldItem(2, 6, FieldItems.StandartPurpure)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.InfectedCreatures);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInit);
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            // Pairs (5, 5) and (0, 5) first, then (5, 6) and (1, 5) after the second message.
            sb.AppendFormat(fmtPutIllItem, 5, 5);
            sb.AppendFormat(fmtPutIllItem, 0, 5);
            sb.Append("W2");
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.AppendFormat(fmtPutIllItem, 5, 6);
            sb.AppendFormat(fmtPutIllItem, 1, 5);
            sb.Append("W4");
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W2");
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append("W3");
            // Literal key Mushroom with 134 and 165 as its last two numbers, the same pair the
            // soda tutorial uses for its image.
            sb.AppendFormat(fmtMonsterImage, "Mushroom", 0, 180, 134, 165);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W2");
            sb.Append(cMoveRightNormal);
            sb.Append(cMoveLeftNormal);
            sb.Append("W1");
            sb.Append(cMoveLeftNormal3);
            sb.Append(cAction);
            // P0 appears only in this tutorial, between an action and a W3.
            sb.Append("P0");
            sb.Append("W3");
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W2");
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append("W2");

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Ability list Soda and Pepper, background slot 5 and eleven cells. The BonusAnyColor cell
        /// at row 1, column 4 lands at [3, 6]. The script starts with cInit, reads one text and
        /// appends cGrabFromLeftAndReturn twice.
        /// </summary>
        private GameLevelSettings GetTutorialBonusAnyColor()
        {
            var gameLevelSettings =
                new GameLevelSettings(6, false,
                    new List<BonusType>() {BonusType.Soda, BonusType.Pepper},
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 5, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.BonusAnyColor);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.StandartPurpure), new FieldItem(1, 2, FieldItems.StandartPurpure),
                new FieldItem(1, 3, FieldItems.StandartPurpure), new FieldItem(1, 4, FieldItems.BonusAnyColor),
                new FieldItem(1, 5, FieldItems.StandartViolet), new FieldItem(1, 6, FieldItems.StandartViolet),
                new FieldItem(2, 3, FieldItems.XSmall), new FieldItem(2, 4, FieldItems.SmallRed),
                new FieldItem(3, 3, FieldItems.XSmall), new FieldItem(3, 4, FieldItems.SmallRed),
                new FieldItem(4, 4, FieldItems.SmallRed)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.BonusAnyColor);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInit);
            sb.AppendFormat(fmtMonsterImage, FieldItems.BonusAnyColor, 0, 120, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W1");
            sb.Append(cGrabFromLeftAndReturn);
            sb.Append(cGrabFromLeftAndReturn);
            sb.Append("W1");
            sb.Append(cMoveLeftNormal3);
            sb.Append("W1");

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Ability list Apple and Pepper, so Soda is the one left out. The grid is identical to the
        /// pepper tutorial's eleven cells, and the scripts differ only in the featured image key
        /// and the pepper tutorial's trailing moves.
        /// </summary>
        private GameLevelSettings GetTutorialActionBonusSoda()
        {
            var gameLevelSettings =
                new GameLevelSettings(6, false,
                    new List<BonusType>() { BonusType.Apple, BonusType.Pepper },
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 6, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);

            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.Soda);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.StandartPurpure), new FieldItem(1, 2, FieldItems.StandartPurpure),
                new FieldItem(1, 3, FieldItems.StandartViolet), new FieldItem(1, 4, FieldItems.SmallRed),
                new FieldItem(1, 5, FieldItems.StandartViolet), new FieldItem(1, 6, FieldItems.StandartViolet),
                new FieldItem(2, 3, FieldItems.StandartPurpure), new FieldItem(2, 4, FieldItems.StandartViolet),
                new FieldItem(2, 5, FieldItems.StandartViolet), new FieldItem(3, 3, FieldItems.SmallRed),
                new FieldItem(3, 4, FieldItems.XSmall)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.Soda);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInit);
            sb.AppendFormat(fmtMonsterImage, BonusType.Soda, 0, 100, 134, 165);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W1");
            // fmtPutBonus with 3 and 4, placed between two W1 tokens. The pepper tutorial emits
            // the same token at the same point.
            sb.AppendFormat(fmtPutBonus, 3, 4);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append("W4");
            sb.Append(cAction);
            sb.Append("W2");

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Five lines instead of six, a null ability list, background slot 7 and PointsMax 15. The
        /// replacement LineGenerationController has only its seventh argument nonzero, which is the
        /// wall weight in GetBasicSettings' argument order.
        /// </summary>
        private GameLevelSettings GetTutorialBonusWall()
        {
            var gameLevelSettings =
                new GameLevelSettings(5, false,
                    null,
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 7, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.Wall);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.LineGenerationController = new LineGenerationController(0, 0, 0, 0, 0, 0, 1, 0);
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.XSmall), new FieldItem(1, 3, FieldItems.SmallGreen),
                new FieldItem(1, 4, FieldItems.SmallGreen), new FieldItem(1, 5, FieldItems.XSmall),
                new FieldItem(2, 4, FieldItems.BonusWall)
            };

            // Five cells. The BonusWall at row 2, column 4 lands at [3, 5], and every column stays
            // within the five lines.
            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.Wall);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInit);
            sb.AppendFormat(fmtMonsterImage, FieldItems.BonusWall, 0, 180, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append("W1");
            sb.Append(cMoveRightNormal);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            // The second of two texts. It is plain and follows moves and actions, so no images are
            // involved.
            sb.AppendFormat(fmtShowTutorialMessage, messages[i++]);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal2);
            sb.Append(cAction);
            sb.Append(cMoveRightNormal2);
            sb.Append(cAction);
            sb.Append("W2");
            sb.Append(cMoveRightNormal);

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }

        /// <summary>
        /// Ability list Apple and Soda, so Pepper is the one left out, with background slot 7 and
        /// PointsMax 15. Grid and script match the soda tutorial, except for the BonusType.Pepper
        /// image and the cMoveLeftNormal3 and W1 appended at the end.
        /// </summary>
        private GameLevelSettings GetTutorialBonusPepper()
        {
            var gameLevelSettings =
                new GameLevelSettings(6, false,
                    new List<BonusType>() { BonusType.Apple, BonusType.Soda },
                    null,
                    8f, false, 1f, null, GameMode.Adventure, 0, false, true, 7, false,
                    30f, 15f, false, 0f, 30f, 25, 35, GameMode.Adventure);
            gameLevelSettings.Name = Localisation.GetTutorialName(Tutorials.Pepper);
            gameLevelSettings.PointsMax = 15;
            gameLevelSettings.TutorialCanBeSkipped = true;
            gameLevelSettings.ShowTutorialHeader = true;
            FieldItem[] tinyItems =
            {
                new FieldItem(1, 1, FieldItems.StandartPurpure), new FieldItem(1, 2, FieldItems.StandartPurpure),
                new FieldItem(1, 3, FieldItems.StandartViolet), new FieldItem(1, 4, FieldItems.SmallRed),
                new FieldItem(1, 5, FieldItems.StandartViolet), new FieldItem(1, 6, FieldItems.StandartViolet),
                new FieldItem(2, 3, FieldItems.StandartPurpure), new FieldItem(2, 4, FieldItems.StandartViolet),
                new FieldItem(2, 5, FieldItems.StandartViolet), new FieldItem(3, 3, FieldItems.SmallRed),
                new FieldItem(3, 4, FieldItems.XSmall)
            };

            foreach (var fieldItem in tinyItems)
            {
                gameLevelSettings.GameGridProto[fieldItem.Column - 1, 7 - fieldItem.Row] = fieldItem.Item;
            }

            var messages = Localisation.GetTutorialTexts(Tutorials.Pepper);
            int i = 0;

            gameLevelSettings.SkipLevelNameAnimation = false;

            var sb = new System.Text.StringBuilder(1000);
            sb.Append(cInit);
            sb.AppendFormat(fmtMonsterImage, BonusType.Pepper, 0, 180, 315, 315);
            sb.AppendFormat(fmtShowTutorialMessageWithImages, messages[i++]);
            sb.Append("W1");
            sb.AppendFormat(fmtPutBonus, 3, 4);
            sb.Append("W1");
            sb.Append(cAction);
            sb.Append(cMoveLeftNormal);
            sb.Append(cAction);
            sb.Append("W4");
            sb.Append(cAction);
            sb.Append("W2");
            sb.Append(cMoveLeftNormal3);
            sb.Append("W1");

            gameLevelSettings.TutorialScriptString = sb.ToString();
            return gameLevelSettings;
        }
        #endregion
    }
}
