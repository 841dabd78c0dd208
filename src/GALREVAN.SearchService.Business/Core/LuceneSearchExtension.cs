/*
 * Runs a Lucene query for one page of results and turns each hit into a SearchDocument.
 * GetPagedAsync asks the searcher for the top hits up to the end of the requested page. It loads
 * the stored documents from the page start onward and converts each one through
 * ConverToSearchDocument. It then wraps them with page and total counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Lucene.Net.Documents;
using Lucene.Net.Search;
using Newtonsoft.Json.Linq;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business.Core
{
    public static class LuceneSearchExtension
    {
        public static async Task<ExtraPagination<T>> GetPagedAsync<T>(this Lucene.Net.Search.IndexSearcher indexSearcher, Query query, PaginationRequest model)
              where T : class
        {
            IList<Document> docs = new List<Document>();
            // A missing page number or size falls back to page 1 with 20 items.
            int page = model.CurrentPage ?? 1,
                pageSize = model.PageSize ?? 20;

            // For page 3 of size 20, from is 40 and to is 60, so the search fetches the 60 best
            // hits and the loop keeps hits 40 to 59.
            var from = (page - 1) * pageSize;
            var to = pageSize * page;

            var topDocs = indexSearcher.Search(query, null, to);
            var scoreDocs = topDocs.ScoreDocs;
            // Bounded by the hits actually returned, so a short last page stops early and a page
            // past the end yields no documents.
            for (var i = from; i < scoreDocs.Length; i++)
            {
                docs.Add(indexSearcher.Doc(scoreDocs[i].Doc));
            }

            var content = new List<SearchDocument>();
            foreach (var document in docs)
            {
                content.Add(await ConverToSearchDocument(document));
            }

            // NumberOfRecords counts only this page; TotalPages rounds up, so 45 hits at size 20
            // gives (45 + 19) / 20 = 3.
            return new ExtraPagination<T>
            {
                CurrentPage = page,
                PageSize = pageSize,
                Content = content as IEnumerable<T>,
                NumberOfRecords = content.Count,
                TotalPages = (topDocs.TotalHits + pageSize - 1) / pageSize,
                TotalRecords = topDocs.TotalHits,
            };
        }

        public static async Task<SearchDocument> ConverToSearchDocument(Document doc)
        {
            var searchDocument = new SearchDocument();
            // Absent single-valued fields become empty strings.
            searchDocument.Id = doc.Get("Id") ?? string.Empty;
            searchDocument.ApplicationId = doc.Get("ApplicationId") ?? string.Empty;
            searchDocument.ImageUrl = doc.Get("ImageUrl") ?? string.Empty;
            searchDocument.Title = doc.Get("Title") ?? string.Empty;
            searchDocument.Description = doc.Get("Description") ?? string.Empty;

            searchDocument.ParentIds = doc.GetValues("ParentIds").ToList() ?? new List<string>();
            searchDocument.AdditionInfo = doc.GetValues("AdditionInfo").ToList() ?? new List<string>();
            searchDocument.ObjectType = doc.Get("ObjectType") ?? string.Empty;

            
            // This field holds one JSON object string, and each top-level key is added with its
            // value rendered as text.
            var additionProperties = doc.Get("AdditionProperties");
            if (additionProperties != null)
            {
                JObject o = JObject.Parse(additionProperties);
                foreach (var item in o)
                {
                    searchDocument.AdditionProperties.Add(item.Key, item.Value.ToString());
                }
            }

            return searchDocument;
        }
    }
}
