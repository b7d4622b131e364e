/*
 * Turns instruction text that carries HTML-style markup into plain text. CleanInstructions
 * rewrites each attributed child element as an "i" element holding its Id and stripped text.
 * GetInstructionsString joins the raw texts line by line. GetFontColorTagContent collects the text
 * inside FONT tags of one colour. Stripping removes only the exact tag strings listed in StripTags
 * and StripColorTags, so any other spelling or attribute order stays in the text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using RALBETO.Client.Common;
using RALBETO.Client.Models.Enum;

namespace RALBETO.Client.Data
{
    public static class InstructionHelper
    {
        #region Public Methods

        public static XElement CleanInstructions(XElement data, int instructionSubstringLength = 0)
        {
            if (data == null) return null;
            var instructions = new XElement("ins");
            // Only children with at least one attribute are taken, and both Id and InstructionText
            // are read from each of them.
            foreach (var element in data.Elements().Where(e => e.HasAttributes))
            {
                var instruction = GetStrippedInstruction(element.Attribute("InstructionText").GetValue(), instructionSubstringLength);
                instructions.Add(new XElement("i",
                    new XAttribute("Id", element.Attribute("Id").GetValue()),
                    new XAttribute("InstructionText", instruction)
                    ));
            }
            return instructions;
        }

        public static string GetInstructionsString(XElement xInstructions)
        {
            if ( xInstructions == null ) return null;
            var instructionsText = new StringBuilder();
            foreach ( var element in xInstructions.Elements().Where(e => e.HasAttributes) )
            {
                instructionsText.AppendLine(element.Attribute("InstructionText").GetValue());
            }
            // Each text is followed by a newline. When the built string counts as blank under
            // IsBlank, null is returned instead.
            return !instructionsText.ToString().IsBlank() ? instructionsText.ToString() : null;
        }

        public static string GetStrippedInstruction(string text, int substringSize = 0)
        {
            var stripped = text;
            stripped = StripTags(stripped);
            stripped = StripColorTags(stripped);
            // A size of 0 means no truncation. "<P>Hello world</P>" with size 5 gives "Hello". A
            // negative size makes Substring throw ArgumentOutOfRangeException.
            if (substringSize == 0) return stripped;
            return stripped.Substring(0, Math.Min(stripped.Length, substringSize));
        }

        public static List<string> GetFontColorTagContent(string instructions, EKeywordColor color)
        {
            var list = new List<string>();
            var startTag = GetStartTag(color);
            instructions = StripTags(instructions);
            // When IndexOf finds nothing it returns -1, so i becomes startTag.Length - 1, which
            // the loop uses as its stop value. For the red tag, 20 characters long, a miss gives i
            // = 19 and the list stays empty.
            var i = instructions.IndexOf(startTag, StringComparison.Ordinal) + startTag.Length;

            while (i != (startTag.Length - 1))
            {
                // Only StripTags has run, so any other colour tags nested before the next
                // "</FONT>" stay in the captured text.
                list.Add(instructions.Substring(i, instructions.IndexOf("</FONT>", i, StringComparison.Ordinal) - i));
                // The search resumes at i, past the tag just handled, so the same match is not
                // found again.
                i = (instructions.IndexOf(startTag, i, StringComparison.Ordinal) + startTag.Length);
            }
            return list;
        }

        #endregion

        #region Private Methods

        private static string GetStartTag(EKeywordColor color)
        {
            // An enum value not listed below leaves the code empty and yields "<FONT color=>".
            var colorCode = string.Empty;
            switch (color)
            {
                case EKeywordColor.Red:
                    colorCode = "#ff0000";
                    break;
                case EKeywordColor.Green:
                    colorCode = "#008000";
                    break;
                case EKeywordColor.Orange:
                    colorCode = "#ffa500";
                    break;
                case EKeywordColor.Purple:
                    colorCode ="#800080";
                    break;
                case EKeywordColor.Blue:
                    colorCode = "#0000ff";
                    break;
                case EKeywordColor.Yellow:
                    colorCode = "#ffff00";
                    break;
                case EKeywordColor.Black:
                    colorCode = "#000000";
                    break;
            }
            // Matching is ordinal, so only uppercase FONT with an unquoted lowercase hex value is
            // found.
            return $"<FONT color={colorCode}>";
        }

        private static string StripColorTags(string text)
        {
            // Opening tags are removed only for these seven colours, while every "</FONT>" is
            // removed whatever colour it closed.
            return text.Replace("<FONT color=#800080>", "")
                .Replace("<FONT color=#ffa500>", "")
                .Replace("<FONT color=#ff0000>", "")
                .Replace("<FONT color=#008000>", "")
                .Replace("<FONT color=#0000ff>", "")
                .Replace("<FONT color=#ffff00>", "")
                .Replace("<FONT color=#000000>","")
                .Replace("</FONT>", "");
        }

        private static string StripTags(string text)
        {
            // Only all-uppercase and all-lowercase forms without attributes are removed. For
            // example, "<Div>" or "<p class=x>" remains.
            return text.Replace("<P>", "").Replace("</P>", "")
                .Replace("<STRONG>", "").Replace("</STRONG>", "").Replace("<B>", "").Replace("</B>", "")
                .Replace("<DIV>", "").Replace("</DIV>", "")
                .Replace("<p>", "").Replace("</p>", "")
                .Replace("<strong>", "").Replace("</strong>", "").Replace("<b>", "").Replace("</b>", "")
                .Replace("<div>", "").Replace("</div>", "");
        }

        #endregion
    }
}
