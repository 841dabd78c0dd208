/*
 * Declares asynchronous indexing of one item, addressed by application id and item id.
 */
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business;

public interface IObjectIndexer<T>
{
    Task Index(
        string applicationId,
        string id
    );
}
