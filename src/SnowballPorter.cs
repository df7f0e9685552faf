using Lucene.Net.Tartarus.Snowball;

namespace Clusters
{
    /// <summary>
    /// Stemmer that hands the lowercased word on to a Snowball stemmer. The stemmer keeps state
    /// between calls, and the pool threads share one inspector's Porter, so calls take turns.
    /// </summary>
    public class SnowballPorter : Porter
    {
        private SnowballProgram stemmer;

        public SnowballPorter(SnowballProgram stemmer)
        {
            this.stemmer = stemmer;
        }

        public override string Transform(string word)
        {
            string text = word.ToLower();
            lock (stemmer)
            {
                stemmer.SetCurrent(text);
                stemmer.Stem();
                return stemmer.Current;
            }
        }
    }
}
