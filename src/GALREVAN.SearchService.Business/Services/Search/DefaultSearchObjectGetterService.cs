/*
 * A default getter that finds nothing: every lookup completes with default(T), which is null for
 * reference types.
 */
namespace GALREVAN.SearchService.Business
{
    public class DefaultSearchObjectGetterService<T> : ISearchObjectGetterService<T>
    {
        public virtual Task<T> FindSearchObjectAsync(string applicationId, string id)
        {
            return Task.FromResult(default(T));
        }
    }
}
