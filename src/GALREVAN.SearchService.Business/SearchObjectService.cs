/*
 * Indexes and deletes search documents for objects of any type T. Objects are turned into
 * documents by the injected converter, then passed to the search service, which returns the
 * indexed ids; deletes are forwarded directly by id. The obsolete subclass only forwards its
 * constructor arguments and adds no behavior.
 */
using GALREVAN.Framework.ElasticSearch.Services;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// Kept only as an alias so existing references still compile, with a warning.
/// </summary>
[Obsolete("Use DefaultSearchObjectService instead.")]
public class SearchObjectService<T> : DefaultSearchObjectService<T>
{
    public SearchObjectService(ISearchService searchService, ISearchDocumentConverter<T> converter) :
        base(searchService, converter)
    {
    }
}

public class DefaultSearchObjectService<T> : ISearchObjectService<T>
{
    private readonly ISearchDocumentConverter<T> _converter;
    private readonly ISearchService _searchService;

    public DefaultSearchObjectService(ISearchService searchService, ISearchDocumentConverter<T> converter)
    {
        _searchService = searchService;
        _converter = converter;
    }

    public virtual async Task<string> IndexAsync(Guid applicationId, T item)
    {
        var doc = await _converter.ConvertFromObject(item);

        // A null conversion yields an empty string rather than a call to the search service.
        if (doc is null) return string.Empty;

        var indexedDoc = await _searchService.IndexAsync(new List<SearchDocumentResponseModel> { doc });

        // Returns null if the service returns null or an empty list.
        return indexedDoc?.FirstOrDefault();
    }

    public virtual async Task<IEnumerable<string>> IndexAsync(Guid applicationId, IEnumerable<T> items)
    {
        var indexedList = new List<string>();
        var docs = new List<SearchDocumentResponseModel>();

        foreach (var item in items)
        {
            docs.Add(await _converter.ConvertFromObject(item));
        }

        // Items the converter maps to null are dropped here, so the result can hold fewer ids than
        // items were given.
        docs = docs.Where(x => x is not null).ToList();

        // Documents are sent fifty at a time: 120 documents make calls of 50, 50 and 20.
        foreach (var chunk in docs.Chunk(50))
        {
            var indexedDocs = await _searchService.IndexAsync(chunk.ToList());
            // Null or empty responses for a chunk are skipped, so one failing chunk does not stop
            // the others.
            if (indexedDocs is not null && indexedDocs.Any())
            {
                indexedList.AddRange(indexedDocs);
            }
        }

        return indexedList;
    }

    public virtual async Task<string> DeleteAsync(Guid applicationId, Guid id)
    {
        // Both ids are passed to the service as strings.
        return await _searchService.DeleteAsync(applicationId.ToString(), id.ToString());
    }

    public virtual async Task<IEnumerable<string>> DeleteManyAsync(string applicationId, IEnumerable<string> documentIds)
    {
        return await _searchService.DeleteManyAsync(applicationId.ToString(), documentIds);
    }

    public virtual async Task<long?> DeleteAllAsync(string applicationId)
    {
        return await _searchService.DeleteAllAsync(applicationId.ToString());
    }
}
