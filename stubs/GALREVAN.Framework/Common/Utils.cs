// Stand-in for the maker's framework (GALREVAN.Framework.Common): text helpers.
using System.Globalization;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;

namespace GALREVAN.Framework.Common;

public static class Utils
{
    public static string StripHTML(string input)
    {
        if (string.IsNullOrEmpty(input))
            return input;
        var text = WebUtility.HtmlDecode(Regex.Replace(input, "<[^>]*>", " "));
        return Regex.Replace(text, @"\s+", " ").Trim();
    }

    public static string RemoveVietnameseSign(string input)
    {
        var result = new StringBuilder();
        foreach (var c in input.Normalize(NormalizationForm.FormD))
        {
            if (CharUnicodeInfo.GetUnicodeCategory(c) != UnicodeCategory.NonSpacingMark)
                result.Append(c);
        }
        return result.ToString().Normalize(NormalizationForm.FormC).Replace('đ', 'd').Replace('Đ', 'D');
    }
}
