using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Enums;
using GameField;
using GameField.Enums;
using UnityEngine;
using Xunit;

// Points of a level (LevelScore): popped creatures drop jewels, coins, super foods and mushrooms; catching them scores.
public class ScoreTests : IDisposable
{
    public void Dispose() => Field.Done();

    readonly GameLevel level;

    public ScoreTests()
    {
        Field.Scene();
        level = Field.Level("rrr", "g", "v", "p");
    }

    // Pops the creatures of a line as one chain of that length, as LevelBuilder does; returns what the line drops.
    List<DroppedScoreItemMB> Pop(int line, int chainLength, bool foodChain = false)
    {
        // A new chain number on each call keeps each popped line a separate chain. Every creature
        // of the line is tagged with it before its score is added.
        var chain = FieldLogicUtils.GetAndIncrementChainNumber();
        level.Score.RegisterChain(chain, chainLength, foodChain, level.GameGrid[line, 0], ConsumeInitiator.User);
        Field.InFrame(() =>
        {
            // The loop walks the line from y 0 up to the first empty cell, so chainLength can
            // differ from the number of creatures scored.
            for (var y = 0; level.GameGrid[line, y] != null; y++)
            {
                level.GameGrid[line, y].ChainNumber = chain;
                level.Score.AddScoreNew(level.GameGrid[line, y]);
            }
        });
        // A line that dropped nothing has no BonusRegistry entry and gives an empty list.
        return level.BonusRegistry.TryGetValue(line, out var drops) ? drops.ToList() : new List<DroppedScoreItemMB>();
    }

    void Catch(DroppedScoreItemMB drop) => level.Score.ConsumeDroped(drop.GetComponent<Collider2D>());

    [Fact]
    public void AChainDropsOneJewelWorthMoreTheLongerTheChain_EachCaughtOnce()
    {
        var caught = 0;
        level.Score.OnDropItemCatched = () => caught++;
        var big = Pop(0, 3).Single();
        var small = Pop(1, 1).Single();
        Assert.Equal(DroppedScoreItemMB.DropKind.Jewel, big.Kind);
        Assert.True(big.Points > small.Points && small.Points > 0);
        // The big jewel is caught twice but counted once, so the points, JewelCaught and the
        // callback all reflect two catches.
        Catch(big);
        Catch(big);
        Catch(small);
        Assert.Equal(big.Points + small.Points, level.Score.CurrentPoints);
        Assert.Equal(level.Score.CurrentPoints, level.Stats.Score);
        Assert.Equal(2, level.Stats.JewelCaught);
        Assert.Equal(2, caught);
        Assert.Equal(2, level.Stats.TotalCains);
        Assert.Equal(3, level.Stats.LargestChain);

        // With IgnoreScore set, popping drops nothing.
        level.IgnoreScore = true;
        Assert.Empty(Pop(2, 1));
    }

    [Fact]
    public void AFoodChainCoinDoublesJewelsForTenSeconds()
    {
        var drops = Pop(0, 1, true);
        var coin = drops.Single(d => d.Kind == DroppedScoreItemMB.DropKind.Coin);
        var plain = drops.Single(d => d.Kind == DroppedScoreItemMB.DropKind.Jewel).Points;
        // Catching the coin adds no points. Jewels popped after it are worth twice the plain
        // value, until 10.5 seconds of frames have passed.
        Catch(coin);
        Assert.Equal(0, level.Score.CurrentPoints);
        Assert.Equal(2 * plain, Pop(1, 1).Single().Points);
        EngineLoop.Run(10.5f);
        Assert.Equal(plain, Pop(2, 1).Single().Points);
    }

    [Fact]
    public void MushroomsCostPointsDownToZero_SuperFoodGoesOnlyIntoAnEmptyMouth()
    {
        Catch(Pop(0, 2).Single());
        var points = level.Score.CurrentPoints;
        level.GameGrid[1, 0].IllItem = true;
        level.GameGrid[2, 0].IllItem = true;
        level.GameGrid[3, 0].ContainsDroppableBonus = BonusType.Pepper;
        var mushroom = Pop(1, 1).Single(d => d.Kind == DroppedScoreItemMB.DropKind.Mushroom);
        Catch(mushroom);
        Assert.True(level.Score.CurrentPoints < points);
        // Five bad scores take the points to zero, and a further mushroom leaves them at zero
        // instead of going below.
        for (var i = 0; i < 5; i++) level.Score.AddBadScore();
        Assert.Equal(0, level.Score.CurrentPoints);
        Catch(Pop(2, 1).Single(d => d.Kind == DroppedScoreItemMB.DropKind.Mushroom));
        Assert.Equal(0, level.Score.CurrentPoints);

        var got = new List<BonusType>();
        level.Score.OnBonusItemCatched = got.Add;
        var food = Pop(3, 1).Single(d => d.Kind == DroppedScoreItemMB.DropKind.SuperFood);
        // With a creature in StackItem, the catch reports no bonus. After StackItem is cleared,
        // catching the same drop again reports Pepper.
        level.StackItem = Field.Item('t');
        Catch(food);
        Assert.Empty(got);
        level.StackItem = null;
        Catch(food);
        Assert.Equal(new[] { BonusType.Pepper }, got);
        Assert.Empty(Field.Errors);
    }
}
