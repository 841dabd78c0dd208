/*
 * Adds to a paged result an optional list pairing object type strings with nullable counts.
 */
using System.Collections.Generic;
using GALREVAN.Framework.Common;


namespace GALREVAN.SearchService.Business
{
    public class ExtraPagination<T> : Pagination<T>
    {
        public List<ObjectTypeCount>? ObjectTypes { get; set; } 
    }

    public class ObjectTypeCount
    {
        public string ObjectType { get; set; }
        /// <summary>
        /// Nullable, so an absent count stays distinct from zero.
        /// </summary>
        public long? Count { get; set; }
    }
}
