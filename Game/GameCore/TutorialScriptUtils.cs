/*
 * Turns a compact tutorial script string into an ordered list of PlayerAction objects in two
 * passes. The first pass cuts the string into sections, each ending just before the next character
 * found in TutorialOperators. Single-quoted text is copied whole, so letters inside quotes never
 * start a section. The second pass reads three parts from each section: its first character as the
 * operator, the number before any quote as a value (usually a time), and the quoted text as an
 * argument. It then maps the operator to a concrete action.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

// Internal is for prod build, Public is for testing build
namespace GameCore
{
    internal class TutorialScriptUtils
    {
        //          -100 = L - Движение Лево
        //          100 = R - Движение Право
        //          0 = F - Огонь
        //          100 = M - Сообщение
        //          100 = W - Подождать
        //          0 = A - Стрелка
        //          0 = I - Больные
        //          0 = S - Бонус
        //          100 = B - Бонус счета
        //          0 = Z - Проигрыш шара
        //          0 = P - Паразиты
        //          0 = E - Тутор в игру
        private static readonly char[] TutorialOperators =
        {
            'L', 'R', 'F', 'M', 'W', 'A', 'I', 'S', 'B', 'Z', 'P', 'E'
        };

        public static List<PlayerAction> DecodeTutorialString(string tut)
        {
            List<string> subTutors = new List<string>(20);
            String sTut = string.Empty;

            // An empty string produces no sections and so an empty result. The index advances
            // inside the loop body rather than in the for header.
            for (int i = 0; i < tut.Length;)
            {
                char ch = tut[i];
                sTut += ch;
                // An opening quote copies every following character up to the closing quote.
                // Without a closing quote, the index runs past the end and indexing throws.
                if (ch == '\'')
                {
                    while (true)
                    {
                        ++i;
                        char ch1 = tut[i];
                        sTut += ch1;
                        if (ch1 == '\'')
                            break;
                    }
                }
                ++i;
                // Only an operator letter closes the current section, so digits and spaces stay in
                // it. The last section is flushed at the end. For example, "L5M0'Hi'W2" splits
                // into "L5", "M0'Hi'" and "W2".
                if (i < tut.Length)
                {
                    if (TutorialOperators.Contains(tut[i]))
                    {
                        subTutors.Add(sTut.Trim(' '));
                        sTut = String.Empty;
                    }
                }
                else
                {
                    subTutors.Add(sTut.Trim(' '));
                    sTut = string.Empty;
                }
            }
            var result = new List<PlayerAction>(20);
            foreach (string sect in subTutors)
            {
                char c = sect[0];
                bool hasQuotedText = sect.Contains('\'');
                int start = -1;
                int end = -1;
                if (hasQuotedText)
                {
                    // The argument spans from the first quote to the last. A section holding two
                    // quoted runs therefore yields one argument that includes the inner quotes.
                    start = sect.IndexOf('\'');
                    end = sect.LastIndexOf('\'');
                }

                int valueTime;

                // "M0'Hi'" gives 0. "M'Hi'" also gives 0 because nothing sits between the operator
                // and the quote. A bare "E" gives 0, and "W2" gives 2.
                if (hasQuotedText)
                    valueTime = sect.Substring(1, start - 1) == String.Empty
                        ? 0
                        : int.Parse(sect.Substring(1, start - 1));
                else if (sect.Length > 1)
                    valueTime = int.Parse(sect.Substring(1, sect.Length - 1));
                else
                    valueTime = 0;
                string quotedText = hasQuotedText ? sect.Substring(start + 1, end - start - 1) : String.Empty;

                switch (c)
                {
                    case 'L':
                        // The value is narrowed to sbyte, so it keeps its value only within
                        // -128..127. L is stored as the negative of its value.
                        result.Add(new PlayerActionMoove((sbyte) (-1 * valueTime)));
                        break;
                    case 'R':
                        result.Add(new PlayerActionMoove((sbyte) (valueTime)));
                        break;
                    case 'F':
                        result.Add(new PlayerActionFire(valueTime));
                        break;
                    case 'M':
                        result.Add(new PlayerActionMessageBox(quotedText, valueTime));
                        break;
                    case 'P':
                        result.Add(new PlayerActionPunishForHoldingIllItem(valueTime));
                        break;
                    case 'A':
                        result.Add(new PlayerActionToggleArrow(quotedText, valueTime));
                        break;
                    // The argument needs exactly five ';'-separated parts: a name followed by four
                    // floats, parsed with a dot decimal separator. Any other shape adds no action.
                    case 'I': //      i[лечебн. раст.][счет][остаток раз][время]
                        if (quotedText.Contains(";"))
                        {
                            var res = quotedText.Split(';');
                            if (res.Length == 5)
                                result.Add(new PlayerActionImages(res[0], valueTime,
                                    float.Parse(res[1], CultureInfo.InvariantCulture),
                                    float.Parse(res[2], CultureInfo.InvariantCulture),
                                    float.Parse(res[3], CultureInfo.InvariantCulture),
                                    float.Parse(res[4], CultureInfo.InvariantCulture)));
                        }

                        break;
                    case 'S': // [левый столбец]
                        
                        // The argument needs exactly two integers, as in "3;4". Otherwise nothing
                        // is added.
                        if (quotedText.Contains(";"))
                        {
                            var res = quotedText.Split(';');
                            if (res.Length == 2)
                                result.Add(new PlayerActionSetBonusToFieldItem(
                                    int.Parse(res[0], CultureInfo.InvariantCulture),
                                    int.Parse(res[1], CultureInfo.InvariantCulture), valueTime));
                        }
                        break;
                    case 'B': // B[счет][время]
                        // The score comes from the quoted text. Without quotes that text is empty,
                        // and int.Parse throws.
                        result.Add(new PlayerActionSetScore(int.Parse(quotedText), valueTime));
                        break;
                    case 'E': // E[время]
                        result.Add(new PlayerActionEndTutorialMode(valueTime));
                        break;

                    case 'W':
                        result.Add(new PlayerActionWait(valueTime));
                        break;
                    case 'Z': // Z[x;y] - заражение
                        // No part count is checked here. Without a ';' the second index throws,
                        // and parts after the second are ignored.
                        var ill = quotedText.Split(';');
                        result.Add(new PlayerActionSetIllnessToFieldItem(int.Parse(ill[0]), int.Parse(ill[1]), valueTime));
                        break;
                    // 'V' is not in TutorialOperators, so it can only begin the first section.
                    // Like any unmatched operator, it produces no action.
                    case 'V':
                        break;
                }
            }
            return result;
        }
    }
}
