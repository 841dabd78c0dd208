/*
 * Extends PaginationRequest with optional keyword, label and type filters and a date window for a
 * file search.
 */
using System;
using System.Collections.Generic;
using GALREVAN.Framework.Common;

namespace GALREVAN.SearchService.Business;

/// <summary>
/// FileSearchQueryModel
/// </summary>
public class FileSearchQueryModel : PaginationRequest
{
    public string? Keyword { get; set; }
    public List<string>? Labels { get; set; }

    /// <summary>
    /// The DateFrom and DateTo defaults give a very wide window when the caller sets neither bound.
    /// </summary>
    public DateTime DateFrom { get; set; } = new(1983, 1, 1);

    public DateTime DateTo { get; set; } = new(2083, 1, 1);
    public string? Type { get; set; }

}
