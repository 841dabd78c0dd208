// Stand-in for the maker's framework (GALREVAN.Framework.Common): a page request and a page of results.
namespace GALREVAN.Framework.Common;

public class PaginationRequest
{
    public int? CurrentPage { get; set; }
    public int? PageSize { get; set; }
}

public class Pagination<T>
{
    public int CurrentPage { get; set; }
    public int PageSize { get; set; }
    public IEnumerable<T>? Content { get; set; }
    public int NumberOfRecords { get; set; }
    public int TotalPages { get; set; }
    public long TotalRecords { get; set; }
}
