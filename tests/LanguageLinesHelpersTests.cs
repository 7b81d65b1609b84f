/*
 * Checks the game's localisation, line generation and tool helpers by calling them directly and
 * asserting on their results. Field.Scene in the constructor and Field.Done in Dispose bracket
 * each test. xUnit builds a new instance for each test, so every test begins from a fresh
 * Field.Scene. Several tests first set globals such as Application.systemLanguage,
 * GlobalSettings.LevelManager and GlobalSettings.Input, and the later calls in the same test run
 * against them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GameCore;
using GameCore.Enums;
using GameCore.Tools;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

// Localisation, line generation and the helpers, through the game's own code.
public class LanguageLinesHelpersTests : IDisposable
{
    public void Dispose() => Field.Done();

    public LanguageLinesHelpersTests() => Field.Scene();

    [Fact]
    public void StringsAndTutorialTextsFollowTheSystemLanguage_ALocalizatorSetsItsLabel()
    {
        Assert.Equal("CONTINUE", Localisation.GetString(CommonStrings.PauseContinue));
        Assert.StartsWith("CREATURES OF THE SAME COLOR", Localisation.GetTutorialTexts(Tutorials.Chains)[0]);
        // With the system language set to Ukrainian, the Ru language is expected to be chosen, so
        // every string and tutorial text after this line comes out in Russian.
        Application.systemLanguage = SystemLanguage.Ukrainian;
        Assert.Equal(Supportedlanguages.Ru, Localisation.GetCurrentLanguage());
        Assert.Equal("ПРОДОЛЖИТЬ", Localisation.GetString(CommonStrings.PauseContinue));
        Assert.StartsWith("ЗВЕРЬКИ ОДНОГО ЦВЕТА", Localisation.GetTutorialTexts(Tutorials.Chains)[0]);
        Assert.Equal("КАК ИГРАТЬ", Localisation.GetTutorialName(Tutorials.GameplayBasics));

        // Builds a font collection with one item per language. Only the Ru item has a material, so
        // the later Assert.Same on label.material proves that the Ru item was the one chosen.
        var fonts = new GameObject("Fonts").AddComponent<FontCollections>();
        var en = new FontCollectionItem { Lang = Supportedlanguages.En, Font = new Font() };
        var ru = new FontCollectionItem { Lang = Supportedlanguages.Ru, Font = new Font(), FontMaterial = new Material() };
        fonts.Fonts = new List<FontCollectionItem> { en, ru };
        var label = new GameObject("Label").AddComponent<Text>();
        var loc = label.gameObject.AddComponent<Localizator>();
        loc.TextView = label;
        loc.Strings = CommonStrings.PauseContinue;
        // With overrideFontSize set, the Sizes entry for Ru (30) is expected to replace the
        // label's font size. There is no entry for En.
        loc.overrideFontSize = true;
        loc.Sizes = new List<SizeCollectionItem> { new SizeCollectionItem { Lang = Supportedlanguages.Ru, Size = 30 } };
        // The Localizator is expected to apply text, font, material and size during a frame, so
        // one frame must run before the label is checked.
        EngineLoop.RunFrame();
        Assert.Equal("ПРОДОЛЖИТЬ", label.text);
        Assert.Same(ru.Font, label.font);
        Assert.Same(ru.FontMaterial, label.material);
        Assert.Equal(30, label.fontSize);
    }

    /// <summary>
    /// Takes the first non-tutorial Adventure level and registers it as the current level of
    /// GlobalSettings.LevelManager. It also installs a KBInput as GlobalSettings.Input, the global
    /// state that the caller's generator calls run against.
    /// </summary>
    static GameLevel Level1()
    {
        var level = new GameLevelsData().GetLevels(GameMode.Adventure).First(w => !w.IsTutorial).GetCurrentLevel();
        GlobalSettings.LevelManager = new Field.Levels { CurrentLevel = level };
        GlobalSettings.Input = new GameObject("KBInput").AddComponent<KBInput>();
        return level;
    }

    /// <summary>
    /// Counts the items whose type is one of types. For example, [XSmall, SmallGreen, XSmall] with
    /// types XSmall gives 2.
    /// </summary>
    static int Count(IEnumerable<FieldItems> items, params FieldItems[] types) => items.Count(types.Contains);

    [Fact]
    public void LinesComeInTheLevelsProportions_PatternsMatchWidthAndVariation()
    {
        var gen = Level1().Settings.LineGenerationController;
        var sizes = new[] { FieldItems.XSmall, FieldItems.SmallGreen, FieldItems.StandartViolet }; // level 1: one colour a size
        var initial = gen.GenerateInitialLines(6, 1, 3);
        Assert.Equal(3, initial.Count);
        Assert.All(initial, l => Assert.Equal(6, l.Count(sizes.Contains)));
        // 200 lines of width 6 give 1200 items, and all of them must be of the level's three
        // sizes. The range 0.25 to 0.42 of 1200 is 300 to 504. This holds the expected shares of
        // 7/22 ≈ 382 and 8/22 ≈ 436, with room for randomness.
        var lines = Enumerable.Range(0, 200).SelectMany(_ => gen.GenerateLine(6, 1, true)).ToList();
        Assert.Equal(1200, lines.Count(sizes.Contains));
        foreach (var size in sizes)
            Assert.InRange(Count(lines, size), 1200 * 0.25, 1200 * 0.42); // 7 : 8 : 7

        // Pattern selection is random, so it is sampled 100 times. The call with 3 and 4 must give
        // TypeVariation 3, MinLines 4 and a pattern summing to 4. The call with 4 and 9 must give
        // MinLines 6.
        for (var i = 0; i < 100; i++)
        {
            var p = LineGenerationPatterns.SelectRandomPatternsByFieldWidthAndVariation(3, 4);
            Assert.True(p.TypeVariation == 3 && p.MinLines == 4 && p.Pattern.Sum(b => b) == 4);
            Assert.Equal(6, LineGenerationPatterns.SelectRandomPatternsByFieldWidthAndVariation(4, 9).MinLines);
        }
    }

    // A field of tiny creatures only: the next line makes up for what it lacks most.
    [Theory]
    [InlineData(12, new byte[] { 7, 8, 100, 7, 100, 0, 0, 0 }, FieldItems.SmallGreen, 4)] // that many of it
    [InlineData(30, new byte[] { 7, 8, 100, 7, 100, 0, 0, 0 }, FieldItems.SmallGreen, 6)] // a whole line of it
    [InlineData(12, new byte[] { 2, 0, 0, 0, 0, 0, 1, 0 }, FieldItems.BonusWall, 1)] // one blocker
    public void ALineCorrectsTheFieldsProportions(int tiny, byte[] frequencies, FieldItems made, int count)
    {
        // Each of the six lines holds tiny / 6 't' creatures. For example, 12 gives six lines of
        // two and 30 gives six lines of five.
        Field.Level(Enumerable.Range(0, 6).Select(x => new string('t', tiny / 6)).ToArray());
        GlobalSettings.Input = new GameObject("KBInput").AddComponent<KBInput>();
        // The eight frequencies go to the constructor in array order. In the third case only the
        // first and seventh values are nonzero.
        var gen = new LineGenerationController(frequencies[0], frequencies[1], frequencies[2], frequencies[3], frequencies[4], frequencies[5], frequencies[6], frequencies[7]);
        gen.GenerateInitialLines(6, 1, 0); // as LevelBuilder starts a level
        var line = gen.GenerateLine(6, 1, true);
        Assert.Equal(6, line.Count);
        Assert.Equal(count, Count(line, made));
    }

    [Fact]
    public void TheToolsHelpers_ZDebugIF_AndTongueMathConvertBothWays()
    {
        // Shuffle works in place, so the sorted list must still be 0 to 19 and the unsorted one
        // must differ from that order. A uniform shuffle of 20 items keeps the original order only
        // with a chance of 1 in 20!.
        var list = Enumerable.Range(0, 20).ToList();
        list.Shuffle();
        Assert.Equal(Enumerable.Range(0, 20), list.OrderBy(i => i));
        Assert.NotEqual(Enumerable.Range(0, 20), list);
        // ClosestTo picks the nearest element: 2.9 is 0.9 from 2 but 1.1 from 4. A value beyond
        // either end gives the element at that end.
        Assert.Equal(2f, new[] { 1f, 2f, 4f }.ClosestTo(2.9));
        Assert.Equal(1f, new[] { 1f, 2f, 4f }.ClosestTo(-5));
        Assert.Equal(4f, new[] { 1f, 2f, 4f }.ClosestTo(9));
        // Memoize must call the wrapped function once and return the cached result afterwards. The
        // first call sets calls to 1, and the second returns 1 without another call.
        var calls = 0;
        Func<int> once = () => ++calls;
        once = once.Memoize();
        once();
        Assert.Equal(1, once());
        Assert.Equal(1, calls);
        Assert.Equal("a1", "a{0}".FormatX(1));
        Assert.True("".IsNullOrEmpty() && "x".NotIsNullOrEmpty());

        // The collection initializer calls Add for each element. The null one is not kept, which
        // leaves a and b.
        var items = new NotEmptyList<string> { "a", null, "b" };
        Assert.Equal(new[] { "a", "b" }, items);

        // ZDebug.IF runs its second delegate when the condition is true and its third when it is
        // false. With false and no third delegate, nothing runs, so the three calls append only t
        // and f.
        var branch = "";
        ZDebug.IF(true, () => branch += "t", () => branch += "f");
        ZDebug.IF(false, () => branch += "t", () => branch += "f");
        ZDebug.IF(false, () => branch += "t");
        Assert.Equal("tf", branch);

        // TongueMath is internal to the game: the tongue's base is at zero scale, and scale and height convert back.
        var math = typeof(GameLevel).Assembly.GetType("GameCore.TongueMath");
        // Looks up a static non-public method of TongueMath by name, invokes it with no target and
        // the given arguments, and converts the result to float.
        float Call(string name, params object[] args) =>
            Convert.ToSingle(math.GetMethod(name, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).Invoke(null, args));
        // Init runs first, so the conversions below use the values 0.5 and 2. Here 0.5 is the
        // world y whose scale must be zero.
        Call("Init", 0.5f, 2f);
        Assert.Equal(0f, Call("WorldYToTongueLocalScale", 0.5f), 4);
        Assert.Equal(1.3f, Call("TongueLocalScaleToWorldY", Call("WorldYToTongueLocalScale", 1.3f)), 4);
        // A higher world y must give a larger scale, so 1.3 must map above 0.9.
        Assert.True(Call("WorldYToTongueLocalScale", 1.3f) > Call("WorldYToTongueLocalScale", 0.9f));
    }
}
