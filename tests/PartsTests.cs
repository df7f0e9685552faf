/*
 * Checks the program's parts one at a time: word splitting, meta tag and URL helpers, reading a
 * page in full and in title mode, and the usage message on bad arguments. It also checks that a
 * word counter, the inspector word lists and the stemmers give the same results when many threads
 * use them at once. RunAtOnce holds its threads at a barrier so they reach shared state together.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace Clusters.Tests
{
    public class PartsTests
    {
        [Fact]
        public void WordsCombinationSplitsWords()
        {
            // Hyphens stay inside a word, digits are dropped (ab1c gives abc), and the &quot;
            // entities and brackets split words off, leaving four words; GetText(2) joins the
            // first two.
            WordsCombination words = WordsCombination.Parse("Well-known ab1c, &quot;x&quot; (done)");

            Assert.Equal(new[] { "Well-known", "abc", "x", "done" }, words.Elements.Select(e => e.ToString()));
            Assert.Equal("Well-known abc", words.GetText(2));
            // Empty input gives null rather than an empty combination.
            Assert.Null(WordsCombination.Parse(""));
        }

        [Fact]
        public void ParserHelperReadsMetaContent()
        {
            Assert.Equal("Rain in Paris", ParserHelper.GetContent("<meta property=\"og:title\" content=\"Rain in Paris\"/>", "og:title"));
            // Single quotes work too, and the &quot; entities vanish from the value.
            Assert.Equal("a b", ParserHelper.GetContent("property='og:title' content='a &quot;b&quot;'", "og:title"));
            // The value ends at its own closing quote, so a following attribute does not leak into
            // it.
            Assert.Equal("Rain", ParserHelper.GetContent("property=\"og:title\" content=\"Rain\" itemprop=\"headline\"", "og:title"));
            // Blank content gives null, the same as a missing property.
            Assert.Null(ParserHelper.GetContent("property=\"og:title\" content=\" \"", "og:title"));
            Assert.Null(ParserHelper.GetContent("property=\"og:url\" content=\"x\"", "og:title"));
        }

        [Fact]
        public void ParserHelperTakesTopLevelDomain()
        {
            // The last label of the host is taken; a host without a dot gives null.
            Assert.Equal("ru", ParserHelper.GetDomain("https://lenta.ru/news/1"));
            Assert.Equal("com", ParserHelper.GetDomain("https://www.example.com/a"));
            Assert.Null(ParserHelper.GetDomain("localhost"));
        }

        [Fact]
        public void ParserHelperTellsNewsUrl()
        {
            // The section match ignores case: Sport counts, while home does not.
            Assert.True(ParserHelper.IsNewsUrl("https://example.com/Sport/1"));
            Assert.False(ParserHelper.IsNewsUrl("https://example.com/home/bread"));
        }

        [Fact]
        public void HtmlPageReadsHeadAndHeadings()
        {
            using (PageFolder folder = new PageFolder())
            {
                string file = folder.Add("a.html", "https://www.example.com/news/1", "Mayor says the city will open a new park",
                    "The mayor of the city said the new park opens in spring", "Mayor opens park", "2026-12-01T10:30:00+02:00");
                HtmlPage page = new HtmlPage(new ValtaBex(folder.Path, Command.Top, false), file);
                page.Parse();

                Assert.Equal("en", page.Language.ID);
                Assert.True(page.IsNews);
                Assert.Equal("Mayor says the city will open a new park", page.TitleText);
                // The description has 12 words.
                Assert.Equal(12, page.Description.Elements.Count);
                // The +02:00 offset is applied, so 10:30 local time becomes 08:30 UTC.
                Assert.Equal(new DateTime(2026, 12, 1, 8, 30, 0), page.Time.ToUniversalTime());
                // Walks from html to body and takes the first element inside it.
                HtmlElement h1 = page.Root.Elements.OfType<HtmlElement>().Single(e => e.name == "html")
                    .Elements.OfType<HtmlElement>().Single(e => e.name == "body").Elements.OfType<HtmlElement>().First();
                Assert.Equal("h1", h1.name);
                Assert.Equal("Mayor opens park", h1.GetText());
            }
        }

        [Fact]
        public void HtmlPageTakesLanguageFromRuDomainOrSevenWords()
        {
            using (PageFolder folder = new PageFolder())
            {
                ValtaBex helper = new ValtaBex(folder.Path, Command.Languages, false);
                // The title has only two words, yet the ru domain still makes the page Russian.
                HtmlPage ru = new HtmlPage(helper, folder.Add("ru.html", "https://lenta.ru/1", "Short title", "Short text", "Head"));
                // A six-word title with a one-word description under a com domain leaves Language
                // null.
                HtmlPage none = new HtmlPage(helper, folder.Add("en.html", "https://www.example.com/1", "Mayor says the city will open", "Park", "Head"));
                ru.Parse();
                none.Parse();

                Assert.Equal("ru", ru.Language.ID);
                Assert.Null(none.Language);
            }
        }

        [Fact]
        public void HtmlPageTitleModeReadsTitleOnly()
        {
            using (PageFolder folder = new PageFolder())
            {
                string file = folder.Add("a.html", "https://www.example.com/home/1", "Mayor says the city will open a park",
                    "The mayor of the city said the new park opens in spring", "Mayor opens park");
                HtmlPageTitleMode page = new HtmlPageTitleMode(new ValtaBex(folder.Path, Command.Top, true), file);
                page.Parse();

                Assert.Equal("en", page.Language.ID);
                // IsNews holds although the URL section is home.
                Assert.True(page.IsNews);
                Assert.Equal(8, page.Title.Elements.Count);
                // The default time has a +00:00 offset, so the UTC value keeps its 10:00.
                Assert.Equal(new DateTime(2026, 12, 1, 10, 0, 0), page.Time.ToUniversalTime());
                // Title mode builds neither the element tree nor the description.
                Assert.Null(page.Root);
                Assert.Null(page.Description);
            }
        }

        [Theory]
        [InlineData()]
        [InlineData("bogus", ".")]
        [InlineData("news", "no-such-folder")]
        [InlineData("news", ".", "full")]
        public void ProgramPrintsUsageOnWrongArguments(params string[] args)
        {
            TextWriter console = Console.Out;
            StringWriter output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Calls the program's entry point by reflection while its output is captured;
                // restoring Console.Out in finally keeps later tests printing to the console.
                typeof(ValtaBex).Assembly.EntryPoint.Invoke(null, new object[] { args });
            }
            finally
            {
                Console.SetOut(console);
            }

            Assert.Contains("usage: valtabex", output.ToString());
            // No JSON array is printed; only the usage message appears.
            Assert.DoesNotContain("[", output.ToString());
        }

        /// <summary>
        /// Runs work on count threads of their own, which start it at once.
        /// </summary>
        private static void RunAtOnce(int count, Action<int> work)
        {
            // The barrier lets every thread through only after all count threads have arrived, so
            // the work starts together.
            Barrier barrier = new Barrier(count);
            Thread[] threads = Enumerable.Range(0, count).Select(k => new Thread(() =>
            {
                barrier.SignalAndWait();
                work(k);
            })).ToArray();
            Array.ForEach(threads, t => t.Start());
            Array.ForEach(threads, t => t.Join());
        }

        [Fact]
        public void CellCountsWordsAddedFromSeveralThreads()
        {
            Cell cell = new Cell("park", new LanguageInspectorEn());
            Document[] documents = Enumerable.Range(0, 1000).Select(i => new Document("p.html", "en", null, null, DateTime.MinValue, i)).ToArray();

            // 4 threads × 250000 adds = 1,000,000 adds, which hit each of the 1000 documents 1000
            // times.
            RunAtOnce(4, k =>
            {
                for (int i = 0; i < 250000; i++)
                    cell.Add(documents[i % 1000]);
            });

            Assert.Equal(1000000, cell.OccurrenceNumber);
            // Repeated adds of one document count in OccurrenceNumber every time but put it in
            // Documents only once.
            Assert.Equal(1000, cell.Documents.Count);
        }

        [Fact]
        public void InspectorListsAreWholeForThreadsThatAskFirstAtOnce()
        {
            WordsCombination title = WordsCombination.Parse("Mayor says");
            for (int i = 0; i < 300; i++)
            {
                // A new inspector each round, so the four threads are the first to ask for its
                // lists; 300 rounds give the timing many chances.
                LanguageInspector en = new LanguageInspectorEn();
                bool[] found = new bool[4];

                RunAtOnce(4, k => found[k] = en.IsStopWord("the") && en.IsNews(title));

                Assert.All(found, Assert.True);
            }
        }

        [Fact]
        public void StemmersIgnoreCapitals()
        {
            // Capitals are removed before stemming, so Elections gives elect.
            Assert.Equal("elect", new PorterEn().Transform("Elections"));
            Assert.Equal(new PorterEn().Transform("running"), new PorterEn().Transform("RUNNING"));
            Assert.Equal(new PorterRu().Transform("выборы"), new PorterRu().Transform("Выборы"));
        }

        [Fact]
        public void StemmerIsSafeOnSeveralThreads()
        {
            Porter porter = new PorterRu();
            string[] words = { "правительство", "выборы", "президентом", "столицы" };
            string[] stems = words.Select(porter.Transform).ToArray();

            // 200000 calls on pool threads share one stemmer, and each must return the same stem
            // as the single-thread call.
            Parallel.For(0, 200000, i => Assert.Equal(stems[i % 4], porter.Transform(words[i % 4])));
        }
    }
}
