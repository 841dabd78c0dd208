// Stand-in for the maker's framework (GALREVAN.Framework.ElasticSearch.Services): the search object service.
namespace GALREVAN.Framework.ElasticSearch.Services;

public interface ISearchObjectService<T>
{
    Task<string> IndexAsync(Guid applicationId, T item);
    Task<IEnumerable<string>> IndexAsync(Guid applicationId, IEnumerable<T> items);
    Task<string> DeleteAsync(Guid applicationId, Guid id);
    Task<IEnumerable<string>> DeleteManyAsync(string applicationId, IEnumerable<string> documentIds);
    Task<long?> DeleteAllAsync(string applicationId);
}
