/*
 * Exposes a read-only string identifier for an object.
 */
namespace Clusters
{
    public interface IUnique
    {
        string ID { get; }
    }
}
