using Lucene.Net.Tartarus.Snowball.Ext;

namespace Clusters
{
    /// <summary>
    /// English stemmer: the Snowball Porter stemmer.
    /// </summary>
    public class PorterEn : SnowballPorter
    {
        public PorterEn() : base(new PorterStemmer()) { }
    }
}
