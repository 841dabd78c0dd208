/*
 * Per-source contract; the global indexer calls every registered implementation with one
 * application id.
 */
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business;

public interface ISearchIndexer
{
    Task Index(
        string applicationId
    );
}
