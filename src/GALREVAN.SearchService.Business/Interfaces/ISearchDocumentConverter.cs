/*
 * Contracts for turning a domain object into a SearchDocument, one generic per call and one per
 * type that is async.
 */
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business
{
    public interface ISearchDocumentConverter
    {
        SearchDocument ConvertFromObject<T>(T item);
    }

    public interface ISearchDocumentConverter<T>
    {
        Task<SearchDocument> ConvertFromObject(T item);
    }
}
