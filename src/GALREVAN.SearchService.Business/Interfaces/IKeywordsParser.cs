/*
 * Declares asynchronous conversion of an input string into a keyword string.
 */
using System.Threading.Tasks;

namespace GALREVAN.SearchService.Business
{
    public interface IKeywordsParser
    {
        Task<string> ExtractKeywords(string input);
    }
}
