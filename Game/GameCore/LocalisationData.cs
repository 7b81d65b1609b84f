/*
 * Holds the English and Russian text for each CommonStrings key in one static two-level
 * dictionary, language first and then string key. Localisation.GetString reads it and uppercases
 * the result, so the casing written here does not reach the screen. Both language tables define
 * the same 32 keys.
 */
using System.Collections.Generic;
using UnityEngine;

namespace GameCore
{
    /// <summary>
    /// Holds no instance state; the whole table lives in the static TextsData field, which is
    /// filled once by the static constructor.
    /// </summary>
    internal class CommonStringsData
    {
        /// <summary>
        /// Outer key is the language and inner key the string id; a lookup fails with
        /// KeyNotFoundException when either one is absent, so a new language or CommonStrings value
        /// needs an entry in every table.
        /// </summary>
        public static Dictionary<Supportedlanguages, Dictionary<CommonStrings, string>> TextsData;
        /// <summary>
        /// Runs before the first access to TextsData; a duplicate key in either initializer makes
        /// Add throw, and that surfaces as a TypeInitializationException on every later access to
        /// the class.
        /// </summary>
        static CommonStringsData()
        {
            // Both languages are added below before any lookup can happen, since the static
            // constructor completes before TextsData is read.
            TextsData = new Dictionary<Supportedlanguages, Dictionary<CommonStrings, string>>();
            
            // Entries named Prefix end with a space so a number can be appended directly; the
            // WinGamePage entries end with two CRLF pairs so their values print on a line below
            // the caption, and OutOfMoves contains a CRLF that splits it over two lines.
            TextsData.Add(Supportedlanguages.En, 
                              new Dictionary<CommonStrings, string>()
                                      {  
                                          {CommonStrings.Level, "Level"},
                                          {CommonStrings.LevelPrefix, "Level "},
                                          {CommonStrings.Tutorial, "Tutorial"},
                                          {CommonStrings.Tutorials, "Tutorials"},
                                          {CommonStrings.TutorialPrefix, "Tutorial "},
                                          {CommonStrings.Puzzle, "Puzzle"},
                                          {CommonStrings.PuzzlePrefix, "Puzzle "},
                                          {CommonStrings.Next, "Next "},
                                          {CommonStrings.MMLoadingList, "loading list..."},
                                          {CommonStrings.Bonus, "BONUS!"},
                                          {CommonStrings.AdventureMode, "adventure mode"},
                                          {CommonStrings.PuzzleMode, "Puzzle Mode"},
                                          {CommonStrings.Unlock, "unlock!"},
                                          {CommonStrings.Skip, "skip"},
                                          {CommonStrings.Foodchain1, "Foodchain!"},
                                          {CommonStrings.Combo1, "Combo!"},
                                          {CommonStrings.SoundOn, "sound on"},
                                          {CommonStrings.SoundOff, "sound off"},
                                          {CommonStrings.Loading, "loading"},
                                          {CommonStrings.WinGamePageTotalChain, "Total chains :\r\n\r\n"},
                                          {CommonStrings.WinGamePageLargestChain, "Largest chain :\r\n\r\n"},
                                          {CommonStrings.WinGamePageJewelCaught, "Jewel caught :\r\n\r\n"},
                                          {CommonStrings.WinGamePageScore, "Score  :\r\n\r\n"},
                                          {CommonStrings.WinGamePagePuzzle, "Puzzle :\r\n\r\n"},
                                          {CommonStrings.WinGamePageMovesUsed, "Moves used :\r\n\r\n"},
                                          {CommonStrings.WinGamePageTimeTakken, "Time :\r\n\r\n"},
                                          {CommonStrings.WinGamePageBestTime, "Best time  :\r\n\r\n"},
                                          {CommonStrings.OutOfMoves, "OUT OF\r\nMOVES!"},
                                          {CommonStrings.PauseContinue, "Continue"},
                                          {CommonStrings.PauseRestart, "Restart"},
                                          {CommonStrings.PauseMainMenu, "Main Menu"},
                                          {CommonStrings.PuzzleShortPrefix, "Puzzle "}
                                          });

            // Key order differs from the English table, which has no effect on dictionary lookup;
            // every key used in English must also appear here.
            TextsData.Add(Supportedlanguages.Ru,
                           new Dictionary<CommonStrings, string>()
                                   {
                                          {CommonStrings.Level, "Уровень"},
                                          {CommonStrings.LevelPrefix, "Уровень "},
                                          {CommonStrings.Tutorial, "Обучение"},
                                          {CommonStrings.Tutorials, "Обучение"},
                                          {CommonStrings.TutorialPrefix, "Обучение "},
                                          {CommonStrings.Puzzle, "Головоломка"},
                                          {CommonStrings.PuzzlePrefix, "Головоломка "},
                                          {CommonStrings.Next, "Далее "},
                                          {CommonStrings.MMLoadingList, "загружаем..."},
                                          {CommonStrings.Bonus, "БОНУС!"},
                                          {CommonStrings.PuzzleMode, "Головоломки"},
                                          {CommonStrings.AdventureMode, "Приключения"},
                                          {CommonStrings.Unlock, "открыть"},
                                          {CommonStrings.Skip, " пропуск"},
                                          {CommonStrings.Foodchain1, "ЦЕПОЧКА!"},
                                          {CommonStrings.Combo1, "КОМБО!"},
                                          {CommonStrings.SoundOn, "звук вкл"},
                                          {CommonStrings.SoundOff, "звук выкл"},
                                          {CommonStrings.Loading, "загрузка"},
                                          {CommonStrings.WinGamePageTotalChain, "Цепей :\r\n\r\n"},
                                          {CommonStrings.WinGamePageLargestChain, "Лучшая цепь :\r\n\r\n"},
                                          {CommonStrings.WinGamePageJewelCaught, "Камней :\r\n\r\n"},
                                          {CommonStrings.WinGamePageScore, "Очков :\r\n\r\n"},
                                          {CommonStrings.WinGamePagePuzzle, "Головоломка :\r\n\r\n"},
                                          {CommonStrings.WinGamePageMovesUsed, "Ходов :\r\n\r\n"},
                                          {CommonStrings.WinGamePageTimeTakken, "Время :\r\n\r\n"},
                                          {CommonStrings.WinGamePageBestTime, "Лучшее время  :\r\n\r\n"},
                                          {CommonStrings.OutOfMoves, "Нет\r\nходов!"},
                                          {CommonStrings.PauseContinue, "Продолжить"},
                                          {CommonStrings.PauseRestart, "Переиграть"},
                                          {CommonStrings.PauseMainMenu, "Меню"},
                                          {CommonStrings.PuzzleShortPrefix, "ПАЗЛ "}
                                      });
        }
    }
}
