/*
 * Stores the tutorial page texts and the tutorial titles in English and Russian, looked up by
 * language and then by Tutorials value. Each private array holds one tutorial's pages in order.
 * TextsData maps both languages to the same eleven Tutorials keys, and TutorialNames does the same
 * for titles. Adjacent literals joined with + form a single page, so only the commas between
 * elements start a new page. Several strings carry runs of \r\n and spaces as part of their value.
 */
using System.Collections.Generic;

namespace GameCore
{
    class TutorialsTexts
    {
        /// <summary>
        /// Seven pages: moving, grabbing with the tongue, spitting out, two pages on feeding
        /// creatures, jewels and the Hunger Bar, and the falling stack. The fourth page is three
        /// literals joined into one string.
        /// </summary>
        private static readonly string[] GameplayBasicsEN = new string[]
        {
            "Ready to learn the game? OK, move around.",
            "Use your long, sticky tongue to grab a creature and pull it into your mouth.",
            "Tap on\r\n\r\n\r\n\r\n\r\n\r\n\r\nagain to spit the creature out.",
            "You can feed smaller creatures into larger ones. Feeding them " +
            "2 creatures will make them pop!\r\n\r\n" +
            "Feed\r\n       to       ",
            "\r\n\r\n\r\nFeed\r\n\r\n    to    ",
            "When a creature pops, it drops a tasty jewel! Catch jewels to score " +
            "points and fill up your Hunger Bar!\r\nFill the Hunger Bar to beat the level.",
            "Beware: the stack of creatures on the vine will continuously drop, so keep" +
            " popping before it reaches you!\r\nOk, are you ready to get started?"
        };
        /// <summary>
        /// Two pages: same-colour chains, and jewel value growing with chain size.
        /// </summary>
        private static readonly string[] ChainsEN = new string[]
        {
            "Creatures of the same color that are touching will pop together. Group " +
            "them together, pop one and cause a chain reaction!",
            "The more creatures in a chain, the more Valuable the Jewel will be! " +
            "You can use your tongue to grab it."
        };
        /// <summary>
        /// Five pages on full creatures and Food Chains, ending with the bonus coin and its timer.
        /// </summary>
        private static readonly string[] FoodChainsEN = new string[]
        {
            "A Creature that has eaten 1 other creature will become full",
            "It only takes one full\r\n\r\n     \r\n\r\n\r\nto pop\r\n\r\n\r\n     ",
            "Watch for creatures arranged like this, it`s a chance for a Food Chain!",
            "Feed        to           ,\r\n\r\n" +
            "and watch \r\n\r\n\r\n\r\ngobble him up and pop!",
            "Food Chains drop a special coin that temporarily boosts the value of " +
            "your regular Chains! The coin in the bottom left corner is your bonus timer."
        };
        /// <summary>
        /// Three pages on Bomber Creatures, stored under Tutorials.DarkExplosive.
        /// </summary>
        private static readonly string[] BomberEN = new string[]
        {
            "Bomber Creatures give you a chance to clear out a bunch of Creatures at once.",
            "Feed them any 2 Creatures and they`ll explode and pop all Creatures around them.",
            "Be careful, if you pop the row above them, and no Creatures are below them, " +
            "they will fall."
        };
        /// <summary>
        /// Two pages: Bonus Creatures dropping Super Foods, and the Watermelon seed.
        /// </summary>
        private static readonly string[] SuperFoodsEN = new string[]
        {
            "Pop a Bonus Creature and it will drop a Super Food, giving you a special " +
            "ability.",
            "A Watermelon gives you 1 seed. You can spit it up to pop Creature."
        };
        /// <summary>
        /// Five pages on Infected Creatures: spreading, poisonous mushrooms, holding one and eating
        /// one.
        /// </summary>
        private static readonly string[] InfectedCreaturesEN = new string[]
        {
            "Look out for Infected Creatures and deal with them quickly.",
            "If they are left alone, the infection will spread to other Creatures.",
            "Avoid the red poisonous mushrooms they drop when you pop them, those will drain" +
            " hunger as well as points.",
            "Holding an Infected Creature in your mouth will cause you to lose points.",
            "A Creature that eats an Infected Creature will also become infected."
        };
        /// <summary>
        /// One page, stored under Tutorials.BonusAnyColor.
        /// </summary>
        private static readonly string[] MulticolorEN = new string[]
        {
            "The Multicolor Creature allows you to extend chains by linking different colored " +
            "Creatures together."
        };
        /// <summary>
        /// One page on the Soda Power Food.
        /// </summary>
        private static readonly string[] SodaEN = new string[]
        {
            "The Soda pop Power Food gives you a powerful vine-shaking burp that causes all " +
            "Creatures to crawl one row upward."
        };
        /// <summary>
        /// Two pages on Blocker Creatures, stored under Tutorials.Wall.
        /// </summary>
        private static readonly string[] BlockerEN = new string[]
        {
            "Blocker Creatures will get in your way. You can`t grab them or feed them other" +
            " Creatures.",
            "To get rid of a Blocker, clear the area below it and then pop the Creature above it" +
            " to drop the Blocker to the ground. Or, use a Power Food."
        };
        /// <summary>
        /// One page whose only string ends in a line break.
        /// </summary>
        private static readonly string[] PepperEN = new string[] {
            "This region is known for its plentiful supply of Hot Peppers.\r\n"
        };
        /// <summary>
        /// One page on move-limited puzzle levels, built from three joined literals.
        /// </summary>
        private static readonly string[] Puzzle1EN = new string[] {
            "Puzzle levels challenge you to clear the screen within a certain number of moves." +
            "\r\nMoves remaining are shown in the upper right corner.\r\n" +
            "The stack won`t drop, so you don`t need to rush!"
        };
        /// <summary>
        /// Russian Gameplay Basics, seven pages, the same count as GameplayBasicsEN.
        /// </summary>
        private static readonly string[] GameplayBasicsRU = new string[]
        {
            "Готов пройти обучение? OK, ты можешь двигаться влево и вправо.",
            "Используй свой длинный липкий язык, чтобы схватить зверька и положить себе в пасть",
            "Коснись меня \r\n\r\n\r\n\r\n\r\n\r\n\r\n\r\n снова," +
            " чтобы выплюнуть зверька на новое место",
            "Так, ты можешь кормить больших зверьков теми, кто поменьше. " +
            "Если ты накормишь зверька 2 раза, он станет полностью сыт и исчезнет с поля!\r\n\r\n" +
            "                  Накорми этими\r\n\r\n" +
            "       этого       ",
            "НАКОРМИ ДВУМЯ ЗЕЛЕНЫМИ РОЗОВОГО\r\n\r\n\r\n\r\n\r\n\r\n->",
            "Когда зверёк исчезает, он оставляет в награду вкусный драгоценный камень!" +
            " Собирай драгоценные камни, чтобы зарабатывать очки и утолить свой голод!\r\n" +
            "Заполни полосу голода слева, чтобы пройти уровень.",
            "Будь осторожен: толпы зверюшек на лианах будут спускаться к тебе, пока голодны. " +
            "Они будут исчезать, только, если ты накормишь их досыта!\r\n" +
            "Ты готов начать игру?"
        };
        /// <summary>
        /// Russian Chains, two pages.
        /// </summary>
        private static readonly string[] ChainsRU = new string[]
        {
            "Зверьки одного цвета, которые висят рядом и держатся за руки, исчезают цепью. " +
            "Группируй их вместе, накорми одного досыта, и исчезнут все.",
            "Чем больше зверьков было в цепи, тем более ценный камень ты получишь!" +
            " Ты можешь ловить камни своим длинным языком."
        };
        /// <summary>
        /// Russian Food Chains, five pages; the fourth page joins four literals.
        /// </summary>
        private static readonly string[] FoodChainsRU = new string[]
        {
            "Зверёк, который сьел только одного, уже наполовину сыт",
            "нужен всего один такой пузатик\r\n\r\n\r\n\r\n\r\n,чтобы\n\r\n\r\n\r\n\r\n" +
            "     стал сыт",
            "Если зверьки располагаются так, они образуют Пищевую Цепь!",
            "НАКОРМИ ЭТИМ        \r\n\r\n" +
            "ЭТОГО          ,\r\n\r\n" +
            "И ТОГДА ЭТОТ \r\n\r\n\r\n\r\n" +
            "СКУШАЕТ ЕГО И ИСЧЕЗНЕТ!",
            "За Пищевые цепи зверьки дают волшебную монету! Эта монета удваивает твои очки, " +
            "пока горит в нижнем левом углу экрана."
        };
        /// <summary>
        /// Russian text for Tutorials.DarkExplosive, three pages, paired with BomberEN.
        /// </summary>
        private static readonly string[] DarkExplosiveRU = new string[]
        {
            "Бомба даёт возможность избавиться сразу от толпы обжор",
            "Накорми Бомбу любыми 2мя, он вызовет взрыв и все обжоры вокруг разбегутся в страхе",
            "Будь осторожен, если под Бомбой и над ним никого нет, он может упасть прямо на поле"
        };
        /// <summary>
        /// Russian Super Foods, two pages.
        /// </summary>
        private static readonly string[] SuperFoodsRU = new string[]
        {
            "Накорми досыта бонусного зверька и он даст тебе Супер Еду. Супер Еда вызывает супер " +
            "способности",
            "Арбуз даёт одну семечку. Эта семечка заставляет исчезнуть любое существо"
        };
        /// <summary>
        /// Russian Infected Creatures, five pages; the third ends with a trailing space.
        /// </summary>
        private static readonly string[] InfectedCreaturesRU = new string[]
        {
            "С заразными следует разобраться как можно быстрее",
            "Если их долго не трогать, инфекция будет распространяться на остальных",
            "Избегай летящих вниз мухоморов, они вызавают голод и отнимают очки ",
            "Если долго держать заразных во рту, можно потерять кучу очков",
            "Зверёк, который съест заразного, тоже заражается"
        };
        /// <summary>
        /// Russian text for Tutorials.BonusAnyColor, one page, paired with MulticolorEN.
        /// </summary>
        private static readonly string[] BonusAnyColorRU = new string[]
        {
            "Радужные зверьки позволяют соединять цепи любых цветов вместе."
        };
        /// <summary>
        /// Russian Soda, one page from two joined literals.
        /// </summary>
        private static readonly string[] SodaRU = new string[]
        {
            "Газировка - это супер еда!" +
            " Пузыри заставляют обжор отступить от тебя на пару шагов"
        };
        /// <summary>
        /// Russian text for Tutorials.Wall, two pages, paired with BlockerEN.
        /// </summary>
        private static readonly string[] WallRU = new string[]
        {
            "Стену нельзя схватить и он ничего не ест!",
            "Чтобы убрать стену с пути, нужно заставить исчезнуть существо над ней и " +
            "существо под ней, накормив их досыта. Или просто использовать Супер еду"
        };
        /// <summary>
        /// Russian Pepper page, ending in a line break like PepperEN.
        /// </summary>
        private static readonly string[] PepperRU = new string[] {
            "В этом регионе повсюду встречается горячий красный перец.\r\n"
        };
        /// <summary>
        /// Russian Puzzle page, three lines joined into one string.
        /// </summary>
        private static readonly string[] Puzzle1RU = new string[] {
            "Очисти поле от обжор за определённое количество ходов!\r\n" +
            "Количество ходов отображается в верхнем правом углу.\r\n" +
            "Обжоры не будут ползти к тебе, поэтому не следует спешить!"
        };

        /// <summary>
        /// Page arrays by language, then by tutorial. Both inner maps hold the same eleven keys,
        /// and each tutorial has the same page count in both languages, so a page index that is
        /// valid in one language is valid in the other. Looking up a language or tutorial that is
        /// not present makes the indexer throw KeyNotFoundException. The field is public and not
        /// readonly, and its entries point at the private arrays, so changing an array element here
        /// changes that page's text.
        /// </summary>
        public static Dictionary<Supportedlanguages, Dictionary<Tutorials, string[]>> TextsData =
            new Dictionary<Supportedlanguages, Dictionary<Tutorials, string[]>>
            {
                {Supportedlanguages.En,
                    new Dictionary<Tutorials, string[]>
                    {
                        {Tutorials.GameplayBasics, GameplayBasicsEN},
                        {Tutorials.Chains, ChainsEN},
                        {Tutorials.FoodChains, FoodChainsEN},
                        {Tutorials.DarkExplosive, BomberEN},
                        {Tutorials.SuperFoods, SuperFoodsEN},
                        {Tutorials.InfectedCreatures, InfectedCreaturesEN},
                        {Tutorials.BonusAnyColor, MulticolorEN},
                        {Tutorials.Soda, SodaEN},
                        {Tutorials.Wall, BlockerEN},
                        {Tutorials.Pepper, PepperEN},
                        {Tutorials.Puzzle1, Puzzle1EN}
                    }
                },
                {Supportedlanguages.Ru,
                    new Dictionary<Tutorials, string[]>
                    {
                        {Tutorials.GameplayBasics, GameplayBasicsRU},
                        {Tutorials.Chains, ChainsRU},
                        {Tutorials.FoodChains, FoodChainsRU},
                        {Tutorials.DarkExplosive, DarkExplosiveRU},
                        {Tutorials.SuperFoods, SuperFoodsRU},
                        {Tutorials.InfectedCreatures, InfectedCreaturesRU},
                        {Tutorials.BonusAnyColor, BonusAnyColorRU},
                        {Tutorials.Soda, SodaRU},
                        {Tutorials.Wall, WallRU},
                        {Tutorials.Pepper, PepperRU},
                        {Tutorials.Puzzle1, Puzzle1RU}
                    }
                }
            };

        /// <summary>
        /// Title per tutorial, keyed the same way as TextsData, with the same eleven keys in each
        /// language.
        /// </summary>
        public static Dictionary<Supportedlanguages, Dictionary<Tutorials, string>> TutorialNames
            = new Dictionary<Supportedlanguages, Dictionary<Tutorials, string>>
            {
                { Supportedlanguages.En,
                    new Dictionary<Tutorials, string>
                    {
                        {Tutorials.GameplayBasics, "Gameplay Basics"},
                        {Tutorials.Chains, "Chains Tutorial"},
                        {Tutorials.FoodChains, "Food Chains"},
                        {Tutorials.DarkExplosive, "Bomber Creatures"},
                        {Tutorials.SuperFoods, "Super Foods"},
                        {Tutorials.InfectedCreatures, "Infected Creatures"},
                        {Tutorials.BonusAnyColor, "Multicolor Creatures"},
                        {Tutorials.Soda, "Soda Tutorial"},
                        {Tutorials.Wall, "Blocker Creatures"},
                        {Tutorials.Pepper, "Pepper Tutorial"},
                        {Tutorials.Puzzle1, "Puzzle"}
                    }
                },
                { Supportedlanguages.Ru,
                    new Dictionary<Tutorials, string>
                    {
                        {Tutorials.GameplayBasics, "Как играть"},
                        {Tutorials.Chains, "Цепи"},
                        {Tutorials.FoodChains, "Пищевая цепь"},
                        {Tutorials.DarkExplosive, "Бомба"},
                        {Tutorials.SuperFoods, "Супер Еда"},
                        {Tutorials.InfectedCreatures, "Заразные"},
                        {Tutorials.BonusAnyColor, "Радужные зверьки"},
                        {Tutorials.Soda, "Газировка"},
                        {Tutorials.Wall, "Стена"},
                        {Tutorials.Pepper, "Горячий перец"},
                        {Tutorials.Puzzle1, "Головоломка"}
                    }
                }
            };
    }
}
