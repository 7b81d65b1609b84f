/*
 * Keeps the current level's item grid in step with the items on screen: neighbour lookups, turning
 * grid cells into field positions, moving an item between a column and the level's single stack
 * slot, gravity-style shifting, and consumption that can grow into explosion chains. Every grid
 * read goes through GlobalSettings.LevelManager.CurrentLevel.GameGrid, indexed [line, height] with
 * height 0..GameGridMaxHeight-1. Most multi-step actions are sequenced through MoovmentEnd
 * callbacks, which fire when an item's movement ends. FieldItemMB.FutureConsumeCounter rises by
 * one for each consumption scheduled here and RealConsume lowers it again. The static ChainNumber
 * counter, ChainStack and the quick-generation ticket count are shared by all calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Enums;
using GameField.Entities;
using GameField.Enums;
using JetBrains.Annotations;
using UnityEngine;

namespace GameField
{
    public static class FieldLogicUtils
    {
        /// <summary>
        /// Fixed height of every column; all height loops and bounds checks use it rather than
        /// GameGrid.GetLength(1).
        /// </summary>
        private const int GameGridMaxHeight = 7;

        #region Perform simple checks

        /// <summary>
        /// The neighbour getters only offset the coordinates (left/right change x, up/down change
        /// y) and leave bounds checking to SaveGetItemFromGrid, so a position off the grid gives
        /// null.
        /// </summary>
        public static FieldItem GetItemFromLeft(int x, int y)
        {
            return SaveGetItemFromGrid(x - 1, y);
        }

        public static FieldItem GetItemFromRight(int x, int y)
        {
            return SaveGetItemFromGrid(x + 1, y);
        }

        /// <summary>
        /// A null coordinate gives null, which lets the result of GetGridCoordinates be passed
        /// straight in for an item that is not on the grid.
        /// </summary>
        public static FieldItem GetItemFromUp(Coordinates? coordinates)
        {
            if (!coordinates.HasValue)
            {
                return null;
            }

            return GetItemFromUp(coordinates.Value.X, coordinates.Value.Y);
        }

        public static FieldItem GetItemFromUp(int x, int y)
        {
            return SaveGetItemFromGrid(x, y + 1);
        }

        public static FieldItem GetItemFromDown(int x, int y)
        {
            return SaveGetItemFromGrid(x, y - 1);
        }

        public static FieldItem GetItemFromUpLeft(int x, int y)
        {
            return SaveGetItemFromGrid(x - 1, y + 1);
        }

        public static FieldItem GetItemFromUpRight(int x, int y)
        {
            return SaveGetItemFromGrid(x + 1, y + 1);
        }

        public static FieldItem GetItemFromDownLeft(int x, int y)
        {
            return SaveGetItemFromGrid(x - 1, y - 1);
        }

        public static FieldItem GetItemFromDownRight(int x, int y)
        {
            return SaveGetItemFromGrid(x + 1, y - 1);
        }

        /// <summary>
        /// Maps each of the eight direction values to its neighbour getter; any other value throws
        /// ArgumentOutOfRangeException.
        /// </summary>
        public static FieldItem GetItemFrom(Direction direction, int x, int y)
        {
            switch (direction)
            {
                case Direction.Up:
                    return GetItemFromUp(x, y);
                case Direction.Right:
                    return GetItemFromRight(x, y);
                case Direction.Down:
                    return GetItemFromDown(x, y);
                case Direction.Left:
                    return GetItemFromLeft(x, y);
                case Direction.UpLeft:
                    return GetItemFromUpLeft(x, y);
                case Direction.UpRight:
                    return GetItemFromUpRight(x, y);
                case Direction.DownLeft:
                    return GetItemFromDownLeft(x, y);
                case Direction.DownRight:
                    return GetItemFromDownRight(x, y);
                default:
                    throw new ArgumentOutOfRangeException(nameof(direction), direction, null);
            }
        }

        /// <summary>
        /// Bounds-checked read: x is limited by CurrentLevel.GameLines and y by GameGridMaxHeight,
        /// so e.g. (-1, 3) or (2, 7) return null instead of throwing.
        /// </summary>
        public static FieldItem SaveGetItemFromGrid(int x, int y)
        {
            if (y < 0 || x < 0 ||
                x >= GlobalSettings.LevelManager.CurrentLevel.GameLines || y >= GameGridMaxHeight)
            {
                return null;
            }

            return GlobalSettings.LevelManager.CurrentLevel.GameGrid[x, y];
        }

        /// <summary>
        /// Converts a grid cell to a field position; gives Vector2.zero when no level is loaded.
        /// </summary>
        public static Vector2 GridCordToField(int x, int y)
        {
            if (GlobalSettings.LevelManager.CurrentLevel == null)
            {
                return Vector2.zero;
            }

            // (GameLines - 1) / 2 is integer division, so columns are centred on a whole index:
            // with 5 lines, x = 0 gives (0 - 2) * 0.15 - 0.04 = -0.34 and y = 0 gives 0.73, each
            // height step adding 0.16.
            return new Vector2((x - (GlobalSettings.LevelManager.CurrentLevel.GameLines - 1) / 2) * 0.15f - 0.04f, 0.73f + y * 0.16f);
        }

        public static Vector2 GridCordToField(Coordinates? gridCoord)
        {
            if (!gridCoord.HasValue)
            {
                return Vector2.zero;
            }

            return GridCordToField(gridCoord.Value.X, gridCoord.Value.Y);
        }

        #endregion


        #region New items to falling pipe

        /// <summary>
        /// True when the given line has at least one item at any height; a null level, null grid or
        /// out-of-range line gives false.
        /// </summary>
        public static bool RowContainsElements(this GameLevel gl, int rowNum)
        {
            if (gl == null || gl.GameGrid == null || rowNum < 0 || rowNum > gl.GameGrid.GetLength(0) - 1)
            {
                return false;
            }

            for (int i = 0; i < GameGridMaxHeight; i++)
            {
                FieldItem fi = gl.GameGrid[rowNum, i];
                if (fi != null)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// True when an empty cell sits at a higher index than some item in the line, i.e. the line
        /// is not packed against its top end.
        /// </summary>
        public static bool RowHasEmptySpacess(this GameLevel gl, int rowNum)
        {
            if (gl == null || gl.GameGrid == null || rowNum < 0 || rowNum > gl.GameGrid.GetLength(0) - 1)
            {
                return false;
            }

            // The downward scan leaves firstEmptySpace at the highest empty index and lastFIIndex
            // at the lowest occupied index. Items at 0 only: 6 and 0, so true; items at 5 and 6
            // only: 4 and 5, so false.
            int? firstEmptySpace = null;
            int? lastFIIndex = null;
            for (int i = GameGridMaxHeight - 1; i >= 0; i--)
            {
                FieldItem fi = gl.GameGrid[rowNum, i];
                if (fi == null && !firstEmptySpace.HasValue)
                {
                    firstEmptySpace = i;
                }

                if (fi != null)
                {
                    lastFIIndex = i;
                }
            }

            if (!firstEmptySpace.HasValue || !lastFIIndex.HasValue)
            {
                return false;
            }

            // Найдена  пустая строка над где есть элементы
            if (lastFIIndex.HasValue && firstEmptySpace.HasValue && lastFIIndex < firstEmptySpace)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Only the occupied cell with the lowest height index is a candidate; its cell and index
        /// are returned through the out values even when the answer is false. An occupied stack
        /// slot or EatBehaviorParams.IsItemBusy blocks the move outright.
        /// </summary>
        public static bool CanMooveItemToStack(this GameLevel gl, int rowNum, out FieldItem fieldItem, out int position)
        {
            fieldItem = null;
            position = 0;
            if (gl == null || gl.GameGrid == null || rowNum < 0 || rowNum > gl.GameGrid.GetLength(0) - 1)
            {
                return false;
            }

            if (gl.StackItem != null)
            {
                return false;
            }

            if (EatBehaviorParams.IsItemBusy)
            {
                return false;
            }

            for (int i = 0; i < GameGridMaxHeight; i++)
            {
                FieldItem fi = gl.GameGrid[rowNum, i];
                if (fi != null)
                {
                    fieldItem = fi;
                    position = i;
                    // A resting item passes; a moving one passes only for the listed move reasons.
                    // A MoveReason value outside the listed cases throws.
                    bool res = !fieldItem.GOClass.IsMooving;
                    if (fieldItem.GOClass.IsMooving)
                    {
                        switch (fieldItem.GOClass.MoveReason)
                        {
                            case MoveReason.Unknown:
                                res = false;
                                break;
                            case MoveReason.FillEmpty:
                            case MoveReason.MoveLines:
                            case MoveReason.MoveDone:
                                res = true;
                                break;
                            case MoveReason.Consume:
                            case MoveReason.ConsumeToUpper:
                            case MoveReason.PutItemToStack:
                            case MoveReason.GetItemFromStack:
                            case MoveReason.EndGameAnimation:
                                res = false;
                                break;
                            default:
                                throw new ArgumentOutOfRangeException();
                        }
                    }

                    // Beyond movement, the item must not already be flagged for explosion or
                    // consumption and must allow moving.
                    return res && !fieldItem.ReadyToExplode && !fieldItem.ReadyToConsume && !fieldItem.ReadyToConsumeFood && fieldItem.CanBeMooved;
                }
            }

            return false;
        }

        /// <summary>
        /// Takes the item out of the grid first, then animates it to local y 0.3, keeping its x and
        /// z. The line stays marked busy until that movement ends.
        /// </summary>
        public static void MooveItemToStack(this GameLevel gl, int rowNum, int position)
        {
            if (gl == null)
            {
                return;
            }

            gl.StackItem = gl.GameGrid[rowNum, position];
            ClearGridItem(gl, rowNum, position);

            gl.StackItem.GOClass.MoveSpecial(new Vector3(gl.StackItem.GOClass.transform.localPosition.x, 0.3f, gl.StackItem.GOClass.transform.localPosition.z), true, MoveReason.PutItemToStack, true);
            gl.SetLineBusy((byte)rowNum);
            // The captured rowNum lets the callback release exactly the line that was marked busy.
            gl.StackItem.GOClass.MoovmentEnd = () => { gl.ClearLineBusy((byte)rowNum); };
        }

        /// <summary>
        /// The grid item at (rowNum, position) is the eater and the stack item the food; the stack
        /// slot is emptied before consumption starts.
        /// </summary>
        public static void MooveItemFromStackAndConsume(this GameLevel gl, int rowNum, int position)
        {
            FieldItem fi = gl.GameGrid[rowNum, position];
            FieldItem fiStack = gl.StackItem;

            // Makes the stack item's sprite visible again at sorting order 0 before it is animated
            // into the eater.
            fiStack.GetSpriteRenderer.sortingOrder = 0;
            fiStack.GetSpriteRenderer.enabled = true;

            gl.StackItem = null;

            // Flags the eater straight away so PreMooveTest and CanMooveItemToStack hold off while
            // the food is on its way.
            fi.ReadyToConsumeFood = true;
            gl.LastStackItem.Add(fiStack);

            // itemFromStack = true keeps Consume from looking up grid coordinates for the food,
            // which is no longer in the grid.
            Consume(fi, fiStack, true, ConsumeInitiator.User);
        }

        /// <summary>
        /// Writes the stack item into the grid cell before it moves, so grid lookups find it at its
        /// target at once; the line stays busy until the movement ends.
        /// </summary>
        public static void MooveItemFromStack(this GameLevel gl, byte rowNum, int position)
        {
            gl.SetLineBusy(rowNum);

            gl.GameGrid[rowNum, position] = gl.StackItem;

            gl.GameGrid[rowNum, position].GOClass.MoveSpecial(GridCordToField(rowNum, position), false, MoveReason.GetItemFromStack, true, position);
            gl.GameGrid[rowNum, position].GOClass.MoovmentEnd = () => { gl.ClearLineBusy(rowNum); };

            gl.GameGrid[rowNum, position].GetSpriteRenderer.sortingOrder = 0;
            gl.StackItem = null;
        }

        /// <summary>
        /// On success freePosition is the cell just below the lowest item (its index minus 1), or
        /// the top cell when the line is empty. An occupied cell 0 fails with freePosition -1 and
        /// that item in fieldItem.
        /// </summary>
        public static bool CanMooveItemFromStack(this GameLevel gl, byte rowNum, out FieldItem fieldItem, out int freePosition)
        {
            fieldItem = null;
            freePosition = 0;

            if (EatBehaviorParams.IsItemBusy)
            {
                return false;
            }

            if (gl == null || gl.GameGrid == null || gl.StackItem == null || rowNum > gl.GameLines - 1)
            {
                return false;
            }

            // A filled cell 0 means the line has no room at all; this is checked before the busy
            // flag so the caller still gets the blocking item.
            if (gl.GameGrid[rowNum, 0] != null)
            {
                freePosition = -1;
                fieldItem = gl.GameGrid[rowNum, 0];
                return false;
            }

            if (gl.IsLineBusy(rowNum))
            {
                return false;
            }

            // Example: lowest item at index 4 gives freePosition 3, the cell directly beneath it.
            for (int i = 0; i < GameGridMaxHeight; i++)
            {
                FieldItem fi = gl.GameGrid[rowNum, i];
                if (fi != null)
                {
                    fieldItem = fi;
                    freePosition = i - 1;
                    return true;
                }
            }

            // An action bonus cannot be dropped into a completely empty line.
            if (gl.StackItem.ItemType == FieldItems.ActionBonus)
            {
                return false;
            }

            // Empty line: the item goes all the way to the top index.
            freePosition = GameGridMaxHeight - 1;
            return true;
        }

        #endregion

        /// <summary>
        /// Linear scan of the current grid, lines in order and heights from top to bottom,
        /// returning the first cell whose item Equals the value (z is always 0). Costs up to
        /// GameLines * 7 checks per call, and many methods here call it repeatedly.
        /// </summary>
        public static Coordinates? GetGridCoordinates(this FieldItem value)
        {
            if (value == null || GlobalSettings.LevelManager.CurrentLevel == null || GlobalSettings.LevelManager.CurrentLevel.GameGrid == null)
            {
                return null;
            }

            GameLevel gl = GlobalSettings.LevelManager.CurrentLevel;

            for (int x = 0; x < gl.GameLines; x++)
            {
                for (int y = GameGridMaxHeight - 1; y >= 0; y--)
                {
                    if (gl.GameGrid[x, y] == null)
                    {
                        continue;
                    }

                    if (gl.GameGrid[x, y] != null && gl.GameGrid[x, y].Equals(value))
                    {
                        return new Coordinates(x, y, 0);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Same search as GetGridCoordinates, but bounded by the array's own dimensions and
        /// scanning heights upward.
        /// </summary>
        public static Coordinates? GetGridCoordinatesOld(this FieldItem value)
        {
            if (value == null || GlobalSettings.LevelManager.CurrentLevel == null || GlobalSettings.LevelManager.CurrentLevel.GameGrid == null)
            {
                return null;
            }

            FieldItem[,] gameGrid = GlobalSettings.LevelManager.CurrentLevel.GameGrid;

            int rows = gameGrid.GetLength(0); // lines
            int columns = gameGrid.GetLength(1); // fall height

            for (int i = 0; i < rows; i++)
            {
                for (int j = 0; j < columns; j++)
                {
                    FieldItem fi = gameGrid[i, j];

                    if (fi != null && fi.Equals(value))
                    {
                        return new Coordinates(i, j, 0);
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Packs the item's cell into one int for ChainStack keys: x * 100 + 100 + y + 10, so (2,
        /// 3) gives 313. An item not found in the grid gives 0.
        /// </summary>
        public static int GetGridCoordinatesHash(this FieldItem value)
        {
            GameLevel gl = GlobalSettings.LevelManager.CurrentLevel;

            for (int x = 0; x < gl.GameLines; x++)
            {
                for (int y = GameGridMaxHeight - 1; y >= 0; y--)
                {
                    if (gl.GameGrid[x, y] == null)
                    {
                        continue;
                    }

                    if (gl.GameGrid[x, y] != null && gl.GameGrid[x, y].Equals(value))
                    {
                        return x * 100 + 100 + y + 10;
                    }
                }
            }

            return 0;
        }

        /// <summary>
        /// Empties the cell without touching the item's object; callers that move an item write its
        /// new cell first.
        /// </summary>
        public static void ClearGridItem([NotNull] this GameLevel currentLevel, int x, int y)
        {
            currentLevel.GameGrid[x, y] = null;
        }

        /// <summary>
        /// Source of chain numbers. It starts at 1, so ChainNumber &gt; 0 means an item already
        /// belongs to a marked chain (see MarkAllChainRec).
        /// </summary>
        private static int chainNumber = 1;

        /// <summary>
        /// Looks up both coordinates from the grid and delegates; food from the stack has no grid
        /// coordinates and passes null.
        /// </summary>
        public static void Consume(FieldItem monster, FieldItem food, bool itemFromStack = false, ConsumeInitiator initiator = ConsumeInitiator.System)
        {
            Coordinates? monsterCoordinates = monster.GetGridCoordinates();
            Coordinates? foodCoordinates = itemFromStack ? null : food.GetGridCoordinates();

            Consume(monster, food, monsterCoordinates, foodCoordinates, itemFromStack, initiator);
        }

        /// <summary>
        /// Either starts a food chain or does a plain consumption. The chain starts when the item
        /// one cell above the eater can eat the eater, and an action bonus never starts one. In the
        /// plain case the food moves onto the eater's cell and the actual consumption waits for
        /// that movement to end.
        /// </summary>
        public static void Consume(
            FieldItem monster, FieldItem food,
            Coordinates? monsterCoordinates, Coordinates? foodCoordinates,
            bool itemFromStack = false, ConsumeInitiator initiator = ConsumeInitiator.System)
        {
            // Holds the eaters in upward order: the original eater first, then each item that can
            // eat the one below it.
            Queue<FieldItem> foodChain = new Queue<FieldItem>(6);

            //  проверка на принадлежность к цепочке
            FieldItem itemUp = GetItemFromUp(monsterCoordinates);
            if (food.ItemType != FieldItems.ActionBonus && itemUp != null && monster.CanBeEatenBy(itemUp))
            {
                foodChain.Enqueue(monster);
                foodChain.Enqueue(itemUp);
                FieldItem current = itemUp;
                while (true)
                {
                    // Keeps climbing while each next item up can eat the current one; coordinates
                    // are looked up afresh each step.
                    FieldItem itemUpper = GetItemFromUp(current.GetGridCoordinates());

                    if (itemUpper != null && current.CanBeEatenBy(itemUpper))
                    {
                        foodChain.Enqueue(itemUpper);
                        current = itemUpper;
                    }
                    else
                    {
                        break;
                    }
                }

                ConsumeChainNew(foodChain, food, initiator);
            }
            else // Обычное съедание
            {
                // The flag stays set until the food arrives; the callback clears it along with the
                // line's busy mark.
                monster.ReadyToConsumeFood = true;
                food.GOClass.Move(GridCordToField(monsterCoordinates), MoveReason.Consume, monsterCoordinates.Value.Y);

                byte rown = (byte)monsterCoordinates.Value.X;
                // Counts the pending consumption; RealConsume lowers it again when the callback
                // runs.
                FieldItemMB.FutureConsumeCounter += 1;
                // Assigned after Move is started; the line's busy mark is released here, before
                // consumption, when the food arrives.
                food.GOClass.MoovmentEnd = () =>
                {
                    monster.ReadyToConsumeFood = false;
                    GlobalSettings.LevelManager.CurrentLevel.ClearLineBusy(rown);
                    RealConsume(monster, food, initiator);
                };
            }
        }

        /// <summary>
        /// Works through the queue one eater at a time. Each eater eats the current food, then
        /// moves one cell up onto the next eater and becomes its food. With queue [M, U1, U2] and
        /// food F: M eats F and moves to U1's cell, U1 eats M and moves to U2's cell, and U2 makes
        /// the final consumption.
        /// </summary>
        private static void ConsumeChainNew(Queue<FieldItem> foodChain, FieldItem foodInitial, ConsumeInitiator initiator)
        {
            // Two or more eaters left: this step eats without finishing the chain (lastInChain
            // false).
            if (foodChain.Count > 1) // One food, two monsters -> 1+1=2
            {
                FieldItemMB.FutureConsumeCounter += 1;
                FieldItem monster = foodChain.Dequeue();
                // Captured now, before any movement, because the callbacks need the eater's cell
                // as it was when the step began.
                Coordinates monsterCoordinates = monster.GetGridCoordinates().GetValueOrDefault();
                // The callback is attached before the food starts moving, so it is in place
                // however quickly the movement ends.
                foodInitial.GOClass.MoovmentEnd = () =>
                    {
                        RealConsume(monster, foodInitial, initiator, true, false);

                        // The recursion continues only when the eater finishes its own climb,
                        // keeping the steps strictly in order.
                        monster.GOClass.MoovmentEnd = () =>
                            {
                                ConsumeChainNew(foodChain, monster, initiator);
                            };

                        Coordinates monsterUpper = new Coordinates(monsterCoordinates.X, monsterCoordinates.Y + 1, 0);
                        monster.GOClass.Move(GridCordToField(monsterUpper), MoveReason.ConsumeToUpper, -1);
                    };

                // The food moves onto the current eater's captured cell.
                Coordinates? mc = new Coordinates(monsterCoordinates.X, monsterCoordinates.Y, 0);
                foodInitial.GOClass.Move(GridCordToField(mc), MoveReason.Consume, -1);
            }
            else // 1 food, monster
            {
                FieldItemMB.FutureConsumeCounter += 1;
                FieldItem lastMonster = foodChain.Dequeue();
                // consumerCoordinates is the food's own cell, used below to clear it from the grid
                // when it is consumed without moving.
                Coordinates monsterCoordinates = lastMonster.GetGridCoordinates().GetValueOrDefault();
                Coordinates consumerCoordinates = foodInitial.GetGridCoordinates().GetValueOrDefault();

                lastMonster.DelayBeforeExplosion = 10; // Last explodes last
                // When the food already sits on the last eater (it arrived there on the previous
                // climb), it is exploded and removed from the grid at once instead of being moved
                // again.
                if (Vector2.Distance(foodInitial.GO.transform.position, lastMonster.GO.transform.position) < 0.01f)
                {
                    foodInitial.GOClass.StartVisualExplosion(false);
                    // ClearGridItem runs before RealConsume, so the food's cell is already empty
                    // once the consumption is applied.
                    GlobalSettings.LevelManager.CurrentLevel.ClearGridItem(consumerCoordinates.X, consumerCoordinates.Y);
                    RealConsume(lastMonster, foodInitial, initiator, true);
                }
                else
                {
                    foodInitial.GOClass.MoovmentEnd = () =>
                        {
                            RealConsume(lastMonster, foodInitial, initiator, true);
                        };
                    foodInitial.GOClass.Move(GridCordToField(monsterCoordinates), MoveReason.ConsumeToUpper, -1);
                }
            }
        }

        public static int GetAndIncrementChainNumber()
        {
            return chainNumber++;
        }

        /// <summary>
        /// Applies one consumption: the food is flagged as consumed, bonus and ill status pass to
        /// the eater, and its food level grows. Chain ends and plain consumptions may start an
        /// explosion chain. Always ends by lowering FutureConsumeCounter to balance the increment
        /// made when the consumption was scheduled.
        /// </summary>
        private static void RealConsume(FieldItem monster, FieldItem food, ConsumeInitiator initiator, bool foodChain = false, bool lastInChain = true)
        {
            food.ReadyToConsume = true;
            food.ReadyToExplode = false;

            if (foodChain)
            {
                monster.FoodChainHost = true;
            }

            CheckAndTransferBonusStatus(monster, food);
            CheckAndTransferIllStatus(monster, food);

            // Eating adds the food's level plus one: an eater at 0 eating food at 1 reaches 2,
            // which meets the explosion threshold below.
            monster.FoodLevel += food.FoodLevel + 1;

            if (monster.GOClass.HasFullAnimation)
            {
                monster.GOClass.EnableFullAnimation = true;
            }

            // Action bonuses apply their own effect; intermediate chain steps (lastInChain false)
            // neither explode nor mark anything.
            if (food.ItemType == FieldItems.ActionBonus)
            {
                RealConsumeActionBonus(monster, food, initiator);
            }
            else if (lastInChain)
            {
                // Explode only first item in Food chain
                if (monster.FoodLevel >= 2)
                {
                    // A new chain number is taken before marking, so MarkAllChain spreads under
                    // that number.
                    monster.ReadyToExplode = true;
                    monster.ChainNumber = GetAndIncrementChainNumber();
                    MarkAllChain(monster, foodChain, initiator);
                }
                else if (foodChain)
                {
                    MarkAllChain(monster, true, initiator);
                }
            }

            // Decremented on every path, including action bonuses.
            FieldItemMB.FutureConsumeCounter -= 1;
        }

        /// <summary>
        /// The food's bonus always ends up cleared; the eater takes it over only when it has none
        /// of its own, otherwise the food's bonus is dropped.
        /// </summary>
        private static void CheckAndTransferBonusStatus(FieldItem monster, FieldItem food)
        {
            if (food.ContainsDroppableBonus != BonusType.NotBonus)
            {
                if (monster.ContainsDroppableBonus == BonusType.NotBonus)
                {
                    monster.ContainsDroppableBonus = food.ContainsDroppableBonus;
                }

                food.ContainsDroppableBonus = BonusType.NotBonus;
            }
        }

        /// <summary>
        /// Illness moves from the food to the eater, so the food is never left ill after being
        /// eaten.
        /// </summary>
        private static void CheckAndTransferIllStatus(FieldItem monster, FieldItem food)
        {
            if (food.IllItem)
            {
                monster.IllItem = true;
                food.IllItem = false;
            }
        }

        /// <summary>
        /// Soda lifts every line by one cell, Apple makes the eater explode, and Pepper clears the
        /// eater's whole horizontal row. Any other bonus type throws.
        /// </summary>
        private static void RealConsumeActionBonus(FieldItem monster, FieldItem food, ConsumeInitiator initiator)
        {
            switch (food.ItemBonusType)
            {
                case BonusType.Soda:
                    GlobalSettings.LevelManager.CurrentLevel.ActionBonusEffectMoveLineUP();
                    break;
                case BonusType.Apple:
                    // BonusAnyColor and ExplosiveDark eaters spread their explosion through
                    // MarkAllChain. Any other eater explodes alone and is registered as a chain of
                    // length 1.
                    monster.ReadyToExplode = true;

                    if (monster.ItemType == FieldItems.BonusAnyColor || monster.ItemType == FieldItems.ExplosiveDark)
                    {
                        monster.IgnoreChain = false;
                        monster.ChainNumber = GetAndIncrementChainNumber();
                        MarkAllChain(monster, false, ConsumeInitiator.User);
                    }
                    else
                    {
                        // IgnoreChain keeps this single explosion from being treated as part of a
                        // chain.
                        monster.IgnoreChain = true;

                        monster.GOClass.TryEatLastFood();
                        monster.ChainNumber = GetAndIncrementChainNumber();
                        monster.DelayBeforeExplosion = monster.GOClass.HasFullAnimation ? 3 : 1;
                        GlobalSettings.LevelManager.CurrentLevel.Score.RegisterChain(monster.ChainNumber, 1, false, monster, initiator);
                    }

                    break;
                case BonusType.Pepper:
                    // Only acts if the eater is still on the grid; otherwise the pepper has no
                    // effect.
                    Coordinates? coords = monster.GetGridCoordinates();


                    if (coords.HasValue)
                    {
                        monster.GOClass.TryEatLastFood();

                        int chainNum = GetAndIncrementChainNumber();
                        // The row is the eater's y index and pos its line index; both sweeps below
                        // walk the lines at that height.
                        int row = coords.Value.Y;
                        int pos = coords.Value.X;
                        int chainLength = 0;
                        monster.ChainNumber = chainNum;
                        monster.DelayBeforeExplosion = monster.GOClass.HasFullAnimation ? 3 : 1;
                        monster.FoodLevel = 0;
                        // Marks one cell of the row for explosion under the shared chain number
                        // and counts it. Empty cells are skipped without being counted.
                        // BonusAnyColor and ExplosiveDark items keep chain behaviour.
                        Action<FieldItem, int> eatRecursiveItem = (fi, cnt) =>
                            {
                                if (fi != null)
                                {
                                    chainLength += 1;
                                    fi.ReadyToExplode = true;
                                    fi.IgnoreChain = true;
                                    // The delay grows with the sweep counter, so cells farther
                                    // from the eater explode later in both directions.
                                    fi.DelayBeforeExplosion = monster.DelayBeforeExplosion + cnt;
                                    if (fi.ItemType == FieldItems.BonusAnyColor || fi.ItemType == FieldItems.ExplosiveDark)
                                    {
                                        fi.IgnoreChain = false;
                                    }

                                    fi.ChainNumber = chainNum;
                                }
                            };

                        int cntr = 0;

                        // Each sweep starts at the eater's own cell, so when the eater is not at
                        // either edge it is counted twice. With 5 full lines and pos 2, the left
                        // sweep covers 2, 1, 0 and the right sweep 2, 3, 4, giving chainLength 6.
                        if (pos > 0)
                        {
                            for (int xx = pos; xx >= 0; xx--)
                            {
                                cntr++;
                                eatRecursiveItem(GlobalSettings.LevelManager.CurrentLevel.GameGrid[xx, row], cntr);
                            }
                        }

                        cntr = 0;
                        if (pos < GlobalSettings.LevelManager.CurrentLevel.GameLines - 1)
                        {
                            // Runs after the left sweep; the eater's own cell gets counter 0 here,
                            // the first cell to its right 1.
                            for (int xx = pos; xx < GlobalSettings.LevelManager.CurrentLevel.GameLines; xx++)
                            {
                                eatRecursiveItem(GlobalSettings.LevelManager.CurrentLevel.GameGrid[xx, row], cntr);
                                cntr++;
                            }
                        }


                        GlobalSettings.InstantiateNamedPrefab(
                            "PepperExplosionEffect",
                            monster.GO.transform.position,
                            default,
                            0.4f,
                            1f);


                        SoundManager.PlaySound(Sounds.ActionBonusPepper, 0.2f);
                        // Removes the double count of the eater when both sweeps ran: the example
                        // above registers 5. With pos 0 only the right sweep runs and nothing is
                        // subtracted.
                        GlobalSettings.LevelManager.CurrentLevel.Score.RegisterChain(monster.ChainNumber, pos > 0 && pos < GlobalSettings.LevelManager.CurrentLevel.GameLines - 1 ? chainLength - 1 : chainLength, false, monster, initiator);
                    }

                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// Decides whether a chain may spread to the neighbour in the given direction. Items
        /// already carrying this chain number, or already in ChainStack (unless the current item is
        /// BonusAnyColor), are refused and ditem is set to null. Spreading is allowed on a type
        /// match, when either item is BonusAnyColor, or when the current item is ExplosiveDark. Any
        /// other refusal leaves ditem set, which MarkAllChainRec relies on.
        /// </summary>
        private static bool CanWeGoDeeper(
            Coordinates coords, FieldItems currentType, Direction direction, int chainNum, out FieldItem ditem)
        {
            ditem = GetItemFrom(direction, coords.X, coords.Y);

            if (ditem == null)
            {
                return false;
            }

            // Returning ditem as null tells the caller not to touch ChainStack for this neighbour.
            if (ditem.ChainNumber == chainNum)
            {
                ditem = null;
                return false;
            }

            if (ChainStack.ContainsKey(ditem.GetGridCoordinatesHash()) && currentType != FieldItems.BonusAnyColor)
            {
                ditem = null;
                return false;
            }


            if (ditem.ItemType == currentType)
            {
                return true;
            }

            if (currentType == FieldItems.BonusAnyColor) // Cyclone
            {
                return true;
            }

            if (ditem.ItemType == FieldItems.BonusAnyColor) // Cyclone
            {
                return true;
            }

            if (currentType == FieldItems.ExplosiveDark) // Dark
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Chain keeps spreading through neighbours; ExplosionOnly marks an item to explode and
        /// stops there.
        /// </summary>
        enum WaveType
        {
            Chain,
            ExplosionOnly
        }

        /// <summary>
        /// Called with the chain's initial type as currentType, so for an ExplosiveDark chain any
        /// neighbour that does not match and is not BonusAnyColor becomes ExplosionOnly and ends
        /// its branch.
        /// </summary>
        private static WaveType UpdateWave(WaveType currentWave, FieldItems currentType, FieldItems nextType)
        {
            if (nextType == currentType)
            {
                return WaveType.Chain;
            }

            if (currentType == FieldItems.BonusAnyColor)
            {
                return WaveType.Chain;
            }

            if (nextType == FieldItems.BonusAnyColor)
            {
                return WaveType.Chain;
            }

            if (currentType == FieldItems.ExplosiveDark)
            {
                return WaveType.ExplosionOnly;
            }

            return currentWave;
        }

        /// <summary>
        /// Visited set for one chain-marking pass, keyed by GetGridCoordinatesHash. A null value
        /// means the item was visited but is not counted in the chain length.
        /// </summary>
        private static Dictionary<int, FieldItem> ChainStack = new Dictionary<int, FieldItem>(10);

        /// <summary>
        /// Number of further quick generations allowed for 3-line levels; set by
        /// CanGenerateNewItemsQuick3 and lowered only by BurnQuickGenerationTicket.
        /// </summary>
        private static int canGenerateNewItemsQuick3Ticket = 0;

        /// <summary>
        /// Does nothing while anything is moving, exploding or being eaten. Otherwise it first
        /// packs each line's end, then closes gaps inside lines, where a landing item may be eaten
        /// by the one above it.
        /// </summary>
        public static void ItemsMoveTest(this GameLevel currentLevel)
        {
            if (currentLevel == null)
            {
                return;
            }

            if (PreMooveTest(currentLevel))
            {
                MoveItemsToLineEnd(currentLevel);
                MoveItemsIntoGaps(currentLevel);
            }
        }

        /// <summary>
        /// With an item in the stack slot, the answer depends only on that item being at rest and
        /// unflagged, and grid items are not checked. Without one, any grid item flagged to
        /// explode, chain-explode or eat blocks movement.
        /// </summary>
        private static bool PreMooveTest([NotNull] GameLevel currentLevel)
        {
            if (currentLevel.StackItem != null)
            {
                return !(currentLevel.StackItem.GOClass.IsMooving || currentLevel.StackItem.ReadyToConsume || currentLevel.StackItem.ReadyToExplode);
            }

            // Check if any item are moving, so - not to move (now)
            for (int x = 0; x < currentLevel.GameLines; x++)
            {
                for (int y = GameGridMaxHeight - 1; y >= 0; y--)
                {
                    if (currentLevel.GameGrid[x, y] == null)
                    {
                        continue;
                    }

                    if (currentLevel.GameGrid[x, y].ReadyToExplode || currentLevel.GameGrid[x, y].ChainExplode || currentLevel.GameGrid[x, y].ReadyToConsumeFood)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// For each line, shifts the lowest contiguous block of items up to the line's top end. A
        /// line is skipped when its highest item is still processing.
        /// </summary>
        private static void MoveItemsToLineEnd([NotNull] GameLevel currentLevel)
        {
            // Step #1
            for (int x = 0; x < currentLevel.GameLines; x++)
            {
                // Counts empty cells from the top index down to the first item; fiIndex is that
                // item's index.
                int emptyItems = 0;
                int fiIndex = -1;
                bool fiIsMooving = false;
                for (int y = GameGridMaxHeight - 1; y >= 0; y--)
                {
                    if (currentLevel.GameGrid[x, y] == null)
                    {
                        emptyItems++;
                        continue;
                    }

                    if (currentLevel.GameGrid[x, y].IsItemStillProcessing())
                    {
                        fiIsMooving = true;
                        break;
                    }

                    fiIndex = y;
                    break;
                }

                // Бежим вниз блоки
                if (!fiIsMooving && emptyItems > 0 && fiIndex >= 0)
                {
                    // Moving top-down is safe because every target index (y + emptyItems) is
                    // already empty. With items at 0 and 1 and 5 empty cells above, B goes from 1
                    // to 6 and A from 0 to 5. The shift stops at the first empty cell below.
                    for (int y = fiIndex; y >= 0; y--)
                    {
                        if (currentLevel.GameGrid[x, y] != null)
                        {
                            FieldItem fi = currentLevel.GameGrid[x, y];

                            fi.GOClass.Move(GridCordToField(x, y + emptyItems), MoveReason.FillEmpty, -1);
                            currentLevel.GameGrid[x, y + emptyItems] = fi;
                            currentLevel.ClearGridItem(x, y);
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Closes the first gap below the top-end block of items. Cells are skipped until the first
        /// empty one, empties are counted until the next item, and that item and the contiguous run
        /// below it move up by the gap's size.
        /// </summary>
        private static void MoveItemsIntoGaps([NotNull] GameLevel currentLevel)
        {
            for (int x = 0; x < currentLevel.GameLines; x++)
            {
                int emptyItems = 0;
                int fiIndex = -1;
                bool fiIsMooving = false;
                bool metTheEmpty = false;
                for (int y = GameGridMaxHeight - 1; y >= 0; y--)
                {
                    if (currentLevel.GameGrid[x, y] == null)
                    {
                        metTheEmpty = true;
                        emptyItems++;
                        continue;
                    }

                    // Items above the first empty cell are already in place; only items below a
                    // gap are candidates.
                    if (metTheEmpty == false)
                    {
                        continue;
                    }

                    if (currentLevel.GameGrid[x, y].IsItemStillProcessing())
                    {
                        fiIsMooving = true;
                        break;
                    }

                    fiIndex = y;
                    break;
                }

                // Бежим вниз блоки
                if (!fiIsMooving && emptyItems > 0 && fiIndex >= 0)
                {
                    for (int y = fiIndex; y >= 0; y--)
                    {
                        FieldItem fi = currentLevel.GameGrid[x, y];
                        if (fi != null)
                        {
                            bool isItemNewEaten = false;
                            FieldItem futureMonster = null;
                            // Only the topmost moved item lands next to an existing item: with a
                            // gap at 5..4 and items at 3..2, it lands at 5 beneath the item at 6.
                            if (y == fiIndex)
                            {
                                // The cell directly above the landing cell; beyond the top index
                                // SaveGetItemFromGrid gives null.
                                futureMonster = FieldLogicUtils.SaveGetItemFromGrid(x, fiIndex + emptyItems + 1);
                                isItemNewEaten = fi.CanBeEatenBy(futureMonster);
                            }

                            currentLevel.GameGrid[x, y + emptyItems] = fi;
                            currentLevel.ClearGridItem(x, y);

                            if (isItemNewEaten)
                            {
                                // The grid has already been updated, so the coordinates of the new
                                // cells are passed directly and Consume does not scan the grid for
                                // them; Consume itself moves the food.
                                Consume(futureMonster, fi, new Coordinates(x, fiIndex + emptyItems + 1, 0), new Coordinates(x, y + emptyItems, 0));
                            }
                            else
                            {
                                fi.GOClass.Move(GridCordToField(x, y + emptyItems), MoveReason.FillEmpty, -1);
                            }
                        }
                        else
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Soda effect: every item moves one cell toward the top index. Items already at the top
        /// are moved one cell past the grid, removed from it and destroyed after a delay. Does
        /// nothing while PreMooveTest fails.
        /// </summary>
        public static void ActionBonusEffectMoveLineUP([NotNull] this GameLevel currentLevel)
        {
            if (!PreMooveTest(currentLevel))
            {
                return; // Some items are moving
            }

            List<FieldItem> topElements = new List<FieldItem>(currentLevel.GameLines);
            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                // The top cell is cleared here, which frees it for the shift below.
                if (currentLevel.GameGrid[i, GameGridMaxHeight - 1] == null)
                {
                    continue;
                }

                topElements.Add(currentLevel.GameGrid[i, GameGridMaxHeight - 1]);
                // Move top line up->destroy
                currentLevel.GameGrid[i, GameGridMaxHeight - 1].GOClass.Move(GridCordToField(i, GameGridMaxHeight), MoveReason.MoveLines, -1);
                ClearGridItem(currentLevel, i, GameGridMaxHeight - 1);
            }

            // Move other lines up by one position

            int lastRow = GameGridMaxHeight - 2;
            // Heights go from GameGridMaxHeight - 2 downward, so each item moves into a cell just
            // vacated and nothing is overwritten.
            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                for (int j = GameGridMaxHeight - 1 - 1; j >= 0; j--)
                {
                    if (currentLevel.GameGrid[i, j] == null)
                    {
                        continue;
                    }

                    currentLevel.GameGrid[i, j].GOClass.Move(GridCordToField(i, j + 1), MoveReason.MoveLines, -1);
                    currentLevel.GameGrid[i, j + 1] = currentLevel.GameGrid[i, j];
                    currentLevel.ClearGridItem(i, j);
                    // Tracks the lowest height that held an item; it stays GameGridMaxHeight - 2
                    // if no item moved.
                    lastRow = Math.Min(lastRow, j);
                }
            }

            foreach (FieldItem fieldItem in topElements)
            {
                // Destroyed only after the grid no longer references them.
                fieldItem.GOClass.DestroyMeIn(3);
            }

            currentLevel.LineTimersController.ResetLineTimers();

            // The field effect is placed one cell below the lowest item that moved.
            currentLevel.EnableFieldEffectSoda(GridCordToField(0, lastRow - 1).y);
            if (currentLevel.UseSodaBonus != null)
            {
                currentLevel.UseSodaBonus();
            }
        }

        /// <summary>
        /// Instantiates an item for every cell that has a value in the level's prototype grid and
        /// places it at its field position; cells without a value stay null. The ill item is
        /// generated only after the whole grid exists.
        /// </summary>
        public static void PrepareGrid([NotNull] this GameLevel currentLevel, Transform parent)
        {
            // Create grid 
            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                for (int j = 0; j < GameGridMaxHeight; j++)
                {
                    FieldItems? protoItem = currentLevel.Settings.GameGridProto[i, j];
                    if (!protoItem.HasValue)
                    {
                        continue;
                    }

                    currentLevel.GameGrid[i, j] = FieldItemFactory.GetItemByType(
                        currentLevel.Settings.GameGridProto[i, j].Value,
                        parent);

                    currentLevel.GameGrid[i, j].GO.transform.position = GridCordToField(i, j);
                }
            }

            IllItemsController.GenerateIllItem();
        }

        /// <summary>
        /// New items need cell 0 free: with a line index only that line is checked; with the
        /// default -1 every line must be free.
        /// </summary>
        public static bool CanGenerateNewItems([NotNull] this GameLevel currentLevel, int line = -1)
        {
            if (line >= 0)
            {
                return currentLevel.GameGrid[line, 0] == null;
            }

            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                if (currentLevel.GameGrid[i, 0] != null)
                {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Decides whether new items may be generated early. Needs the field at rest and no field
        /// effect running. 3-line levels use the ticket logic. Other levels need no item at index
        /// GameGridMaxHeight - InitialLines - 1 and fewer than 12 items in total.
        /// </summary>
        public static bool CanGenerateNewItemsQuick([NotNull] this GameLevel currentLevel)
        {
            if (!PreMooveTest(currentLevel))
            {
                return false; // Some items are moving
            }

            if (currentLevel.FieldEffectInProgress)
            {
                return false;
            }

            if (currentLevel.GameLines == 3)
            {
                return CanGenerateNewItemsQuick3(currentLevel);
            }

            for (int l = 0; l < currentLevel.GameLines; l++)
            {
                // With InitialLines 2 this checks index 4 in every line.
                if (currentLevel.GameGrid[l, GameGridMaxHeight - currentLevel.Settings.InitialLines - 1] != null)
                {
                    return false; // Нельзя делать новых монстров если монстры выше, чем начальное заполнение
                }
            }

            int filedFilling = 0;
            for (int i = 0; i < GameGridMaxHeight; i++)
            {
                for (int j = 0; j < currentLevel.GameLines; j++)
                {
                    if (currentLevel.GameGrid[j, i] != null)
                    {
                        filedFilling++;
                    }
                }
            }

            int fieldFillingLimit = 12;
            if (filedFilling < fieldFillingLimit)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Each call uses up one quick-generation ticket; at zero it does nothing.
        /// </summary>
        public static void BurnQuickGenerationTicket([NotNull] this GameLevel currentLevel)
        {
            if (canGenerateNewItemsQuick3Ticket > 0)
            {
                canGenerateNewItemsQuick3Ticket--;
            }
        }

        /// <summary>
        /// While tickets remain this returns true without using one; the caller must call
        /// BurnQuickGenerationTicket.
        /// </summary>
        public static bool CanGenerateNewItemsQuick3([NotNull] this GameLevel currentLevel)
        {
            if (canGenerateNewItemsQuick3Ticket > 0)
            {
                return true;
            }

            // lowest, mid and top stand for heights GameGridMaxHeight-1, -2 and -3; each stays
            // true only when that height is empty in every line.
            bool lowest = true;
            bool mid = true;
            bool top = true;
            for (int i = 0; i < currentLevel.GameLines; i++)
            {
                lowest &= (currentLevel.GameGrid[i, GameGridMaxHeight - 1] == null);
                mid &= (currentLevel.GameGrid[i, GameGridMaxHeight - 2] == null);
                top &= (currentLevel.GameGrid[i, GameGridMaxHeight - 3] == null);
            }

            // 2 tickets when height 4 is empty everywhere, 3 if height 5 is too, 4 if height 6 is
            // too. An empty field therefore earns 4.
            int tickets = 0;
            if (top)
            {
                tickets = 2;
                if (mid)
                {
                    tickets++;
                    if (lowest)
                    {
                        tickets++;
                    }
                }
            }

            int filedFilling = 0;
            for (int j = 0; j < GameGridMaxHeight; j++)
            {
                for (int i = 0; i < currentLevel.GameLines; i++)
                {
                    if (currentLevel.GameGrid[i, j] != null)
                    {
                        filedFilling++;
                    }
                }
            }

            // If height 4 holds something, generation is still allowed while fewer than 5 items
            // are on the field, but no tickets are granted.
            int minQuickTriple = 5;
            if (!top && filedFilling < minQuickTriple)
            {
                return true;
            }

            // With height 4 empty everywhere and at most 6 items in total, the tickets are stored
            // and the next calls succeed until they are burned.
            int maxQuickTriple = 6;
            if (filedFilling <= maxQuickTriple && top)
            {
                canGenerateNewItemsQuick3Ticket = tickets;
                return true;
            }

            return false;
        }

        /// <summary>
        /// Marks every item reachable from the exploding monster under its chain number. The pass's
        /// item count, excluding entries nulled out, is then registered with the score.
        /// </summary>
        private static void MarkAllChain(FieldItem monster, bool foodChain, ConsumeInitiator initiator)
        {
            // ChainStack is cleared before and after, so each marking pass starts from an empty
            // visited set.
            ChainStack.Clear();

            // ExplosiveDark starts 2 deeper (5 instead of 3), which raises the explosion delay of
            // items marked at the start depth.
            int addDepth = monster.ItemType == FieldItems.ExplosiveDark ? 2 : 0; // Тёмная бомба
            MarkAllChainRec(monster, monster.ChainNumber, monster.ItemType, WaveType.Chain, 3 + addDepth);
            monster.FirstInChainExplosion = true;
            if (monster.ItemType == FieldItems.ExplosiveDark)
            {
                monster.DelayBeforeExplosion = 3;
            }

            GlobalSettings.LevelManager.CurrentLevel.Score.RegisterChain(
                monster.ChainNumber,
                ChainStack.Count(c => c.Value != null),
                foodChain,
                monster,
                initiator);
            monster.GOClass.TryEatLastFood();
            ChainStack.Clear();
        }

        /// <summary>
        /// Depth-first spread from startItem. Each item is recorded in ChainStack, and in Chain
        /// mode the pass recurses into every neighbour CanWeGoDeeper allows. Each item is flagged
        /// to explode with DelayBeforeExplosion = its depth, so items farther from the start
        /// explode later. Returns the item marked, or null when it was skipped.
        /// </summary>
        private static FieldItem MarkAllChainRec(
            FieldItem startItem,
            int chainNum, FieldItems initialType,
            WaveType wave, int deep)
        {
            // Guards against runaway recursion with an exception once depth exceeds 50.
            if (deep > 50)
            {
                throw new ArgumentException("AAAAA MarkAllChainRec");
            }

            if (startItem == null)
            {
                return null;
            }

            // The starting monster gets through even though its ChainNumber is already set,
            // because ChainStack holds fewer than two entries at that point.
            if (ChainStack.Count > 1 && startItem.ChainNumber > 0)
            {
                // Do not explode marked chain
                return null;
            }

            // Entries are keyed by cell, so an item reached along two paths is processed once.
            int hash = startItem.GetGridCoordinatesHash();
            if (ChainStack.ContainsKey(hash))
            {
                return null;
            }

            ChainStack[hash] = startItem;

            // ExplosionOnly items are marked to explode, kept from falling and excluded from
            // further chaining, without spreading.
            if (wave == WaveType.ExplosionOnly)
            {
                startItem.DelayBeforeExplosion = deep;
                startItem.ReadyToExplode = true;
                startItem.ReadyToFall = false;
                startItem.ChainNumber = chainNum;
                startItem.IgnoreChain = true;
                return startItem;
            }

            FieldItem[] validarrayChain = new FieldItem[8];
            Coordinates coords = startItem.GetGridCoordinates().GetValueOrDefault();
            int depthIterator = 0;

            // Walks every value of the Direction enum; only an ExplosiveDark chain keeps the four
            // diagonals.
            foreach (Direction direction in Enum.GetValues(typeof(Direction)))
            {
                if (initialType != FieldItems.ExplosiveDark)
                {
                    switch (direction)
                    {
                        case Direction.UpLeft:
                        case Direction.UpRight:
                        case Direction.DownLeft:
                        case Direction.DownRight:
                            continue;
                    }
                }

                // Non-dark chains recurse one level deeper per step (3, 4, 5, …); dark chains keep
                // the same depth.
                if (CanWeGoDeeper(coords, startItem.ItemType, direction, chainNum, out FieldItem ditem))
                {
                    ChainStack[hash] = startItem;
                    validarrayChain[depthIterator++] = MarkAllChainRec(
                        ditem,
                        chainNum,
                        startItem.ItemType,
                        UpdateWave(wave, initialType, ditem.ItemType),
                        initialType != FieldItems.ExplosiveDark ? deep + 1 : deep);
                }
                else if (ditem != null)
                {
                    // A neighbour that was visited but cannot chain from here has its entry
                    // nulled, so it stays marked but is left out of the registered chain length.
                    int hd = ditem.GetGridCoordinatesHash();
                    if (ChainStack.ContainsKey(hd))
                    {
                        ChainStack[hd] = null;
                    }
                }
            }

            // Set after the neighbours have been processed, so each item's delay is its own depth.
            startItem.DelayBeforeExplosion = deep;

            startItem.ReadyToExplode = true;
            startItem.ChainExplode = true;
            startItem.ChainNumber = chainNum;

            return startItem;
        }
    }
}
