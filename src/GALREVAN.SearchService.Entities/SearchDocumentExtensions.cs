/*
 * Converts a search document's Original value into type T by round-tripping it through JSON.
 */
using System;
using System.Text.Json;

namespace GALREVAN.SearchService.Entities
{
    [Obsolete("This extension will be removed.")]
    public static class SearchDocumentExtensions
    {
        public static T ConvertOriginal<T>(this SearchDocument searchDocument)
        {
            var originalJson = JsonSerializer.Serialize(searchDocument.Original);
            // Case-insensitive matching lets JSON names that differ from T's properties only in
            // letter case still bind.
            var serializerOptions = new JsonSerializerOptions { PropertyNameCaseInsensitive = true };

            var result = JsonSerializer.Deserialize<T>(originalJson, serializerOptions);
            return result;
        }
    }
}
