/*
 * Search filter by application, optional object type and free text, plus inherited paging.
 */
using GALREVAN.Framework.Common;

namespace GALREVAN.SearchService.Entities
{
    public class SearchDocumentQueryModel : PaginationRequest
    {
        public Guid ApplicationId { get; set; }
        public string? ObjectType { get; set; }
        public string? FullTextSearch { get; set; }
    }
}
