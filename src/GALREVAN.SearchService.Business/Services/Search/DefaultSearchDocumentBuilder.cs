/*
 * Derives the title, description and plain-text content of a search document from whichever name,
 * title and description interfaces the item implements, returning each as an already completed
 * task.
 */
using GALREVAN.Framework.Entities.Interfaces;
using GALREVAN.SearchService.Entities;

namespace GALREVAN.SearchService.Business
{
    public class DefaultSearchDocumentBuilder<T> : ISearchDocumentBuilder<T>
    {
        public virtual Task<string?> BuildDocumentTitle(T item)
        {
            // Name is preferred over Title; a blank value falls through to the next choice, and
            // the result is null when neither is set.
            if (item is INameEntity nameEntity && !string.IsNullOrWhiteSpace(nameEntity.Name))
                return Task.FromResult(nameEntity.Name);
            if (item is ITitleEntity titleEntity && !string.IsNullOrWhiteSpace(titleEntity.Title))
                return Task.FromResult(titleEntity.Title);
            return Task.FromResult<string?>(null);
        }

        public virtual Task<string?> BuildDocumentDescription(T item)
        {
            if (item is IDescriptionEntity descriptionEntity && !string.IsNullOrWhiteSpace(descriptionEntity.Description))
                return Task.FromResult(descriptionEntity.Description);
            if (item is ITitleEntity titleEntity && !string.IsNullOrWhiteSpace(titleEntity.Title))
                return Task.FromResult(titleEntity.Title);
            // Last fallback returns Name as it is, even when it is empty or null.
            if (item is INameEntity nameEntity)
                return Task.FromResult(nameEntity.Name);
            return Task.FromResult<string?>(null);
        }

        public virtual Task<string?> BuildDocumentContent(T item)
        {
            // Joins Name, Title and Description with single spaces and trims the result, so Name
            // "A", Title "B" and no description gives "A B". The result is never null; at worst it
            // is an empty string.
            string result = string.Empty;

            if (item is INameEntity nameEntity)
                result += nameEntity.Name;

            if (item is ITitleEntity titleEntity && !string.IsNullOrWhiteSpace(titleEntity.Title))
                result += " " + titleEntity.Title;

            if (item is IDescriptionEntity descriptionEntity && !string.IsNullOrWhiteSpace(descriptionEntity.Description))
                result += " " + descriptionEntity.Description;

            return Task.FromResult<string?>(result.Trim());
        }
    }
}
