/*
 * Turns popped creatures into falling drops and caught drops into points. RegisterChain records a
 * chain's length and whether it is a food chain; AddScoreNew, run per popped creature, spawns
 * drops through Drop; ConsumeDroped applies a drop that reaches the player. A caught coin opens a
 * ten-second window in which new jewels are worth double.
 */
using System;
using System.Collections.Generic;
using GameCore.Enums;
using GameField;
using GameField.Enums;
using UnityEngine;
using DropKind = DroppedScoreItemMB.DropKind;

namespace GameCore
{
    // Points of a level: popped creatures drop things, the player scores by catching them
    public class LevelScore
    {
        /// <summary>
        /// Points lost per caught mushroom.
        /// </summary>
        private const int BadScore = 2;
        private const float FoodChainBoostTime = 10f;

        private readonly GameLevel level;
        // chain number -> (creatures in the chain, food chain)
        private readonly Dictionary<int, TupleX<int, bool>> chains = new Dictionary<int, TupleX<int, bool>>();
        /// <summary>
        /// The Time.time value until which new jewels count double; 0 means no boost.
        /// </summary>
        private float boostEndTime;

        public Action OnDropItemCatched;
        public Action<BonusType> OnBonusItemCatched;

        public LevelScore(GameLevel level)
        {
            this.level = level;
        }

        public int CurrentPoints { get; private set; }

        public void Init()
        {
            CurrentPoints = 0;
            chains.Clear();
            boostEndTime = 0;
            // Run before play so a restarted level starts with zero points, no leftover chains and
            // no boost.
            ShowPoints();
        }

        public void RegisterChain(int chainNumber, int chainLength, bool foodChain, FieldItem monster,
            ConsumeInitiator initiator)
        {
            chains[chainNumber] = new TupleX<int, bool>(chainLength, foodChain);
            level.Stats.TotalCains++;
            level.Stats.ReportChainLength(chainLength);
        }

        // A creature pops: the first of a chain drops its jewel (and a food chain its coin),
        // a bonus creature its super food, an infected one a poisonous mushroom
        public void AddScoreNew(FieldItem exploded)
        {
            if (level.IgnoreScore)
            {
                return;
            }

            int row = exploded.GetGridCoordinates().Value.X;
            Vector3 position = exploded.GO.transform.position;

            TupleX<int, bool> chain;
            // Removing the entry keeps the rest of the chain from dropping more jewels; a creature
            // whose chain was never registered drops none.
            if (chains.TryGetValue(exploded.ChainNumber, out chain))
            {
                chains.Remove(exploded.ChainNumber);
                // Triangular points: a chain of 4 gives 4 × 5 / 2 = 10, or 20 while a boost runs.
                // The doubling is set when the jewel drops, not when it is caught.
                int points = chain.First * (chain.First + 1) / 2;
                Drop("Jewel", DropKind.Jewel, row, position, Time.time < boostEndTime ? points * 2 : points);
                if (chain.Second)
                {
                    Drop("BonusCoin", DropKind.Coin, row, position);
                }
            }

            if (exploded.ContainsDroppableBonus != BonusType.NotBonus)
            {
                Drop(exploded.ContainsDroppableBonus.ToString(), DropKind.SuperFood, row, position, 0,
                    exploded.ContainsDroppableBonus);
            }

            if (exploded.IllItem)
            {
                Drop("Mushroom", DropKind.Mushroom, row, position);
            }
        }

        public void ConsumeDroped(Collider2D other)
        {
            DroppedScoreItemMB drop = other.GetComponent<DroppedScoreItemMB>();
            // Super food is refused while the mouth is full and stays on the field; a drop that
            // Remove reports already gone is not counted again.
            if (drop == null || (drop.Kind == DropKind.SuperFood && level.StackItem != null) || !drop.Remove())
            {
                return;
            }

            switch (drop.Kind)
            {
                case DropKind.Jewel:
                    level.Stats.JewelCaught++;
                    SetPoints(CurrentPoints + drop.Points);
                    break;
                case DropKind.Coin:
                    // A second coin restarts the ten seconds instead of adding to them.
                    boostEndTime = Time.time + FoodChainBoostTime;
                    break;
                case DropKind.Mushroom:
                    AddBadScore();
                    break;
                case DropKind.SuperFood:
                    if (OnBonusItemCatched != null) OnBonusItemCatched(drop.Bonus);
                    // Returns early, so catching super food does not raise OnDropItemCatched.
                    return;
            }

            if (OnDropItemCatched != null) OnDropItemCatched();
        }

        public void AddBadScore()
        {
            // Floors at zero: 1 point minus 2 gives 0.
            SetPoints(Math.Max(0, CurrentPoints - BadScore));
        }

        private void SetPoints(int points)
        {
            CurrentPoints = points;
            level.Stats.Score = points;
            ShowPoints();
        }

        // The points bar shows the share of the level's goal (a level with no goal leaves it as it is)
        private void ShowPoints()
        {
            if (level.Settings.PointsMax == null)
            {
                return;
            }

            // The bar fills by share of the goal, capped at full: 30 of 50 gives 0.6, 70 of 50
            // gives 1.
            GameObject.Find("CanvasNew/PointsBar/pbFill").GetComponent<UnityEngine.UI.Image>().fillAmount =
                Math.Min(1f, (float) CurrentPoints / level.Settings.PointsMax.Value);
        }

        private void Drop(string prefabName, DropKind kind, int row, Vector3 position, int points = 0,
            BonusType bonus = BonusType.NotBonus)
        {
            // The named prefab must carry a DroppedScoreItemMB; Init then registers the drop in
            // its line and starts its fall.
            GlobalSettings.InstantiateNamedPrefab(prefabName, position, new Quaternion())
                .GetComponent<DroppedScoreItemMB>().Init(level, kind, row, points, bonus);
        }
    }
}
