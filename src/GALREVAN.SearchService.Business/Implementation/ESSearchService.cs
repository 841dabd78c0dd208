/*
 * Stores, searches and removes search documents in Elasticsearch, with one index per application.
 * Callers index batches of documents, filter them by object type and full-text terms with paging,
 * and delete them singly, in batches or all at once for an application. Every index name comes
 * from the application id, and the constructor creates any configured index that is missing. Write
 * and delete failures are logged rather than thrown, so callers learn the outcome only from the
 * ids or counts returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Elasticsearch.Net;
using Nest;
using GALREVAN.Framework.Common;
using GALREVAN.Framework.ElasticSearch;
using GALREVAN.Framework.ElasticSearch.Configs;
using GALREVAN.SearchService.Entities;
using Serilog;

namespace GALREVAN.SearchService.Business.Implementation
{
    public class ESSearchService : ElasticSearchServiceBase, ISearchService
    {

        /// <summary>
        /// Starts index creation, but the constructor does not await the returned task, so
        /// construction can finish before the indices exist.
        /// </summary>
        public ESSearchService(SearchServiceSettings searchServiceSettings) : base(searchServiceSettings)
        {
            GenerateIndices();
        }

        public async Task<Pagination<SearchDocument>> FilterAsync(SearchDocumentQueryModel model)
        {
            var indexName = BuildIndexName(model.ApplicationId.ToString());

            // Each optional condition is ANDed onto this container, so a query with both fields
            // set must match both.
            QueryContainer filter = null;

            if (!string.IsNullOrWhiteSpace(model.ObjectType))
            {
                // Uses the keyword subfield so ObjectType matches the exact stored value, not
                // analyzed tokens.
                filter &= new TermQuery { Field = Infer.Field<SearchDocument>(x => x.ObjectType.Suffix("keyword")), Value = model.ObjectType };
            }

            if (!string.IsNullOrWhiteSpace(model.FullTextSearch))
            {
                // An analyzed match, so any term of FullTextSearch can hit SearchKeyword.
                filter &= new MatchQuery { Field = Infer.Field<SearchDocument>(x => x.SearchKeyword), Query = model.FullTextSearch};
            }
            
            var request = new SearchRequest<SearchDocument>(index: indexName)
            {
                Query = new BoolQuery()
                {
                    Must = new QueryContainer[]{ filter }
                }
            };

            // The query model also carries the paging values that GetPagedAsync applies.
            return await ESClient.GetPagedAsync(request, model).ConfigureAwait(false);
        }

        public async Task<IEnumerable<string>> IndexAsync(IList<SearchDocument> searchDocuments)
        {
            var bulkRequest = new BulkRequest();
            // Refreshing after the write makes the new documents searchable as soon as this call
            // returns.
            bulkRequest.Refresh = Refresh.True;
            bulkRequest.Operations = new List<IBulkOperation>();
            foreach (var searchDocument in searchDocuments)
            {
                var operation = new BulkIndexOperation<SearchDocument>(searchDocument);
                // Reusing the document's Id means indexing the same Id again overwrites the
                // earlier copy instead of adding a duplicate.
                operation.Id = searchDocument.Id;
                // Each document picks its own application index, so one batch can write to several
                // indices.
                operation.Index = BuildIndexName(searchDocument); 
                bulkRequest.Operations.Add(operation);
            }

            var response = await ESClient.BulkAsync(bulkRequest);

            if (!response.IsValid)
            {
                Log.Error(response.ToString());
            }

            // Only items Elasticsearch accepted are returned, so a partial failure yields a
            // shorter list.
            return response.Items.Where(x => x.IsValid).Select(x => x.Id);
        }

        public async Task<string> DeleteAsync(string applicationId, string id)
        {
            var deleteRequest = new DeleteRequest(BuildIndexName(applicationId), id);
            var response = await ESClient.DeleteAsync(deleteRequest);

            if (!response.IsValid)
            {
                Log.Error(response.ToString());
            }

            // Null signals failure, for example when the id does not exist.
            return response.IsValid ? id : null;
        }

        public async Task<IEnumerable<string>> DeleteManyAsync(string applicationId, IEnumerable<string> documentIds)
        {
            var bulkRequest = new BulkRequest();
            bulkRequest.Refresh = Refresh.True;
            bulkRequest.Operations = new List<IBulkOperation>();
            foreach (var id in documentIds)
            {
                var operation = new BulkDeleteOperation<SearchDocument>(id);
                operation.Index = BuildIndexName(applicationId);
                bulkRequest.Operations.Add(operation);
            }

            var response = await ESClient.BulkAsync(bulkRequest);

            if (!response.IsValid)
            {
                Log.Error(response.ToString());
            }

            // Ids that were not found do not come back as "deleted", so they are left out of the
            // result.
            return response.Items.Where(x => x.Result == "deleted").Select(x => x.Id);
        }

        public async Task<long?> DeleteAllAsync(string applicationId)
        {
            // Removes every document in the application's index but keeps the index itself.
            var request = new DeleteByQueryRequest(BuildIndexName(applicationId));
            request.Query = new MatchAllQuery();
            request.Refresh = true;
            var response = await ESClient.DeleteByQueryAsync(request);

            if (!response.IsValid)
            {
                Log.Error(response.ToString());
            }

            // The count of removed documents, e.g. 0 when the index was already empty.
            return response.Deleted;
        }

        private string BuildIndexName(SearchDocument searchDocument)
        {
            return BuildIndexName(searchDocument.ApplicationId);
        }

        public async Task GenerateIndices()
        {
            // Only creates missing indices with default settings and never changes existing ones.
            foreach (var elasticSearchSetting in SearchServiceSettings.ElasticSearchSettings)
            {
                var indexName = ElasticUtils.BuildIndexNameFromSetting(elasticSearchSetting);
                if (!(await ESClient.Indices.ExistsAsync(indexName)).Exists)
                {
                    await ESClient.Indices.CreateAsync(indexName);
                }
            }
        }
    }
}
