/*
 * Asynchronously derives a search document's title, description and content text, each possibly
 * null, from an item.
 */
namespace GALREVAN.SearchService.Business
{
    public interface ISearchDocumentBuilder<T>
    {
        Task<string?> BuildDocumentTitle(T item);

        Task<string?> BuildDocumentDescription(T item);

        Task<string?> BuildDocumentContent(T item);
    }
}
