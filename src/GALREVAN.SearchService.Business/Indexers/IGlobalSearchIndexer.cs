/*
 * Declares one asynchronous indexing operation keyed only by application id.
 */
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business;

public interface IGlobalSearchIndexer
{
    Task Index(
        string applicationId
    );
}
