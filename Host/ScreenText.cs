// What the screen shows, as text: the scene, the level list, the field, the player, points, messages and buttons.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GameCore;
using GameCore.Enums;
using GameField;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;

namespace CreaturesAndJewels.Host;

/// <summary>
/// Renders the live scene as text. Describe picks a section by the active scene's name, then adds
/// message clones, canvas texts, active tutorial images and buttons.
/// </summary>
public static class ScreenText
{
    /// <summary>
    /// Key for the tokens that Cell writes; the two must change together when an item type is
    /// added.
    /// </summary>
    public const string Legend =
        "field: x XSmall, r SmallRed, g SmallGreen, V StandartViolet, P StandartPurpure, * BonusAnyColor, D ExplosiveDark,\n" +
        "       # BonusWall, a/h/s Apple/Pepper/Soda; marks: + full, ! infected, $ holds a super food; row 0 is nearest the player";

    /// <summary>
    /// Scenes other than LevelList and GameScene get only a heading, and MainMenu also gets the
    /// music setting.
    /// </summary>
    public static string Describe()
    {
        var sb = new StringBuilder();
        var scene = SceneManager.GetActiveScene().name;
        if (scene == "LevelList") LevelList(sb);
        else if (scene == "GameScene") Game(sb);
        else sb.AppendLine("== " + scene + " ==");
        if (scene == "MainMenu") sb.AppendLine("music setting: " + (GameSettings.AllowedToPlayMusic ? "on" : "off"));
        // Messages are found by the clone names Unity gives instantiated prefabs, and
        // GameObject.Find returns only active objects.
        foreach (var name in new[] { "MessageFS(Clone)", "MessageFSRed(Clone)" })
        {
            var m = GameObject.Find(name);
            if (m != null) sb.AppendLine("message: " + OneLine(m.GetComponentInChildren<Text>().text));
        }
        // GameScene's UI sits under CanvasNew and the other scenes' UI under Canvas.
        var root = GameObject.Find("CanvasNew") ?? GameObject.Find("Canvas");
        if (root == null) return sb.ToString();
        // Skips empty texts, level list parts and button captions; the captions appear on the
        // buttons line instead.
        foreach (var t in root.GetComponentsInChildren<Text>())
            if (t.text != "" && !IsListItem(t) && t.transform.parent.GetComponent<Button>() == null)
                sb.AppendLine("text: " + OneLine(t.text));
        var images = GameObject.Find("TutorialUI/Adittional");
        if (images != null)
        {
            // Only direct, active children of the holder are listed.
            var shown = images.GetComponentsInChildren<RectTransform>().Where(r => r.parent == images.transform).Select(r => r.name);
            if (shown.Any()) sb.AppendLine("tutorial images: " + string.Join(", ", shown));
        }
        // List row buttons are left out, so only page buttons appear, for example [Next: NEXT].
        var buttons = root.GetComponentsInChildren<Button>().Where(b => !IsListItem(b)).Select(b => "[" + b.name + ": " + b.GetComponentInChildren<Text>().text + "]");
        if (buttons.Any()) sb.AppendLine("buttons: " + string.Join(" ", buttons));
        return sb.ToString();
    }

    /// <summary>
    /// Drops carriage returns and joins the non-empty lines with " / "; for example, "a\r\n\nb"
    /// gives "a / b".
    /// </summary>
    static string OneLine(string text) => string.Join(" / ", text.Replace("\r", "").Split('\n', StringSplitOptions.RemoveEmptyEntries));

    /// <summary>
    /// True when the grandparent is ListRoot, which holds for a row's direct parts such as its txt
    /// label and Button.
    /// </summary>
    static bool IsListItem(Component c) => c.transform.parent != null && c.transform.parent.parent != null
                                           && c.transform.parent.parent.name == "ListRoot";

    // The items of the level list, in order: level number, name, state and puzzle stars.
    public static List<Transform> ListItems()
    {
        // Returns an empty list when no LevelListController exists, for example outside the level
        // list scene.
        var c = GameObject.Find("LevelListController")?.GetComponent<LevelListController>();
        if (c == null) return new List<Transform>();
        var root = c.ListRoot.transform;
        // Rows in child order, without the Empty placeholder.
        return Enumerable.Range(0, root.childCount).Select(root.GetChild).Where(t => t.name != "Empty").ToList();
    }

    const string Unlock = "unlock (full game)";

    /// <summary>
    /// Lock is checked before done. Otherwise, a row whose text equals the localized Unlock string
    /// counts as an unlock entry.
    /// </summary>
    public static string ItemState(Transform item)
    {
        if (item.Find("imgLock").gameObject.activeSelf) return "locked";
        if (item.Find("imgLvlDone").gameObject.activeSelf) return "passed";
        return item.Find("txt").GetComponent<Text>().text == Localisation.GetString(CommonStrings.Unlock) ? Unlock : "available";
    }

    /// <summary>
    /// Prints one line per row (number, name, state and, in Puzzle mode, stars), then the list's
    /// vertical offset.
    /// </summary>
    static void LevelList(StringBuilder sb)
    {
        sb.AppendLine("== LevelList: " + GlobalSettings.LastSelectedGameMode + " ==");
        var items = ListItems();
        for (var i = 0; i < items.Count; i++)
        {
            var item = items[i];
            // Consecutive unlock rows collapse into one line. For example, if rows 5 to 8 are all
            // unlock, they print as "5-8" and i jumps to the end of the run.
            var last = i;
            while (ItemState(item) == Unlock && last + 1 < items.Count && ItemState(items[last + 1]) == Unlock) last++;
            var number = last > i ? $"{i + 1}-{last + 1}" : (i + 1).ToString();
            var line = $"{number,5}  {item.Find("txt").GetComponent<Text>().text,-24} {ItemState(item)}";
            i = last;
            var stars = item.Find("StarPuzzlePanel");
            // Stars are shown only in Puzzle mode, only on rows with a star panel and not on
            // unlock rows; the count is of images whose sprite is named StarFill.
            if (stars != null && GlobalSettings.LastSelectedGameMode == GameMode.Puzzle && ItemState(item) != Unlock)
                line += "  stars " + Enumerable.Range(0, 3).Count(k => stars.GetChild(k).GetComponent<Image>().sprite?.name == "StarFill") + "/3";
            sb.AppendLine(line);
        }
        sb.AppendLine($"scroll: list offset {GameObject.Find("LevelListController").GetComponent<LevelListController>().ListRoot.transform.position.y:0.00}");
    }

    /// <summary>
    /// Prints a heading, the points line, the column header, a grid of rows 6 down to 0, the player
    /// line, falling drops, then the background and vine state.
    /// </summary>
    static void Game(StringBuilder sb)
    {
        var level = GlobalSettings.LevelManager.CurrentLevel;
        var st = level.Settings;
        // Uses the wrapper's level name when the settings have no name.
        var name = string.IsNullOrEmpty(st.Name) ? GlobalSettings.LevelManager.CurrentLevelWrapper.LevelName : st.Name;
        sb.AppendLine($"== GameScene: {GlobalSettings.LastSelectedGameMode} {st.Number} \"{name}\"{(level.IsTutorial ? " (tutorial)" : "")} ==");
        // A null PointsMax is printed as "-".
        var line = $"points {level.Score.CurrentPoints}/{(st.PointsMax?.ToString() ?? "-")}"
                   + $" (bar {GameObject.Find("CanvasNew/PointsBar/pbFill").GetComponent<Image>().fillAmount * 100:0} %)";
        // Moves left appear only when the level limits moves. For example, a limit of 20 with 7
        // used prints 13.
        if (st.MaxMovesCount != null) line += $"   moves left {st.MaxMovesCount - level.Stats.Moves}";
        line += $"   time {level.Stats.Time:0.0}s";
        if (GlobalSettings.IsGameOnPause) line += "   PAUSED";
        sb.AppendLine(line);
        sb.Append("     ");
        for (var x = 0; x < level.GameLines; x++) sb.Append($"{x,-4}");
        sb.AppendLine();
        // Rows print from 6 down to 0, so row 0, nearest the player, comes last, right above the
        // player line.
        for (var y = 6; y >= 0; y--)
        {
            sb.Append($"{y,3}  ");
            // Each cell is padded to 4 characters, the same width as the column header.
            for (var x = 0; x < level.GameLines; x++) sb.Append($"{Cell(level.GameGrid[x, y]),-4}");
            sb.AppendLine();
        }
        var player = GlobalSettings.Player;
        var row = GlobalSettings.Player1Row;
        // For an ActionBonus the mouth shows the bonus type; for anything else it shows the item
        // type.
        var mouth = level.StackItem == null ? "empty"
            : level.StackItem.ItemType == FieldItems.ActionBonus ? level.StackItem.ItemBonusType.ToString() : level.StackItem.ItemType.ToString();
        // The caret is indented 5 + 4 × column characters so it sits under that column; for
        // example, column 2 gives 13 spaces.
        sb.AppendLine(new string(' ', 5 + 4 * row) + $"^ player (column {row}), mouth: {mouth}, {PlayerAnimation(player)}");
        // Gathers every non-null drop from all registry entries; jewels also show their points.
        var drops = level.BonusRegistry.SelectMany(p => p.Value).Where(d => d != null)
            .Select(d => $"{d.Kind}{(d.Kind == DroppedScoreItemMB.DropKind.Jewel ? "(" + d.Points + ")" : "")} column {d.Row} y {d.transform.position.y:0.00}")
            .ToList();
        if (drops.Count > 0) sb.AppendLine("falling: " + string.Join("; ", drops));
        var vines = GameObject.Find("Lianas").GetComponent<LianasController>();
        // A vine counts as shown when its object is active, and as highlighted when its
        // highlight's alpha is above zero.
        var shown = Enumerable.Range(0, vines.transform.childCount).Where(i => vines.transform.GetChild(i).gameObject.activeSelf);
        var lit = Enumerable.Range(0, vines.RowHighlights.Length).Where(i => vines.RowHighlights[i].color.a > 0).ToList();
        sb.AppendLine($"background {GameObject.Find("Background").GetComponent<InGameBGController>().BGMain.sprite?.name}"
                      + $"   vines shown {string.Join(" ", shown)}   highlighted vine {(lit.Count > 0 ? string.Join(" ", lit) : "none")}");
    }

    /// <summary>
    /// One token per cell: "." when empty, otherwise the Legend letter followed by + when FoodLevel
    /// is above zero, ! when ill and $ when it holds a droppable bonus. For example, a full
    /// infected green prints "g+!".
    /// </summary>
    static string Cell(FieldItem f)
    {
        if (f == null) return ".";
        // Any other item type falls through to the bonus switch, where anything that is not Apple
        // or Pepper prints "s".
        var s = f.ItemType switch
        {
            FieldItems.XSmall => "x", FieldItems.SmallRed => "r", FieldItems.SmallGreen => "g", FieldItems.StandartViolet => "V",
            FieldItems.StandartPurpure => "P", FieldItems.BonusAnyColor => "*", FieldItems.ExplosiveDark => "D",
            FieldItems.BonusWall => "#", _ => f.ItemBonusType switch { BonusType.Apple => "a", BonusType.Pepper => "h", _ => "s" }
        };
        if (f.FoodLevel > 0) s += "+";
        if (f.IllItem) s += "!";
        if (f.ContainsDroppableBonus != BonusType.NotBonus) s += "$";
        return s;
    }

    /// <summary>
    /// The state names PlayerAnimator creates; they are compared by hash because the current state
    /// info exposes only hashes.
    /// </summary>
    static readonly string[] PlayerStates =
        { "InitState", "PushaBecomeFull", "PushaBecomeEmpty", "GrabBonusOnFly", "EatBonus", "EatBonusAfterGrubOnFly", "Player01EndGameWin" };

    static string PlayerAnimation(PlayerMB player)
    {
        var a = player == null ? null : player.GetComponent<Animator>();
        if (a == null) return "";
        var h = a.GetCurrentAnimatorStateInfo(0).shortNameHash;
        // Shows "?" when the current state is none of the listed names.
        return "animation " + (PlayerStates.FirstOrDefault(n => Animator.StringToHash(n) == h) ?? "?");
    }
}
