using Lucene.Net.Tartarus.Snowball.Ext;

namespace Clusters
{
    /// <summary>
    /// Russian stemmer: the Snowball Russian stemmer.
    /// </summary>
    public class PorterRu : SnowballPorter
    {
        public PorterRu() : base(new RussianStemmer()) { }
    }
}
