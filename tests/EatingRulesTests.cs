using System;
using System.Linq;
using System.Threading;
using GameCore;
using GameCore.Entities;
using GameCore.Enums;
using GameField;
using GameField.Enums;
using UnityEngine;
using Xunit;

// Who eats whom, feeding until a creature pops, and what pops with it (FieldItem, FieldLogicUtils).
public class EatingRulesTests : IDisposable
{
    /// <summary>
    /// Resets the statics after each test, so the host's scene tests that run next find them as the
    /// game starts them.
    /// </summary>
    public void Dispose() => Field.Done();

    /// <summary>
    /// Every test builds its own scene. Field.Scene calls Done first, so nothing left by a failed
    /// test carries over.
    /// </summary>
    public EatingRulesTests() => Field.Scene();

    [Fact]
    public void CreaturesEatSmallerOnesWhateverTheColour_BlockersNeitherEatNorAreEaten_SuperFoodGoesToAnyone()
    {
        // rows: food; columns: eaters as the first row names them; '1' = can eat it
        string[] table =
        {
            "trgvpdw",
            "t0111110",
            "r0001110",
            "g0001110",
            "v0000010",
            "p0000010",
            "w0000000",
        };
        // The first row's letters become the eaters, so character i + 1 of a row says whether
        // eaters[i] eats that food. For example, "r0001110" means a red is eaten by v, p and d
        // only.
        var eaters = table[0].Select(Field.Item).ToArray();
        foreach (var row in table.Skip(1))
        {
            var food = Field.Item(row[0]);
            for (var i = 0; i < eaters.Length; i++)
                Assert.True(food.CanBeEatenBy(eaters[i]) == (row[i + 1] == '1'), row[0] + " eaten by " + table[0][i]);
        }
        // The blocker is among the eaters, so every super food must be edible even by it.
        foreach (var superFood in new FieldItem[] { new ItemBonusApple(null), new ItemBonusPepper(null), new ItemBonusSoda(null) })
            Assert.All(eaters, e => Assert.True(superFood.CanBeEatenBy(e)));
        // The multicolor has no row in the table. It is only checked here, against the bomber.
        Assert.True(Field.Item('a').CanBeEatenBy(Field.Item('d')));
        Assert.False(Field.Item('w').CanBeMooved);
        Assert.True(Field.Item('d').CanBeMooved);
    }

    [Fact]
    public void ACreaturePopsOnItsSecondMeal_AFullOneCountsAsTwo_InfectionAndSuperFoodPassToTheEater()
    {
        var level = Field.Level("r", "", "g");
        var sick = Field.Item('t');
        // Infection and a droppable Apple ride on the food. Both must move to the eater and leave
        // the food.
        sick.IllItem = true;
        sick.ContainsDroppableBonus = BonusType.Apple;
        Field.Feed(level, sick, 0);
        var eater = level.GameGrid[0, 0];
        Assert.Equal(1, eater.FoodLevel);
        Assert.False(eater.ReadyToExplode);
        Assert.True(eater.IllItem && !sick.IllItem);
        Assert.Equal(BonusType.Apple, eater.ContainsDroppableBonus);
        Assert.Equal(BonusType.NotBonus, sick.ContainsDroppableBonus);
        // A second tiny brings the red from FoodLevel 1 to ready to pop.
        Field.Feed(level, Field.Item('t'), 0);
        Assert.True(eater.ReadyToExplode);

        // A tiny already at FoodLevel 1 counts as two meals, so the green pops on its first meal.
        // That makes the test's second chain.
        var full = Field.Item('t');
        full.FoodLevel = 1;
        Field.Feed(level, full, 2);
        Assert.True(level.GameGrid[2, 0].ReadyToExplode);
        Assert.Equal(2, level.Stats.TotalCains);
        Assert.Empty(Field.Errors);
    }

    // A creature's moves into and out of the mouth (FieldItemMB.MoveSpecial): one spat out looks spat on the move
    // that follows, each time it is spat; one whose move is never ended by the mouth's animation stops after 1.5 s.
    [Fact]
    public void ASpatCreatureLooksSpatEachTime_AMoveTheMouthNeverEndsStopsAfterOneAndAHalfSeconds()
    {
        var red = GlobalSettings.MonsterStorageStatic.First(m => m.MonsterType == FieldItems.SmallRed).Sprites;
        foreach (var state in new[] { FieldItemMB.ItemVisualState.MoveLine, FieldItemMB.ItemVisualState.Ungrab })
            red.Add(new SpriteStateItem { State = state, FrameDelay = 0.1f, Sprites = new[] { new Sprite { name = state.ToString() } } });
        var item = Field.Level("r").GameGrid[0, 0];
        EatBehaviorParams.Reset(); // no moves wait for the mouth, as PlayerMB starts it
        for (var spit = 0; spit < 2; spit++)
        {
            item.GOClass.MoveSpecial(item.GO.transform.position, false, MoveReason.GetItemFromStack);
            // The spit is ended by hand: the direction is set to UnGrab and the queued callback is
            // run as the mouth's animation would.
            EatBehaviorParams.Direction = GrabDirection.UnGrab;
            EatBehaviorParams.FieldItemMBQueue.Dequeue()(); // the spit's animation ends
            item.GOClass.Move(item.GO.transform.position - new Vector3(0, 1, 0), MoveReason.MoveLines);
            // The Ungrab sprite must already show one frame into the next line move. The loop
            // checks that this happens on both spits.
            EngineLoop.RunFrame();
            Assert.Equal("Ungrab", item.GetSpriteRenderer.sprite.name);
            EngineLoop.Run(1f);
        }

        var ended = false;
        // Nothing takes this move off the queue, so only the time limit can end it.
        item.GOClass.MoveSpecial(item.GO.transform.position + new Vector3(0, 1, 0), true, MoveReason.PutItemToStack);
        item.GOClass.MoovmentEnd = () => ended = true;
        EngineLoop.Run(0.5f);
        Assert.True(item.GOClass.IsMooving);
        // The 1.5 s limit follows the wall clock, so the test sleeps in real time rather than
        // running game frames.
        Thread.Sleep(1600);
        EngineLoop.RunFrame();
        Assert.True(ended && !item.GOClass.IsMooving);
        Assert.Empty(Field.Errors);
    }

    // The food is spat at line 0's lowest creature. Grids: lines split by ',', creatures from the player's side up;
    // expected: the grid after it, upper case where a creature pops (its chain is the level's largest).
    [Theory]
    [InlineData("full tiny", "rt,r,g", "Rt,R,g")] // same colour touching pops together
    [InlineData("full tiny", "rt,r,a,g,v", "Rt,R,A,G,v")] // a multicolor links other colours
    [InlineData("full tiny", "dt,rgp,g", "DT,RGp,g")] // a bomber pops all around it, diagonals too
    [InlineData("full tiny", "gv", ".V")] // food chain: the green, full, is eaten by the violet above, which pops
    [InlineData("Apple", "r,r", "R,r")] // pops just that one
    [InlineData("Apple", "w", "W")] // a power food gets rid of a blocker
    [InlineData("Pepper", "rt,g,vp", "Rt,G,Vp")] // pops its row across the lines
    [InlineData("Soda", "r,tg", ".r,.tg")] // all crawl one row upward
    public void FeedingPopsWhatTheRulesSay(string food, string grid, string expected)
    {
        var level = Field.Level(grid.Split(','));
        FieldItem item = food == "Apple" ? new ItemBonusApple(null)
            : food == "Pepper" ? new ItemBonusPepper(null)
            : food == "Soda" ? new ItemBonusSoda(null) { FoodLevel = -1 } // as LevelBuilder.OnUserGrabBonus makes it
            : Field.Item('t');
        // A full tiny counts as two meals, so the first creature that eats it pops at once.
        if (food == "full tiny") item.FoodLevel = 1;
        Field.Feed(level, item, 0);
        var lines = expected.Split(',');
        for (var x = 0; x < lines.Length; x++)
            for (var y = 0; y < 7; y++)
            {
                // Cells past the end of an expected line must be empty. Each line is checked
                // through all seven rows.
                var c = y < lines[x].Length ? lines[x][y] : '.';
                var fi = level.GameGrid[x, y];
                Assert.True(c == '.' ? fi == null : fi != null && fi.ItemType == Field.Type(char.ToLower(c))
                    && fi.ReadyToExplode == char.IsUpper(c), food + " " + grid + ": " + x + "," + y);
            }
        // The capitals in expected must add up to the level's largest chain. For example, "Rt,R,g"
        // means 2.
        Assert.Equal(expected.Count(char.IsUpper), level.Stats.LargestChain);
        Assert.Empty(Field.Errors);
    }
}
