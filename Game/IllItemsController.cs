using System;
using System.Collections.Generic;
using GameCore;
using GameCore.Enums;
using GameCore.Tools;
using GameField;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.SceneManagement;
using Random = UnityEngine.Random;

/// <summary>
/// Spreads illness between field items and charges a bad score while an ill item sits in the stack.
/// </summary>
public class IllItemsController : MonoBehaviour {
	private GameLevelSettings currentLevelSettings;
	private GameLevel currentLevel;

	WeakReference bonusItemHolder;
	private float dt;
	private float spreadTimer;
	private float illHoldTimer;
	private const float SpreadInterval = 0.1f;

	/// <summary>
	/// Зараза дозволена на поточному рівні?
	/// </summary>
	private bool illItemsAllowed;
	
	/// <summary>
	/// Старт контроллера
	/// * приєднати до глобальної моделі
	/// * завантажити настройки
	/// </summary>
	[UsedImplicitly]
	private void Start () {
		GlobalSettings.IllItemsController = this;
		currentLevel = GlobalSettings.LevelManager.CurrentLevel;
		currentLevelSettings = currentLevel.Settings;
        
		illItemsAllowed = currentLevelSettings.IllItemsAllowed;
		
		if (!illItemsAllowed) return;
	}

	/// <summary>
	/// Апдейт контроллера
	/// </summary>
	[UsedImplicitly]
	void Update () {
		//якщо не маємо бонуси, виходимо
		if (!currentLevelSettings.BonusGenerationEnabled || !illItemsAllowed || GlobalSettings.IsGameOnPause) return;
		dt += Time.deltaTime;
		spreadTimer += Time.deltaTime;
		
		//поширення зарази (раз на 0.1с)
		if (spreadTimer > SpreadInterval)
		{
			IllSpread();
			// The timer is reset to zero rather than reduced, so passes run at most once a frame
			// and a little over 0.1 s apart.
			spreadTimer = 0;
		}
		
		//якщо примарний оббєкт є порожній, відлічується час коли він порожній
		//якщо час закінчується ми хіряємо очки 
		//якщо не порожнє час скидається
		if (currentLevel.StackItem !=null && currentLevel.StackItem.IllItem && !currentLevel.StackItem.IsItemStillProcessing())
		{
			// Each 1.5 s that an ill, idle stack item stays there adds one bad score. Any other
			// state restarts the count.
			illHoldTimer += Time.deltaTime;
			if (illHoldTimer > 1.5f)
			{
				currentLevel.Score.AddBadScore();
				illHoldTimer = 0;
			}
			
		}
		else
		{
			illHoldTimer = 0;
		}
		
	}
	
	public static void GenerateIllItem()
	{
		var level = GlobalSettings.LevelManager.CurrentLevel;
		//бонуси заборонені? виходимо
		if (!level.Settings.BonusGenerationEnabled || !level.Settings.IllItemsAllowed || GlobalSettings.IsGameOnPause)
			return;


		var fieldItems = new List<FieldItem>(30);
		// Only column 6 of each line is a candidate.
		int li = 6;

		//знаходим можливі кандидати
		//бонус стіна для хробака - ні
		for (var i = 0; i < level.GameLines; i++)
		{
			if (level.GameGrid[i, li] == null) continue;
			if (level.GameGrid[i, li].IsItemStillProcessing()) {}
			if (level.GameGrid[i, li].IllItem) continue;
			if (level.GameGrid[i, li].ItemType == FieldItems.BonusWall) continue;
			fieldItems.Add(level.GameGrid[i, li]);
		}

		int infectedCount = 0;
		//шанс прибуття
		float illItemChance = level.Settings.IllItemChance;
		
		//тасуєм листок
		fieldItems.Shuffle();
        
		//бонуси із шансом заражаються
		foreach (var item in fieldItems)
		{
			//не більше 2 бонусів одночасно 
			if (infectedCount >= 2) return;

			// The roll is 1..100 inclusive, so IllItemChance acts as a percentage: 30 infects
			// about 30% of candidates, and 0 infects none.
			int chance = Random.Range(1, 101);
			if (illItemChance >= chance)
			{
				item.IllItem = true;
				//затримка поширення
				item.IllSpreadDelay = 10 * Random.Range(
					(int)level.Settings.IllItemSpreadDelayMin,
					(int)level.Settings.IllItemSpreadDelayMax
					);
				infectedCount++;
			}
		}
	}

	/// <summary>
	/// Помітити дану лушку захарофєм
	/// </summary>
	/// <param name="item"></param>
	public void MarkItemWithIllnes(FieldItem item)
	{
		// зазначаємо даний бонус та включаємо
		item.IllItem = true;
		// The delay counts spread passes. Min 2 and max 5 give 20..40 passes, about 2..4 s,
		// because Random.Range(int, int) excludes max.
		item.IllSpreadDelay = 10 * 
			Random.Range(
			(int)currentLevelSettings.IllItemSpreadDelayMin, 
			(int)currentLevelSettings.IllItemSpreadDelayMax );

		dt = 0;
	}
    
	
	/// <summary>
	/// Поширити зарозу!
	/// </summary>
	private void IllSpread()
	{
		for (var line = 0; line < currentLevel.GameLines; line ++)
		{
			for (var col = 0; col < 7; col ++)
			{
				if (currentLevel.GameGrid[line, col] == null) continue;

				try
				{
					if (!currentLevel.GameGrid[line, col].IllItem || currentLevel.GameGrid[line, col].IsItemStillProcessing()) continue;
				}
				catch (Exception e)
				{
					Debug.Break();
				}

				

				//якщо все ще затримка поширення, зменшуємо
				if (currentLevel.GameGrid[line, col].IllSpreadDelay > 0)
				{
					// Each pass takes one step off the delay before the item may spread.
					currentLevel.GameGrid[line, col].IllSpreadDelay--;
					continue;
				}
				
				//встановлюємо затримку
				currentLevel.GameGrid[line, col].IllSpreadDelay = 10 * Random.Range(
				(int)currentLevelSettings.IllItemSpreadDelayMin,
				(int)currentLevelSettings.IllItemSpreadDelayMax);
				
				//знаходимо сусідів
				FieldItem up = FieldLogicUtils.GetItemFromUp(line, col);
				FieldItem right = FieldLogicUtils.GetItemFromRight(line, col);
				FieldItem down = FieldLogicUtils.GetItemFromDown(line, col);
				FieldItem left = FieldLogicUtils.GetItemFromLeft(line, col);

				// An item with no neighbour at all keeps its renewed delay and spreads nothing.
				if (up == null && left == null && down == null && right == null)
					continue;

				var rndList = new NotEmptyList<FieldItem>(4) {
					up, 
					left, 
					down, 
					right
				};

				// At most one neighbour is tried per pass. Bonuses, walls and already ill items
				// are never infected this way.
				var item = rndList[Random.Range(0, rndList.Count)];
			
				//якщо не хворий, не пустий, то заражаємо
				if (!item.IllItem && item.ItemBonusType == BonusType.NotBonus && item.ItemType != FieldItems.BonusWall)
				{
					item.IllItem = true;
					// Neighbours get a longer delay: min 2 and max 5 give 7*2+1=15 up to 14*4+1=57
					// passes. The +1 keeps the delay above zero.
					item.IllSpreadDelay = Random.Range(7, 15) * Random.Range( (int)currentLevelSettings.IllItemSpreadDelayMin, (int)currentLevelSettings.IllItemSpreadDelayMax) + 1;
				}
			}
		}
	}
}
