// Stands in for iText 5's iTextSharp.text.html.simpleparser.HTMLWorker.ParseToList, which iTextSharp.LGPLv2.Core
// spells HtmlWorker.ParseToList.
namespace iTextSharp.text.html.simpleparser
{
    public static class HTMLWorker
    {
        public static List<IElement> ParseToList(TextReader reader, StyleSheet style) => HtmlWorker.ParseToList(reader, style);
    }
}
