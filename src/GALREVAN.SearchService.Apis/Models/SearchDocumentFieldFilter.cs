/*
 * Plain data holder with two settable strings; both start null.
 */
namespace GALREVAN.SearchService.Apis.Models
{
    public class SearchDocumentFieldFilter
    {
        public string FieldName { get; set; }

        public string FilterValue { get; set; }
    }
}
