// Stand-in for AvalonEdit (ICSharpCode.AvalonEdit): only the members this project calls; not the library.
using System.Collections.Generic;
using System.IO;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Folding
{
    /// <summary>
    /// Folds every XML element and comment that spans more than one line. On malformed XML the
    /// foldings found before the error are handed on with the error position.
    /// </summary>
    public class XmlFoldingStrategy
    {
        public void UpdateFoldings(FoldingManager manager, TextDocument document)
        {
            int firstErrorOffset;
            var foldings = CreateNewFoldings(document, out firstErrorOffset);
            manager.UpdateFoldings(foldings, firstErrorOffset);
        }

        /// <summary>The foldings, ordered by start; <paramref name="firstErrorOffset"/> is -1 or where parsing stopped.</summary>
        private static IEnumerable<NewFolding> CreateNewFoldings(TextDocument document, out int firstErrorOffset)
        {
            var foldings = new List<NewFolding>();
            var open = new Stack<int>();
            var openLines = new Stack<int>();
            firstErrorOffset = -1;

            var settings = new XmlReaderSettings
            {
                ConformanceLevel = ConformanceLevel.Fragment,
                DtdProcessing = DtdProcessing.Ignore,
                XmlResolver = null
            };
            try
            {
                using (var reader = XmlReader.Create(new StringReader(document.Text), settings))
                {
                    var position = (IXmlLineInfo)reader;
                    while (reader.Read())
                    {
                        // LinePosition is the column of the node's name (or comment text), after its markup.
                        int at = document.GetOffset(position.LineNumber, position.LinePosition);
                        switch (reader.NodeType)
                        {
                            case XmlNodeType.Element:
                                if (reader.IsEmptyElement) break;
                                open.Push(at - 1);
                                openLines.Push(position.LineNumber);
                                break;
                            case XmlNodeType.EndElement:
                                if (open.Count == 0) break;
                                int elementStart = open.Pop();
                                int startLine = openLines.Pop();
                                int close = document.Text.IndexOf('>', at);
                                if (position.LineNumber > startLine && close >= 0)
                                    foldings.Add(new NewFolding(elementStart, close + 1));
                                break;
                            case XmlNodeType.Comment:
                                int start = at - "<!--".Length;
                                int end = document.Text.IndexOf("-->", at, System.StringComparison.Ordinal);
                                if (end >= 0 && document.GetLineByOffset(end).LineNumber > position.LineNumber)
                                    foldings.Add(new NewFolding(start, end + "-->".Length));
                                break;
                        }
                    }
                }
            }
            catch (XmlException ex)
            {
                firstErrorOffset = document.GetOffset(ex.LineNumber, ex.LinePosition);
            }

            foldings.Sort((a, b) => a.StartOffset.CompareTo(b.StartOffset));
            return foldings;
        }
    }
}
