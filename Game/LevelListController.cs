/*
 * Builds the scrollable level-select list for the game mode last chosen in the menu. Awake sets
 * the page title, and Start reads child positions from the item template, clones one item per
 * level status and attaches a click action to playable items. EnableViewPort then re-enables the
 * list, after which Update slowly scrolls it toward the last passed level. Update also handles
 * leaving to the main menu and pane moves requested through MoveContentPane.
 */
using GameCore;
using GameCore.Enums;
using System;
using System.Collections;
using System.Collections.Generic;
using JetBrains.Annotations;
using UnityEngine;
using UnityEngine.UI;


public class LevelListController : MonoBehaviour {

	public GameObject ListRoot;

    public GameObject ItemTemplate;
    public GameObject ItemTemplateTutorial;

	public Text PageTitle;

	public ScrollRect ScrollRect;
	public GameObject LoadingPanel;

	public TutorialListItemHelper[] Tutorials;

	[UsedImplicitly]
	void Awake ()
	{
		// Any mode other than these three throws, so the list scene requires a list-capable mode.
		switch (GlobalSettings.LastSelectedGameMode)
		{
			case GameMode.Adventure:
				PageTitle.text = Localisation.GetString(CommonStrings.AdventureMode);
				break;
			case GameMode.Puzzle:
				PageTitle.text = Localisation.GetString(CommonStrings.PuzzleMode);
				break;
			case GameMode.Tutorial:
				PageTitle.text = Localisation.GetString(CommonStrings.Tutorials);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
	}

	// Use this for initialization
	void Start ()
	{
		// Child indices come from ItemTemplate only and are reused on tutorial clones, so both
		// templates must keep imgLvlDone, imgLock, txt and Button in the same sibling order.
		indImgLvlDone = ItemTemplate.transform.FindChild("imgLvlDone").GetSiblingIndex();
		indImgLock = ItemTemplate.transform.FindChild("imgLock").GetSiblingIndex();
		indTxt = ItemTemplate.transform.FindChild("txt").GetSiblingIndex();
		indButton = ItemTemplate.transform.FindChild("Button").GetSiblingIndex();

		var lrt = ListRoot.transform;
		// The first existing child of the list root is kept here and destroyed once the list is
		// shown again.
		empty = lrt.GetChild(0);

		//prepare and Fill levels list
		PrepareAndFillLevelList(lrt);

		StartCoroutine(EnableViewPort());
	}

    private void PrepareAndFillLevelList(Transform lrt)
    {
        ILevelsDataProvider data = new GameLevelsData();
		var statuses = data.GetLevelAvailabilityStatuses(GlobalSettings.LastSelectedGameMode);
	    totalCount = statuses.Count;

		string lvlNamePref = null;
		var stars = new Image[3];
		switch (GlobalSettings.LastSelectedGameMode)
		{
			case GameMode.Adventure:
				var v3 = ListRoot.transform.localPosition;
				v3.x = 70f;
				ListRoot.transform.localPosition = v3;
				lvlNamePref = Localisation.GetString(CommonStrings.LevelPrefix);
				break;
			case GameMode.Puzzle:
				lvlNamePref = Localisation.GetString(CommonStrings.LevelPrefix);
				break;
			case GameMode.Tutorial:
				lvlNamePref = Localisation.GetString(CommonStrings.TutorialPrefix);
				break;
			default:
				throw new ArgumentOutOfRangeException();
		}
		foreach (var status in statuses)
        {
            // Tutorial numbers are 1-based: number 1 reads TutorialNames[0], and a passed tutorial
            // uses Tutorials[0].Icon.
            string lvlName = lvlNamePref + status.Number;
			// lvlnum is declared inside the loop body, so each button's lambda captures its own
			// level number. The mode, by contrast, is read when the button is clicked.
			int lvlnum = status.Number;
			if (GlobalSettings.LastSelectedGameMode == GameMode.Tutorial)
			{
				lvlName = GameLevelsData.TutorialNames[lvlnum - 1];
			}
			switch (status.Availability)
			{
				// A playable item hides the done and lock images. Puzzle items also reset all
				// three stars to empty white sprites. The shared stars array is only scratch space
				// per item.
				case LevelAvailability.Avail:
					var availableItem = GetListItemTemplate();
					availableItem.transform.GetChild(indImgLvlDone).gameObject.SetActive(false);
					availableItem.transform.GetChild(indImgLock).gameObject.SetActive(false);
					availableItem.transform.GetChild(indTxt).gameObject.GetComponent<Text>().text = lvlName;
					availableItem.transform.GetChild(indButton).gameObject.GetComponent<Button>().onClick.AddListener(
						() => PrepareDataAndLoadLevel(lvlnum, GlobalSettings.LastSelectedGameMode));

					if (GlobalSettings.LastSelectedGameMode == GameMode.Puzzle)
					{
						Transform sp = availableItem.transform.FindChild("StarPuzzlePanel");
						stars[0] = sp.GetChild(0).GetComponent<Image>();
						stars[1] = sp.GetChild(1).GetComponent<Image>();
						stars[2] = sp.GetChild(2).GetComponent<Image>();

						stars[0].color = Color.white;
						stars[1].color = Color.white;
						stars[2].color = Color.white;

						stars[0].sprite = StarEmpty;
						stars[1].sprite = StarEmpty;
						stars[2].sprite = StarEmpty;
					}

					availableItem.transform.SetParent(lrt, false);
					break;
				// A passed item keeps its done image and hides only the lock. Puzzle stars fill
				// from the left to match status.Stars.
				case LevelAvailability.Passed:
					var passedItem = GetListItemTemplate();
					if (GlobalSettings.LastSelectedGameMode == GameMode.Tutorial)
					{
						passedItem.transform.GetChild(indImgLvlDone).GetComponent<Image>().sprite = Tutorials[lvlnum - 1].Icon;
					}
					passedItem.transform.GetChild(indImgLock).gameObject.SetActive(false);
					passedItem.transform.GetChild(indTxt).gameObject.GetComponent<Text>().text = lvlName;
					passedItem.transform.SetParent(lrt, false);

					passedItem.transform.GetChild(indButton).gameObject.GetComponent<Button>().onClick.AddListener(
						() => PrepareDataAndLoadLevel(lvlnum, GlobalSettings.LastSelectedGameMode));

					if (GlobalSettings.LastSelectedGameMode == GameMode.Puzzle)
					{
						Transform sp = passedItem.transform.FindChild("StarPuzzlePanel");
						stars[0] = sp.GetChild(0).GetComponent<Image>();
						stars[1] = sp.GetChild(1).GetComponent<Image>();
						stars[2] = sp.GetChild(2).GetComponent<Image>();

						stars[0].color = Color.white;
						stars[1].color = Color.white;
						stars[2].color = Color.white;

						switch (status.Stars)
						{
							case PuzzleStar.None:
								stars[0].sprite = StarEmpty;
								stars[1].sprite = StarEmpty;
								stars[2].sprite = StarEmpty;
								break;
							case PuzzleStar.One:
								stars[0].sprite = StarFill;
								stars[1].sprite = StarEmpty;
								stars[2].sprite = StarEmpty;
								break;
							case PuzzleStar.Two:
								stars[0].sprite = StarFill;
								stars[1].sprite = StarFill;
								stars[2].sprite = StarEmpty;
								break;
							case PuzzleStar.Three:
								stars[0].sprite = StarFill;
								stars[1].sprite = StarFill;
								stars[2].sprite = StarFill;
								break;
							default:
								throw new ArgumentOutOfRangeException();
						}
					}

					// Counts passed levels as the scroll target. For example, 5 passed levels
					// become 3 after the loop, so the list stops two items short. Tutorial mode
					// resets it to 0.
					lastAvailLvl++;
					break;
				// A locked item keeps its lock image and gets no click listener.
				case LevelAvailability.Locked:
					var lockedItem = GetListItemTemplate();
					lockedItem.transform.GetChild(indImgLvlDone).gameObject.SetActive(false);
					lockedItem.transform.GetChild(indTxt).gameObject.GetComponent<Text>().text = lvlName;
					lockedItem.transform.SetParent(lrt, false);

					break;
				// The item's text is replaced by the unlock caption, and a click reports to the
				// server and opens an external URL instead of loading a level.
				case LevelAvailability.NotAvailInFree:
					var unlockItem = GetListItemTemplate();
					unlockItem.transform.GetChild(indImgLvlDone).gameObject.SetActive(false);
					unlockItem.transform.GetChild(indImgLock).gameObject.SetActive(false);
					unlockItem.transform.GetChild(indTxt).gameObject.GetComponent<Text>().text = Localisation.GetString(CommonStrings.Unlock);
					unlockItem.transform.SetParent(lrt, false);

					unlockItem.transform.GetChild(indButton).gameObject.GetComponent<Button>().onClick.AddListener(() =>
					{
						ServerLogic.InformServer(ServerLogMethod.UseBuyButton, "LevelList", lvlName);
						Application.OpenURL("market://details?id=com.obritor.creaturesandjewels");
					});
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
        }

		if (lastAvailLvl > 2)
		{
			lastAvailLvl -= 2;
		}
		if (GlobalSettings.LastSelectedGameMode == GameMode.Tutorial)
		{
			lastAvailLvl = 0;
		}
	}

	private void PrepareDataAndLoadLevel(int lvlnum, GameMode mode)
	{
		// The loading panel is shown before the level manager is asked to start the level.
		LoadingPanel.SetActive(true);
		GlobalSettings.LevelManager.PlayGameFromSpecifiedLevel(lvlnum, mode);
    }

	private int lastAvailLvl;

	private int totalCount;

	int indImgLvlDone;
	private int indTxt;

	private int indImgLock;

	private int indButton;

	private bool wasError;

	private string wwwErrorText;

	private GameObject GetListItemTemplate()
	{
		switch(GlobalSettings.LastSelectedGameMode)
		{
			case GameMode.Adventure:
			case GameMode.Puzzle:
				return Instantiate(ItemTemplate);
			case GameMode.Tutorial:
				return Instantiate(ItemTemplateTutorial);
			default:
				throw new ArgumentOutOfRangeException();
		}
	}
	/// <summary>
	/// The initial zero-second wait yields before the target is computed. Normalized 1 is the top
	/// of the scroll view and 0 the bottom. For example, with 30 levels and lastAvailLvl 7 the
	/// target is 1 - 7/21, about 0.667, and any lastAvailLvl above 21 scrolls fully to the bottom.
	/// </summary>
	private IEnumerator ScrollToLastLevel()
	{
		yield return new WaitForSeconds(0.0f);

		if (lastAvailLvl > (totalCount - 9))
		{
			initialMmoovingTarget = 0.0f;
		}
		else
		{
			initialMmoovingTarget = 1 - lastAvailLvl / (float)(totalCount - 9);
		}

		initialMmooving = true;
	}

	private bool exitInProgress;

	[UsedImplicitly]
	void Update ()
	{
		// exitInProgress makes the key press start the menu load only once.
		if (!exitInProgress && (Input.GetKeyDown(KeyCode.Escape) || Input.GetKeyDown(KeyCode.Backspace)))
		{
			exitInProgress = true;
			SoundManager.StopBGMusic();
			UnityEngine.SceneManagement.SceneManager.LoadSceneAsync("MainMenu");
			LoadingPanel.SetActive(true);
		}

		// MoveContentPane moves are skipped while the initial scroll runs. Lerp(0, 1, deltaTime)
		// is deltaTime capped at 1, so the pane moves about one unit per second and snaps once
		// within 0.1 of the target.
		if (mooving && !initialMmooving)
		{
			var v3 = ListRoot.transform.position;
			if (startY > targetY)
			{
				v3.y -= Mathf.Lerp(0, 1, Time.deltaTime);
			}
			else
			{
				v3.y += Mathf.Lerp(0, 1, Time.deltaTime);
			}
			ListRoot.transform.position = v3;
			if (Math.Abs(ListRoot.transform.position.y - targetY) < 0.1)
			{
				var position = ListRoot.transform.position;
				position.y = targetY;
				ListRoot.transform.position = position;
				mooving = false;
			}
		}

	    if (!initialMmooving) return;

	    // prevVal is -1 until this code has scrolled. After that, a position different from the
	    // last one written here means the user dragged the view, which cancels the automatic
	    // scroll.
	    if (Math.Abs(prevVal - (-1.0f)) > 0.0001f && Math.Abs(prevVal - ScrollRect.verticalNormalizedPosition) > 0.0001f)
	        initialMmooving = false;
	    else if (ScrollRect.verticalNormalizedPosition < initialMmoovingTarget)
	    {
	        ScrollRect.verticalNormalizedPosition = initialMmoovingTarget;
	        initialMmooving = false;
	    }
	    else if (!(Math.Abs(ScrollRect.verticalNormalizedPosition - initialMmoovingTarget) < 0.00001f))
	    {
	        // Lowering by deltaTime/3 per frame covers the full range in about three seconds. An
	        // overshoot is clamped by the branch above.
	        ScrollRect.verticalNormalizedPosition -= Time.deltaTime/3.0f;
	        prevVal = ScrollRect.verticalNormalizedPosition;
	    }
	}

	float prevVal = -1.0f;


	/// <summary>
	/// The list is hidden for 0.1 seconds before being shown, the first child is removed and the
	/// scroll-to-level coroutine starts.
	/// </summary>
	private IEnumerator EnableViewPort()
	{
		ListRoot.SetActive(false);
		yield return new WaitForSeconds(0.1f);
		ListRoot.SetActive(true);
		Destroy(empty.gameObject, 0.0f);
		StartCoroutine(ScrollToLastLevel());
	}

	private bool mooving;
	private bool initialMmooving;
	private float initialMmoovingTarget;
	private float targetY;
	private float startY;
	
	[UsedImplicitly]
	public void MoveContentPane(float value)
	{
		mooving = true;
		startY = ListRoot.transform.position.y;
		targetY = startY + value;
	}

	public Sprite StarFill;
	public Sprite StarEmpty;
	private Transform empty;
}

[Serializable]
public class TutorialListItemHelper
{
	public int Id;
	public Tutorials Name;
	public Sprite Icon;
}
