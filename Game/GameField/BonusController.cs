/*
 * Places at most one droppable bonus at a time on the current level's grid and removes it when its
 * lifetime runs out. Start takes the level settings, collects the bonus types allowed there, and
 * registers itself in GlobalSettings so tutorial actions can place bonuses too. Update advances
 * one timer only while generation is enabled, some type is allowed and the game is not paused. The
 * same timer measures the wait before a bonus appears and that bonus's lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Enums;
using JetBrains.Annotations;
using UnityEngine;

namespace GameField
{
    public class BonusController : MonoBehaviour
    {
        private GameLevelSettings currentLevelSettings;
        private GameLevel currentLevel;

        private WeakReference bonusItemHolder;
        private bool bonusItemExist;
        private bool bonusAllowed;
        /// <summary>
        /// Filled in Start with every BonusType except NotBonus and those listed in
        /// BonusTypeRestrictions; PutBonusIntoFieldItem picks from it uniformly.
        /// </summary>
        private List<BonusType> allowedBonusTypes = new List<BonusType>(2);

        /// <summary>
        /// Reset whenever a bonus is placed or removed, so it counts either the wait or the
        /// lifetime, depending on bonusItemExist.
        /// </summary>
        private float dt;

        [UsedImplicitly]
        private void Start()
        {
            currentLevel = GlobalSettings.LevelManager.CurrentLevel;
            currentLevelSettings = currentLevel.Settings;

            // get of allowed bonus types
            foreach (BonusType t in Enum.GetValues(typeof (BonusType)))
            {
                if (t == BonusType.NotBonus) 
                    continue; // since we don't need this element
                if (!currentLevelSettings.BonusTypeRestrictions.Contains(t))
                    allowedBonusTypes.Add(t);
            }

            // If every type is restricted, Update returns early on every frame and no bonus is
            // ever generated.
            bonusAllowed = allowedBonusTypes.Count > 0;

            // PlayerActionSetBonusToFieldItem reaches this instance through this field.
            GlobalSettings.BonusController = this;
        }

        [UsedImplicitly]
        private void Update() 
        {
            // Checked before dt grows, so paused time counts toward neither the delay nor the
            // lifetime.
            if (!currentLevelSettings.BonusGenerationEnabled || !bonusAllowed || GlobalSettings.IsGameOnPause)
                return;

            dt += Time.deltaTime;

            if (bonusItemExist)
            {
                if (dt > currentLevelSettings.BonusGenerationLifetime)
                {
                    DestroyBonusAndUnregister();
                }
            }
            else
            {
                if (dt > currentLevelSettings.BonusGenerationDelay)
                {
                    GenerateAndRegisterBonusItem();
                }
            }

        }

        private void DestroyBonusAndUnregister()
        {
            // A live target is cleared directly; otherwise every cell of the GameLines by 7 grid
            // is scanned and any bonus still found is cleared.
            if (bonusItemHolder.IsAlive)
            {
                ((FieldItem) bonusItemHolder.Target).ContainsDroppableBonus = BonusType.NotBonus;
            }
            else
            {
                // в случае, если мы удалили все ячейки с бонусом, но красный квадрат стал толстым,
                // для этого нужно выполнить шаг различающий __симптомы__ обмана (WeakReference обрезало,
                // а бонус в ячейке есть) и защитить от его появления перебирая все ячейки на предмет
                // поиска уничтоженного бонуса

                // (сорян за рвение к оптимизации до обнаруженния косяка в отображении
                // толстого бордера вокруг ячейки с пропавшим бонусом((( )
                for (int line = 0; line < currentLevel.GameLines; ++line)
                    for (int elem = 0; elem < 7; ++elem)
                    {
                        if (currentLevel.GameGrid[line, elem] == null) 
                            continue;
                        if (currentLevel.GameGrid[line, elem].ContainsDroppableBonus != BonusType.NotBonus)
                        {
                            currentLevel.GameGrid[line, elem].ContainsDroppableBonus = BonusType.NotBonus;
                        }
                    }
            }
            bonusItemHolder = null;
            bonusItemExist = false;
            dt = 0;
        }

        private void GenerateAndRegisterBonusItem()
        {
            List<FieldItem> potentialBonusHolder = new List<FieldItem>(30);

            for (int line = 0; line < currentLevel.GameLines; ++line)
            {
                for (int elem = 0; elem < 7; ++elem)
                {
                    if (currentLevel.GameGrid[line, elem] == null) 
                        continue;
                    // Items that are about to be consumed, about to explode, or ill cannot receive
                    // a bonus.
                    if (currentLevel.GameGrid[line, elem].ReadyToConsume ||
                        currentLevel.GameGrid[line, elem].ReadyToExplode ||
                        currentLevel.GameGrid[line, elem].IllItem)
                        continue;
                    potentialBonusHolder.Add(currentLevel.GameGrid[line, elem]);
                }
            }
            
            if (potentialBonusHolder.Count > 0)
            {
                PutBonusIntoFieldItem(potentialBonusHolder [UnityEngine.Random.Range(0, potentialBonusHolder.Count)]);
            }
            else
            {
                // With no candidate, the next try comes after half the delay: for a delay of 10 s,
                // dt becomes 5 and another 5 s must pass.
                dt = currentLevelSettings.BonusGenerationDelay / 2;
            }
        }

        public void PutBonusIntoFieldItem(FieldItem fieldItem)
        {
            fieldItem.ContainsDroppableBonus = allowedBonusTypes[UnityEngine.Random.Range(0, allowedBonusTypes.Count)];

            // Replaces the tracked holder and restarts the lifetime timer, whether the call came
            // from Update or from a tutorial action.
            bonusItemHolder = new WeakReference(fieldItem);
            bonusItemExist = true;
            dt = 0;
        }
    }
}
