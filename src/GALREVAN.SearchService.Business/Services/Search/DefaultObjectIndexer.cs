/*
 * Indexes one object by id: looks it up through the object getter, converts it to a search
 * document and sends it to the search service. When the lookup yields null nothing is indexed.
 * Only failures from the indexing call itself are caught and logged, so errors from the lookup or
 * the conversion reach the caller.
 */
using Microsoft.Extensions.Logging;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business
{
    public class DefaultObjectIndexer<T> : IObjectIndexer<T>
    {
        protected readonly ISearchObjectGetterService<T> SearchObjectGetter;
        protected readonly ISearchDocumentConverter<T> SearchDocumentConverter;
        protected readonly ISearchService SearchService;
        protected readonly ILogger<DefaultObjectIndexer<T>> Logger;

        public DefaultObjectIndexer(ISearchObjectGetterService<T> searchObjectGetter, ISearchDocumentConverter<T> searchDocumentConverter, ISearchService searchService, ILogger<DefaultObjectIndexer<T>> logger)
        {
            SearchObjectGetter = searchObjectGetter;
            SearchService = searchService;
            SearchDocumentConverter = searchDocumentConverter;
            Logger = logger;
        }

        public virtual async Task Index(string applicationId, string id)
        {
            var item = await SearchObjectGetter.FindSearchObjectAsync(applicationId, id);
            if (item == null)
                return;
            var document = await SearchDocumentConverter.ConvertFromObject(item);
            try
            {
                // The single document is wrapped in an array because IndexAsync takes a
                // collection; if it fails, the error is logged with the application id and object
                // id and not rethrown.
                await SearchService.IndexAsync(new[] { document });
            }
            catch (Exception exc)
            {
                Logger.LogError(exc, $"Type {nameof(T)} index error. AppId={applicationId}, Id={id}.");
            }
        }
    }
}
