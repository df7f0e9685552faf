/*
 * A count plus an indexer that reads and writes items of type T.
 */
namespace Clusters
{
    public interface IDataSeries<T>
    {
        int Count
        {
            get;
        }
        T this[int index]
        {
            get;
            set;
        }
    }

}
