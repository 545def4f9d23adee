// Stands in for iText 5's XMLWorker (itextsharp.xmlworker): XMLWorkerHelper.ParseToElementList(html, css) and its
// ElementList. Hands on to iTextSharp.LGPLv2.Core's HtmlWorker: each CSS rule on a tag or a .class is loaded into a
// StyleSheet as that tag's or class's "style" attribute (the key HtmlWorker reads CSS from); rules on ids or with
// combinators have no StyleSheet counterpart and are not loaded.
using System.Text.RegularExpressions;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;

namespace iTextSharp.tool.xml
{
    public class ElementList : List<IElement>
    {
    }

    public static class XMLWorkerHelper
    {
        public static ElementList ParseToElementList(string html, string css)
        {
            var styles = new StyleSheet();
            foreach (Match rule in Regex.Matches(css, @"([^{}]+)\{([^{}]*)\}"))
            {
                var declarations = rule.Groups[2].Value.Replace("!important", "").Trim();
                foreach (var selector in rule.Groups[1].Value.Split(','))
                {
                    var name = selector.Trim();
                    if (Regex.IsMatch(name, @"^\.[\w-]+$"))
                    {
                        styles.LoadStyle(name.Substring(1), "style", declarations);
                    }
                    else if (Regex.IsMatch(name, @"^[A-Za-z][\w]*$"))
                    {
                        styles.LoadTagStyle(name, "style", declarations);
                    }
                }
            }
            var elements = new ElementList();
            elements.AddRange(HtmlWorker.ParseToList(new StringReader(html), styles));
            return elements;
        }
    }
}
