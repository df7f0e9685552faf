/*
 * Runs each command of the program end to end on small folders of saved pages and checks the JSON
 * it prints: which languages and pages are listed, which pages count as news, how articles fall
 * into categories, how pages of one story join a thread, and how the top command groups threads.
 * Each test builds its own PageFolder, writes pages with Add, runs a command with Run and reads
 * file names back with Articles; the using block deletes the folder afterwards. The last two tests
 * call the language detector and the English and Russian inspectors directly.
 */
using System;
using System.Linq;
using System.Text.Json;
using Xunit;

namespace Clusters.Tests
{
    public class CommandsTests
    {
        /// <summary>
        /// Headline and description pairs reused by several tests: an English sports story, an
        /// English economy story and a Russian sports story.
        /// </summary>
        private const string Football = "Liverpool defeated Chelsea in a tense football match on Sunday evening";
        private const string FootballText = "The football team won the league match after a late goal from their young player";
        private const string Bank = "Central bank warns that inflation will keep rising through next year";
        private const string BankText = "The bank said the market expects higher prices for oil and food in the coming months";
        private const string Hockey = "Сборная России выиграла хоккейный матч у команды Канады в финале турнира";
        private const string HockeyText = "Хоккейная команда выиграла финал турнира после гола в овертайме, сообщил тренер сборной";

        /// <summary>
        /// Three pages of one story beside forty pages that share only their frame words, so the
        /// story's words weigh above 0.5.
        /// </summary>
        private static void AddStory(PageFolder folder)
        {
            // The three titles reorder the same story words, and all three pages share one
            // description and heading, so the story words recur in every field of every story
            // page.
            string[] titles =
            {
                "Volcano eruption in Iceland forces evacuation of the fishing town Grindavik",
                "Iceland volcano eruption forces evacuation of fishing town Grindavik residents",
                "Evacuation of Grindavik fishing town as volcano eruption hits Iceland"
            };
            // Each story page gets its own site, and its publish hour is built from i, so the
            // three pages are one hour apart.
            for (int i = 0; i < 3; i++)
            {
                folder.Add("s" + i + ".html", "https://www.site" + i + ".com/news/" + i, titles[i],
                    "Lava from the volcano eruption near Grindavik reached the fishing town and residents were evacuated by police",
                    "Volcano eruption near Grindavik fishing town in Iceland", "2026-12-02T1" + i + ":00:00+00:00");
            }
            // Seventeen consonants; pairs of them build made-up filler words that no other page
            // contains.
            const string letters = "bcdfghjklmnprstvz";
            for (int i = 0; i < 40; i++)
            {
                // Worked example: i = 0 gives "vorbabubex vorbabucex vorbabudex", and i = 18 takes
                // letters[1] twice, giving "vorcacubex vorcacucex vorcacudex"; since (i % 17, i /
                // 17) differs for every i below 40, no two filler pages share these words.
                string words = string.Join(" ", Enumerable.Range(0, 3).Select(k => "vor" + letters[i % 17] + "a" + letters[i / 17] + "u" + letters[k] + "ex"));
                // Only the council frame words are common to the filler pages, in the title,
                // description and heading alike.
                folder.Add("f" + i + ".html", "https://www.daily" + i + ".com/news/" + i,
                    "The regional council said on Monday that the plan for " + words + " will be reviewed",
                    "The regional council said the plan for the regional project will be reviewed by the regional council again",
                    "Regional council " + words);
            }
        }

        [Fact]
        public void LanguagesListsEnglishAndRussianPagesOnly()
        {
            using (PageFolder folder = new PageFolder())
            {
                folder.Add("en.html", "https://www.example.com/world/1", Bank, BankText, "Bank warns");
                folder.Add("ru.html", "https://www.primer.com/sport/2", Hockey, HockeyText, "Сборная выиграла");
                // A German page; the detector names it de (see LangDetectorNamesTheLanguage), yet
                // the expected output lists only the en and ru entries.
                folder.Add("de.html", "https://www.beispiel.de/politik/3", "Die Regierung in Berlin hat am Montag einen neuen Plan für die Schulen vorgestellt",
                    "Der Minister sagte, dass die Schulen im ganzen Land mehr Geld bekommen sollen", "Neuer Plan");

                JsonElement output = folder.Run(Command.Languages);

                // Entries come in the order en then ru, and each one lists only the pages of its
                // own language.
                Assert.Equal(new[] { "en", "ru" }, output.EnumerateArray().Select(e => e.GetProperty("lang_code").GetString()));
                Assert.Equal(new[] { "en.html" }, PageFolder.Articles(output[0]));
                Assert.Equal(new[] { "ru.html" }, PageFolder.Articles(output[1]));
            }
        }

        [Fact]
        public void NewsLeavesOutPageThatIsNotNews()
        {
            using (PageFolder folder = new PageFolder())
            {
                folder.Add("bank.html", "https://www.example.com/world/1", Bank, BankText, "Bank warns");
                // A how-to title under a home section of the URL; it must be absent from the news
                // list.
                folder.Add("howto.html", "https://www.example.com/home/2", "How to bake good bread at home in ten simple steps",
                    "A simple guide with flour, water, salt and yeast for beginners who want to bake at home", "How to bake bread");
                // The og:url tag is written with empty content, yet the page is still expected in
                // the news list in both modes.
                folder.Add("nourl.html", "", Bank, BankText, "Bank warns");

                // The order of articles in the output is not fixed, so both sides are sorted; the
                // second call repeats the check in title mode.
                Assert.Equal(new[] { "bank.html", "nourl.html" }, PageFolder.Articles(folder.Run(Command.News)[0]).OrderBy(a => a));
                Assert.Equal(new[] { "bank.html", "nourl.html" }, PageFolder.Articles(folder.Run(Command.News, true)[0]).OrderBy(a => a));
            }
        }

        [Fact]
        public void NewsListsEveryPageOnceOverManyFolders()
        {
            using (PageFolder folder = new PageFolder())
            {
                // i runs over 216 pages: 1 + i / 72 picks one of three top folders of 72 pages,
                // and i / 3 % 24 picks an hour subfolder 00 to 23 of three pages each, so i = 100
                // lands in the second top folder, subfolder 09, as p100.html.
                string[] names = Enumerable.Range(0, 216).Select(i => "2019110" + (1 + i / 72) + "/" + (i / 3 % 24).ToString("00") + "/p" + i + ".html").ToArray();
                foreach (string name in names)
                {
                    // Add only writes the file, so the nested folders have to exist first.
                    System.IO.Directory.CreateDirectory(System.IO.Path.GetDirectoryName(System.IO.Path.Combine(folder.Path, name)));
                    folder.Add(name, "https://www.example.com/world/" + name, Bank, BankText, "Bank warns");
                }

                // The output holds file names without folders, so the expected list strips them;
                // comparing the sorted sequences also checks that no page is listed twice.
                Assert.Equal(names.Select(System.IO.Path.GetFileName).OrderBy(n => n), PageFolder.Articles(folder.Run(Command.News)[0]).OrderBy(n => n));
            }
        }

        [Fact]
        public void CategoriesFileArticlesByKeywords()
        {
            using (PageFolder folder = new PageFolder())
            {
                folder.Add("football.html", "https://www.example.com/sport/1", Football, FootballText, "Liverpool defeated Chelsea");
                folder.Add("bank.html", "https://www.example.com/world/2", Bank, BankText, "Bank warns");
                // No word here points to a named category, so this page is expected under other,
                // the last entry.
                folder.Add("park.html", "https://www.example.com/news/3", "Mayor says the city will open a new park in the spring",
                    "The mayor of the city said the new park opens in spring near the old river", "Mayor opens park");

                JsonElement output = folder.Run(Command.Categories);

                // All seven categories appear in this fixed order, including those with no
                // articles.
                Assert.Equal(new[] { "society", "economy", "technology", "sports", "entertainment", "science", "other" },
                    output.EnumerateArray().Select(e => e.GetProperty("category").GetString()));
                // Index 1 is economy, 3 is sports and 6 is other, following the order asserted
                // above.
                Assert.Equal(new[] { "bank.html" }, PageFolder.Articles(output[1]));
                Assert.Equal(new[] { "football.html" }, PageFolder.Articles(output[3]));
                Assert.Equal(new[] { "park.html" }, PageFolder.Articles(output[6]));
            }
        }

        [Fact]
        public void CategoriesKeepEveryNewsArticleOfBothLanguages()
        {
            using (PageFolder folder = new PageFolder())
            {
                folder.Add("football.html", "https://www.example.com/sport/1", Football, FootballText, "Liverpool defeated Chelsea");
                folder.Add("hockey.html", "https://www.primer.com/sport/2", Hockey, HockeyText, "Сборная выиграла");

                string[] news = PageFolder.Articles(folder.Run(Command.News)[0]);
                // Flattens the articles of every category so each news page of either language can
                // be looked up.
                string[] filed = folder.Run(Command.Categories).EnumerateArray().SelectMany(PageFolder.Articles).ToArray();

                Assert.Equal(2, news.Length);
                Assert.All(news, article => Assert.Contains(article, filed));
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void ThreadsJoinPagesOfOneStory(bool titleMode)
        {
            using (PageFolder folder = new PageFolder())
            {
                AddStory(folder);

                // Exactly one thread comes out: the forty filler pages, which share only frame
                // words, form none, in full and title mode alike.
                JsonElement thread = Assert.Single(folder.Run(Command.Threads, titleMode).EnumerateArray());

                Assert.Equal(new[] { "s0.html", "s1.html", "s2.html" }, PageFolder.Articles(thread).OrderBy(a => a));
                // The thread title comes from the story pages, so it contains the town's name.
                Assert.Contains("Grindavik", thread.GetProperty("title").GetString());
            }
        }

        [Fact]
        public void ThreadsListEveryArticleInOneThreadOnly()
        {
            const string letters = "bcdfghjklmnprstvz";
            const string url = "https://www.example.com/news/1";
            // Each n picks three letters in base 17, so every n below 4913 gives its own word; n =
            // 300 takes letters[11], letters[0] and letters[1], giving "qpaboccex".
            Func<int, int, string> words = (start, count) => string.Join(" ", Enumerable.Range(start, count)
                .Select(n => "q" + letters[n % 17] + "a" + letters[n / 17 % 17] + "o" + letters[n / 289 % 17] + "ex"));
            // The workers take the short pages a, the middle pages c and the long pages b; each b
            // holds the words of its a and its c, so two or three workers reach it at once. Words
            // shared by a third of the pages make each worker's search long.
            for (int run = 0; run < 3; run++)
            {
                using (PageFolder folder = new PageFolder())
                {
                    // 150 groups of three pages, 450 pages in all, spread over eight subfolders by
                    // i % 8.
                    for (int i = 0; i < 150; i++)
                    {
                        string dir = "d" + i % 8;
                        // i % 3 picks a start of 4200, 4203 or 4206, giving three disjoint word
                        // triples, each shared by the 150 pages of 50 groups.
                        string frame = "Officials said on Monday that the city council will review " + words(4200 + i % 3 * 3, 3) + " ";
                        System.IO.Directory.CreateDirectory(System.IO.Path.Combine(folder.Path, dir));
                        // For group i, a holds words i*28 to i*28+11, c holds i*28+12 to i*28+27
                        // and b holds all 28; for i = 1 that is 28–39, 40–55 and 28–55.
                        folder.Add(dir + "/a" + i + ".html", url, frame + words(i * 28, 12), "", "");
                        folder.Add(dir + "/c" + i + ".html", url, frame + words(i * 28 + 12, 16), "", "");
                        folder.Add(dir + "/b" + i + ".html", url, frame + words(i * 28, 28), "", "");
                    }

                    // A fresh folder in each run, since which worker reaches a b page first can
                    // change from run to run.
                    string[] listed = folder.Run(Command.Threads).EnumerateArray().SelectMany(PageFolder.Articles).ToArray();

                    Assert.NotEmpty(listed);
                    // A list equal to its Distinct means no article sits in two threads or twice
                    // in one thread.
                    Assert.Equal(listed.Distinct(), listed);
                }
            }
        }

        [Fact]
        public void TopListsAnyThenCategoriesWithTheirThreads()
        {
            using (PageFolder folder = new PageFolder())
            {
                AddStory(folder);

                JsonElement output = folder.Run(Command.Top);

                // any comes first, then the seven categories in the order the categories command
                // uses.
                Assert.Equal(new[] { "any", "society", "economy", "technology", "sports", "entertainment", "science", "other" },
                    output.EnumerateArray().Select(e => e.GetProperty("category").GetString()));
                // Only the story thread is listed under any, with its three pages.
                JsonElement any = Assert.Single(output[0].GetProperty("threads").EnumerateArray());
                Assert.Equal(3, PageFolder.Articles(any).Length);
                JsonElement society = Assert.Single(output[1].GetProperty("threads").EnumerateArray());
                // The same story thread is also listed under society, with the same title.
                Assert.Equal(any.GetProperty("title").GetString(), society.GetProperty("title").GetString());
            }
        }

        [Fact]
        public void LangDetectorNamesTheLanguage()
        {
            // The detector also names languages such as de, although the commands keep only en and
            // ru pages.
            Assert.Equal("en", LangDetector.Instance.Detect("The government announced a new plan for the schools on Monday"));
            Assert.Equal("ru", LangDetector.Instance.Detect("Правительство объявило о новом плане для школ в понедельник"));
            Assert.Equal("de", LangDetector.Instance.Detect("Die Regierung hat am Montag einen neuen Plan für die Schulen vorgestellt"));
        }

        [Fact]
        public void IsNewsMatchesVerbsExactlyOrByEnding()
        {
            LanguageInspector en = new LanguageInspectorEn();

            // The titles with forewarned and with a capitalised Says are taken as news; the titles
            // with write and the how-to title are not.
            Assert.True(en.IsNews(WordsCombination.Parse("Town forewarned of storm")));
            Assert.True(en.IsNews(WordsCombination.Parse("Mayor Says park opens")));
            Assert.False(en.IsNews(WordsCombination.Parse("Students write essays")));
            Assert.False(en.IsNews(WordsCombination.Parse("How to bake good bread at home")));
            Assert.True(new LanguageInspectorRu().IsNews(WordsCombination.Parse("Министр заявил о новом плане")));
        }
    }
}
