/*
 * Maps any item onto a SearchDocument through AutoMapperUtils and records the item's type name as
 * OriginalType, returning the result as an already completed task.
 */
using System.Threading.Tasks;
using GALREVAN.Framework.Common;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business.Implementation
{
    public class LucenSearchDocumentConverter<T> : ISearchDocumentConverter<T>
    {
        public Task<SearchDocument> ConvertFromObject(T item)
        {
            var result = AutoMapperUtils.AutoMap<T, SearchDocument>(item);
            result.OriginalType = typeof(T).Name;
            return Task.FromResult(result);
        }
    }
}
