/*
 * Sanitizes HTML fragments by scanning left to right for '<' and deciding for each construct
 * whether to copy, rewrite, escape or drop it; it also measures visible text length, detects
 * whole-page markup and hashes text. Clean drives the scan: TryReadTag parses a tag's name and
 * attribute spans, the element sets decide what happens to the element, and AppendCleanedTag
 * rebuilds a tag without the attributes that IsDangerousAttribute rejects. IsDangerousAttribute
 * relies on NormalizeAttributeValue to decode references and strip spaces and control characters
 * before its prefix and substring checks. All state is static and read-only, so calls share
 * nothing mutable.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;

namespace MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services
{
    /// <summary>
    /// HTML cleaning and visible-length computation for legal text content.
    /// Removes script constructs and dangerous attributes and returns the character
    /// length of the visible text. Implemented with regex and linear tag scanning;
    /// no DOM parser used.
    /// </summary>
    public static class HbHtmlCleaner
    {
        /// <summary>
        /// IgnoreCase lets the tag patterns match upper-case markup such as &lt;BR&gt; or
        /// &lt;BODY&gt;.
        /// </summary>
        private const RegexOptions DefaultOptions = RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline;

        /// <summary>
        /// Matches &lt;br&gt;, &lt;br/&gt;, &lt; BR / &gt; and similar; VisibleLength turns each
        /// one into a space so words on either side of a break stay apart.
        /// </summary>
        private static readonly Regex FullBreakTag = new Regex(@"<\s*br\s*/?\s*>", DefaultOptions);
        /// <summary>
        /// Any run from '&lt;' to the first following '&gt;'. VisibleLength uses it to drop tags
        /// without parsing them.
        /// </summary>
        private static readonly Regex AnyTag = new Regex(@"<[^>]*>", DefaultOptions);
        private static readonly Regex WhitespaceRun = new Regex(@"\s+", DefaultOptions);
        private static readonly Regex DocumentTag = new Regex(@"<\s*(html|head|body)\s*[>/]", DefaultOptions);
        /// <summary>
        /// Numeric character references, hex in group 1 and decimal in group 2, with the ';'
        /// optional; used only by NormalizeAttributeValue.
        /// </summary>
        private static readonly Regex NumericEntity = new Regex(@"&#x([0-9a-f]+);?|&#(0*\d+);?", RegexOptions.IgnoreCase | RegexOptions.Compiled);

        /// <summary>
        /// Elements dropped together with all content up to their matching close tag.
        /// </summary>
        private static readonly HashSet<string> RawElements = new HashSet<string>(StringComparer.Ordinal) { "script", "style", "iframe", "noscript", "object", "embed" };
        /// <summary>
        /// Elements whose own tags are dropped while their inner content is kept, with every '&lt;'
        /// in it escaped.
        /// </summary>
        private static readonly HashSet<string> RemoveElements = new HashSet<string>(StringComparer.Ordinal) { "form", "input", "textarea", "select", "button", "meta", "link", "template", "svg", "math", "frame", "frameset" };
        /// <summary>
        /// Elements whose open and close tags are dropped; the text between them stays in the
        /// output.
        /// </summary>
        private static readonly HashSet<string> HeadElements = new HashSet<string>(StringComparer.Ordinal) { "title", "base" };
        /// <summary>
        /// URL-bearing attributes checked for blocked schemes; names are compared after
        /// NormalizeName has lower-cased them.
        /// </summary>
        private static readonly HashSet<string> UrlAttributes = new HashSet<string>(StringComparer.Ordinal) { "href", "src", "action", "formaction", "xlink:href" };
        /// <summary>
        /// Rejected when found at the start of a normalized URL attribute value.
        /// </summary>
        private static readonly string[] CssUrlPrefixes = new[] { "url(#", "url(\"", "url('" };
        /// <summary>
        /// Rejected when found anywhere in a normalized style value.
        /// </summary>
        private static readonly string[] StyleBlockedTokens = new[] { "expression", "url(", "javascript:", "vbscript:", "data:" };
        private static readonly string[] UrlBlockedSchemes = new[] { "javascript:", "vbscript:", "data:" };

        /// <summary>Clean the HTML: remove script/handler/url-bearing constructs, keep plain formatting tags.</summary>
        public static string Clean(string html)
        {
            // Null and empty input both give an empty string.
            if (string.IsNullOrEmpty(html))
                return string.Empty;

            var output = new StringBuilder(html.Length);
            int length = html.Length;
            int i = 0;
            while (i < length)
            {
                // Text before the next '<' is copied unchanged; once no '<' is left, the remainder
                // is copied and the loop ends.
                int lt = html.IndexOf('<', i);
                if (lt < 0)
                {
                    output.Append(html, i, length - i);
                    break;
                }

                output.Append(html, i, lt - i);
                // '\0' stands in when '<' is the last character; it matches none of the branches
                // and ends up escaped.
                char next = lt + 1 < length ? html[lt + 1] : '\0';

                if (IsLetter(next))
                {
                    // If the tag never terminates (input ends inside it, or a quoted value is
                    // never closed), the scan stops and nothing from this '<' onward is emitted.
                    if (!TryReadTag(html, lt + 1, out int tagEnd, out string tagName, out List<(int start, int length, string name, string value)> attributes, out bool selfClosing))
                        break;

                    // A name with characters outside letters, digits and -_.: is not a tag: only
                    // the '<' is escaped, and scanning resumes one character later, so '<a"b>'
                    // becomes '&lt;a"b>'.
                    if (!IsValidTagName(tagName))
                    {
                        output.Append("&lt;");
                        i = lt + 1;
                        continue;
                    }

                    // ASCII lower-casing for the set lookups; the original-case tagName is what
                    // gets written out.
                    string canonical = NormalizeName(tagName);

                    if (RawElements.Contains(canonical))
                    {
                        // Skips to the first matching close tag and past it; with no close tag,
                        // the whole rest of the input is discarded.
                        int nested = FindClosingTag(html, tagEnd, canonical);
                        i = nested < 0 ? length : SkipPastCloseTag(html, nested);
                        continue;
                    }

                    if (HeadElements.Contains(canonical))
                    {
                        i = tagEnd; // Remove document-head elements, but keep visible document text.
                        continue;
                    }

                    // Allowed elements are re-emitted with their dangerous attributes removed.
                    if (!RemoveElements.Contains(canonical))
                        AppendCleanedTag(output, html, lt, tagEnd, tagName, attributes, selfClosing);
                    i = tagEnd;
                    if (RemoveElements.Contains(canonical))
                    {
                        // The element's tags go, its content stays as text; a void element (input, meta, link) has no closing tag and no content.
                        int closing = FindClosingTag(html, tagEnd, canonical);
                        // Without a closing tag, no content is taken and scanning resumes right
                        // after the opening tag.
                        int contentEnd = closing < 0 ? tagEnd : closing;
                        // Escaping makes nested markup appear as text, so '<form><p>hi</p></form>'
                        // yields '&lt;p>hi&lt;/p>'.
                        output.Append(html.Substring(tagEnd, contentEnd - tagEnd).Replace("<", "&lt;", StringComparison.Ordinal));
                        i = closing < 0 ? tagEnd : SkipPastCloseTag(html, closing);
                    }
                    continue;
                }

                // '</' followed by a letter is a closing tag; it is read with the same parser, so
                // any attributes in it are accepted and then dropped.
                if (next == '/')
                {
                    char nextAfter = lt + 2 < length ? html[lt + 2] : '\0';
                    if (IsLetter(nextAfter))
                    {
                        if (!TryReadTag(html, lt + 2, out int closeEnd, out string closeName, out List<(int start, int length, string name, string value)> closeAttributes, out bool _))
                            break;
                        if (!IsValidTagName(closeName))
                        {
                            output.Append("&lt;");
                            i = lt + 1;
                            continue;
                        }
                        string canonicalClose = NormalizeName(closeName);
                        // Stray close tags of raw and head elements are dropped.
                        if (!RawElements.Contains(canonicalClose) && !HeadElements.Contains(canonicalClose))
                        {
                            // Attribute-free close tags are copied verbatim; otherwise a bare
                            // '</name>' is rebuilt from the original-case name.
                            if (closeAttributes.Count == 0)
                                output.Append(html, lt, closeEnd - lt);
                            else
                                output.Append("</").Append(closeName).Append('>');
                        }
                        i = closeEnd;
                        continue;
                    }

                    // '</>' is skipped as three characters; any other '</' not followed by a
                    // letter is dropped up to the next '>'.
                    i = nextAfter == '>' ? lt + 3 : SkipPastUnterminatedTag(html, lt);
                    continue;
                }

                if (next == '!')
                {
                    // '<!--' starts a comment, which is removed; other '<!' forms, such as a
                    // doctype, are dropped up to the next '>'.
                    i = string.CompareOrdinal(html, lt, "<!--", 0, 4) == 0
                        ? SkipPastComment(html, lt)
                        : SkipPastUnterminatedTag(html, lt);
                    continue;
                }

                if (next == '?')
                {
                    // Processing instructions such as '<?xml ...?>' are dropped up to the next
                    // '>'.
                    i = SkipPastUnterminatedTag(html, lt);
                    continue;
                }

                // A '<' followed by anything else, such as '<3' or '< b', is escaped as text.
                output.Append("&lt;");
                i = lt + 1;
            }

            // Trimming removes whitespace left at the edges by dropped constructs.
            return output.ToString().Trim();
        }

        /// <summary>Visible character length of the cleaned HTML (HTML stripped, whitespace normalized).</summary>
        public static int VisibleLength(string html)
        {
            if (string.IsNullOrEmpty(html))
                return 0;

            // Breaks become spaces first, then all other tags are removed, then entities are
            // decoded; because decoding comes last, '&lt;b&gt;' counts as the three visible
            // characters '<b>'.
            string withBreaks = WebUtility.HtmlDecode(AnyTag.Replace(FullBreakTag.Replace(html, " "), string.Empty));
            // 'a <br> b' becomes 'a   b' after replacement and 'a b' after collapsing, so the
            // length is 3.
            return WhitespaceRun.Replace(withBreaks, " ").Trim().Length;
        }

        /// <summary>Whether the HTML contains a full HTML page (html/head/body tag).</summary>
        public static bool IsFullPage(string html)
        {
            return !string.IsNullOrEmpty(html) && DocumentTag.IsMatch(html);
        }

        /// <summary>SHA-256 hex of the text (UTF-8).</summary>
        public static string Sha256(string text)
        {
            // Null is hashed the same way as the empty string; the result is 64 lower-case hex
            // characters.
            byte[] bytes = Encoding.UTF8.GetBytes(text ?? string.Empty);
            return Convert.ToHexString(SHA256.HashData(bytes)).ToLowerInvariant();
        }

        /// <summary>
        /// Decides per attribute whether AppendCleanedTag drops it; the name has already been
        /// lower-cased by TryReadTag.
        /// </summary>
        private static bool IsDangerousAttribute(string name, string value)
        {
            // Every name starting with 'on' counts as a handler; this is checked before the value,
            // so a valueless one is removed too.
            if (name.StartsWith("on", StringComparison.Ordinal) || name == "srcdoc")
                return true;

            // Valueless and empty attributes pass every remaining check.
            if (string.IsNullOrEmpty(value))
                return false;

            // Any namespaced '*:href' attribute is checked as well as the listed names.
            if (UrlAttributes.Contains(name) || name.EndsWith(":href", StringComparison.Ordinal))
            {
                // Normalizing first means 'java&Tab;script&colon;' becomes 'java\tscript:', then
                // 'javascript:', before the prefixes are compared.
                string normalizedUrl = NormalizeAttributeValue(value);
                foreach (string prefix in CssUrlPrefixes)
                {
                    if (normalizedUrl.StartsWith(prefix, StringComparison.Ordinal))
                        return true;
                }

                foreach (string scheme in UrlBlockedSchemes)
                {
                    if (normalizedUrl.StartsWith(scheme, StringComparison.Ordinal))
                        return true;
                }

                if (normalizedUrl.StartsWith("url(", StringComparison.Ordinal))
                {
                    if (!(name == "href" && normalizedUrl.StartsWith("url(#", StringComparison.Ordinal)))
                        return true;
                }
            }

            // Tokens are searched after spaces are stripped, so 'background:u r l(x)' compares as
            // 'background:url(x)' and is rejected.
            if (name == "style")
            {
                string cssChars = NormalizeAttributeValue(value);
                foreach (string part in StyleBlockedTokens)
                {
                    if (cssChars.Contains(part, StringComparison.Ordinal))
                        return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Builds a lower-cased, comparison-only form of a value; the original attribute text is
        /// what gets written out.
        /// </summary>
        private static string NormalizeAttributeValue(string value)
        {
            if (string.IsNullOrEmpty(value))
                return string.Empty;

            // Browsers also decode numeric references without ';' and the HTML5 names that can hide a scheme or url(, which HtmlDecode does not know.
            value = value.Replace("&colon;", ":", StringComparison.Ordinal).Replace("&Tab;", "\t", StringComparison.Ordinal).Replace("&NewLine;", "\n", StringComparison.Ordinal).Replace("&lpar;", "(", StringComparison.Ordinal);
            // Numeric references are replaced by hand before HtmlDecode runs, so they are decoded
            // even without ';' and an invalid one becomes an empty string.
            string decoded = WebUtility.HtmlDecode(NumericEntity.Replace(value, match =>
            {
                bool hex = match.Groups[1].Success;
                // Zero, values above U+10FFFF, surrogates and digit strings too long for long are
                // rejected; ConvertFromUtf32 would throw on the last three kinds of code point.
                if (!long.TryParse(hex ? match.Groups[1].Value : match.Groups[2].Value, hex ? NumberStyles.HexNumber : NumberStyles.None, CultureInfo.InvariantCulture, out long code) || code <= 0 || code > 0x10_FFFF || code is >= 0xD800 and <= 0xDFFF)
                    return string.Empty;
                return char.ConvertFromUtf32((int)code);
            }));

            var normalized = new StringBuilder(decoded.Length);
            foreach (char ch in decoded)
            {
                // Dropping every character up to and including space makes 'java script:' and
                // 'java\nscript:' both compare as 'javascript:'.
                if (ch <= ' ')
                    continue;
                normalized.Append(ch);
            }
            return normalized.ToString().ToLowerInvariant();
        }

        /// <summary>
        /// Parses from the first character of the name to just past '&gt;', returning false if the
        /// input ends first; each attribute entry records the start and length of its source text
        /// (name through value, quotes included) so AppendCleanedTag can copy it unchanged; values
        /// are unquoted but not decoded.
        /// </summary>
        private static bool TryReadTag(string html, int nameStart, out int tagEnd, out string name, out List<(int start, int length, string name, string value)> attributes, out bool selfClosing)
        {
            int length = html.Length;
            int i = nameStart;
            while (i < length && !IsWhitespace(html[i]) && html[i] != '/' && html[i] != '>')
                i++;
            name = html.Substring(nameStart, i - nameStart);
            attributes = new List<(int, int, string, string)>();

            while (true)
            {
                bool isSelfClosing = false;
                while (i < length && (IsWhitespace(html[i]) || html[i] == '/'))
                {
                    // Only the last character before '>' counts, so '<br/>' and '<br />' are
                    // self-closing but '<br/ >' is not.
                    isSelfClosing = html[i] == '/';
                    i++;
                }

                if (i >= length)
                {
                    tagEnd = length;
                    selfClosing = false;
                    return false;
                }

                if (html[i] == '>')
                {
                    selfClosing = isSelfClosing;
                    tagEnd = i + 1;
                    return true;
                }

                int attributeStart = i;
                // The first character is always taken, so a stray '=' or quote becomes part of a
                // name and the loop keeps advancing.
                i++;
                while (i < length && !IsWhitespace(html[i]) && html[i] != '/' && html[i] != '>' && html[i] != '=')
                    i++;
                string attributeName = NormalizeName(html.Substring(attributeStart, i - attributeStart));
                int attributeEnd = i;
                int valueStart = i;
                while (valueStart < length && IsWhitespace(html[valueStart]))
                    valueStart++;

                string attributeValue = null;
                if (valueStart < length && html[valueStart] == '=')
                {
                    valueStart++;
                    while (valueStart < length && IsWhitespace(html[valueStart]))
                        valueStart++;
                    // An '=' with nothing after it leaves the whole tag unterminated.
                    if (valueStart >= length)
                    {
                        tagEnd = length;
                        selfClosing = false;
                        return false;
                    }
                    if (html[valueStart] == '"' || html[valueStart] == '\'')
                    {
                        char quote = html[valueStart];
                        // A quoted value runs to the next matching quote; a '>' inside it does not
                        // end the tag.
                        int valueEnd = html.IndexOf(quote, valueStart + 1);
                        if (valueEnd < 0)
                        {
                            tagEnd = length;
                            selfClosing = false;
                            return false;
                        }
                        attributeValue = html.Substring(valueStart + 1, valueEnd - valueStart - 1);
                        i = valueEnd + 1;
                    }
                    else if (html[valueStart] == '>')
                    {
                        // 'a=>' gives an empty value and leaves the '>' for the next pass, which
                        // ends the tag.
                        attributeValue = string.Empty;
                        i = valueStart;
                    }
                    else
                    {
                        // An unquoted value ends only at whitespace or '>', so in '<a href=x/>'
                        // the value is 'x/' and the tag is not self-closing.
                        int valueEnd = valueStart;
                        while (valueEnd < length && !IsWhitespace(html[valueEnd]) && html[valueEnd] != '>')
                            valueEnd++;
                        attributeValue = html.Substring(valueStart, valueEnd - valueStart);
                        i = valueEnd;
                    }
                    attributeEnd = i;
                }
                else
                {
                    // Without '=', the value stays null and the whitespace already skipped is
                    // consumed.
                    i = valueStart;
                }

                attributes.Add((attributeStart, attributeEnd - attributeStart, attributeName, attributeValue));
            }
        }

        /// <summary>
        /// Returns the index of the '&lt;' of the first '&lt;/name' at or after fromIndex, matched
        /// case-insensitively and followed by end of input, whitespace, '/' or '&gt;', so
        /// '&lt;/scripts&gt;' does not match 'script'; returns -1 if there is none.
        /// </summary>
        private static int FindClosingTag(string html, int fromIndex, string tagName)
        {
            int i = fromIndex;
            while (i < html.Length)
            {
                int open = html.IndexOf("</", i, StringComparison.Ordinal);
                if (open < 0 || open + 2 + tagName.Length > html.Length)
                    return -1;

                int candidate = open + 2 + tagName.Length;
                if (string.Compare(html, open + 2, tagName, 0, tagName.Length, StringComparison.OrdinalIgnoreCase) == 0 &&
                    (candidate == html.Length || IsWhitespace(html[candidate]) || html[candidate] == '/' || html[candidate] == '>'))
                {
                    return open;
                }

                // Moves past this '</' and keeps searching.
                i = open + 2;
            }

            return -1;
        }

        private static int SkipPastCloseTag(string html, int fromIndex)
        {
            // The close tag is read as a tag, so a '>' inside quoted attributes does not end it;
            // if it never terminates, everything to the end is consumed.
            return TryReadTag(html, fromIndex + 2, out int tagEnd, out _, out _, out _) ? tagEnd : html.Length;
        }

        /// <summary>
        /// With no attribute removed, the tag is copied exactly; otherwise it is rebuilt from the
        /// original-case name and the surviving attributes' source spans, so '&lt;a href="x"
        /// onclick="y"&gt;' becomes '&lt;a href="x"&gt;'.
        /// </summary>
        private static void AppendCleanedTag(StringBuilder output, string html, int start, int tagEnd, string tagName, List<(int start, int length, string name, string value)> attributes, bool selfClosing)
        {
            var safeAttributes = attributes.FindAll(attribute => !IsDangerousAttribute(attribute.name, attribute.value));
            if (safeAttributes.Count == attributes.Count)
            {
                output.Append(html, start, tagEnd - start);
                return;
            }

            output.Append('<').Append(tagName);
            foreach (var attribute in safeAttributes)
                output.Append(' ').Append(html, attribute.start, attribute.length);
            output.Append(selfClosing ? " />" : ">");
        }

        private static int SkipPastUnterminatedTag(string html, int lt)
        {
            // Ends after the next '>', or at the input length so the rest is dropped.
            int end = html.IndexOf('>', lt);
            return end < 0 ? html.Length : end + 1;
        }

        private static int SkipPastComment(string html, int lt)
        {
            // '<!-->' and '<!--->' are complete empty comments; otherwise the comment ends at
            // whichever of '-->' and '--!>' comes first, and an unclosed one drops the rest of the
            // input.
            int end = lt + 4;
            if (end < html.Length && html[end] == '>')
                return end + 1;
            if (end + 1 < html.Length && html[end] == '-' && html[end + 1] == '>')
                return end + 2;
            int closing = html.IndexOf("-->", end, StringComparison.Ordinal);
            int escaped = html.IndexOf("--!>", end, StringComparison.Ordinal);
            if (closing < 0 && escaped < 0)
                return html.Length;
            return closing < 0 || (escaped >= 0 && escaped < closing) ? escaped + 4 : closing + 3;
        }

        private static bool IsValidTagName(string name)
        {
            foreach (char ch in name)
            {
                if (!IsLetter(ch) && !(ch >= '0' && ch <= '9') && ch is not '-' and not '_' and not '.' and not ':')
                    return false;
            }

            // Empty names are rejected even though the loop accepts them.
            return name.Length > 0;
        }

        private static string NormalizeName(string name)
        {
            // ASCII-only lower-casing that does not depend on culture; non-ASCII characters are
            // left unchanged.
            var chars = name.ToCharArray();
            for (int i = 0; i < chars.Length; i++)
            {
                char ch = chars[i];
                if (ch >= 'A' && ch <= 'Z')
                    chars[i] = (char)(chars[i] + 32);
            }
            return new string(chars);
        }

        private static bool IsWhitespace(char c)
        {
            // The HTML whitespace set; unlike char.IsWhiteSpace, it excludes vertical tab and
            // Unicode spaces.
            return c is '\t' or '\n' or '\f' or '\r' or ' ';
        }

        private static bool IsLetter(char c)
        {
            return c is >= 'a' and <= 'z' or >= 'A' and <= 'Z';
        }
    }
}
