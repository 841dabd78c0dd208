/*
 * Contract for indexing search documents and for deleting them by application id plus one id,
 * several ids, or all at once.
 */
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business
{
    public interface ISearchService
    {
        Task<IEnumerable<string>> IndexAsync(IList<SearchDocument> searchDocuments);

        Task<string> DeleteAsync(string applicationId, string id);

        Task<IEnumerable<string>> DeleteManyAsync(string applicationId, IEnumerable<string> documentIds);

        Task<long?> DeleteAllAsync(string applicationId);
    }
}
