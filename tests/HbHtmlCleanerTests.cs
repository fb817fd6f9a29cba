/*
 * Checks the static HbHtmlCleaner helpers on fixed inputs, without starting the host. Clean must
 * drop scripts, styles, event attributes and script or data links while keeping ordinary markup;
 * VisibleLength counts decoded text; IsFullPage detects whole documents; Sha256 yields a hex
 * digest.
 */
using MelveVo.Plugin.Misc.HandlerbundLegalTexts.Services;
using Xunit;

namespace HandlerbundLegalTexts.Tests;

public class HbHtmlCleanerTests
{
    [Fact]
    public void Clean_DropsScriptsAndDangerousAttributes_EscapesFormContent()
    {
        // Each part of the input exercises one rule. The form's inner markup must come out escaped
        // as text rather than as tags. The last two links write the data scheme through a named
        // entity and a numeric entity, and the final assertion still expects both links dropped.
        var cleaned = HbHtmlCleaner.Clean(
            "<p onclick=\"x()\" class=\"a\">Text<script>alert(1)</script><style>p{}</style></p>" +
            "<a href=\"javascript:alert(1)\">Link</a><a href=\"https://example.org/\">Ok</a>" +
            "<form action=\"https://example.org/send\"><b>inner</b></form><input type=\"checkbox\"> <b>after</b>" +
            "<a href=\"data&colon;text/plain,a\">A</a><a href=\"&#100ata:text/plain,b\">B</a>");

        Assert.DoesNotContain("script", cleaned);
        Assert.DoesNotContain("alert", cleaned);
        Assert.DoesNotContain("p{}", cleaned);
        Assert.DoesNotContain("onclick", cleaned);
        Assert.DoesNotContain("javascript:", cleaned);
        Assert.Contains("class=\"a\"", cleaned);
        Assert.Contains("href=\"https://example.org/\"", cleaned);
        Assert.Contains("&lt;b>inner&lt;/b>", cleaned);
        Assert.DoesNotContain("form", cleaned);
        Assert.DoesNotContain("input", cleaned);
        Assert.Contains("<b>after</b>", cleaned);
        Assert.DoesNotContain("text/plain", cleaned);
    }

    [Fact]
    public void VisibleLength_CountsDecodedTextWithNormalizedWhitespace()
    {
        // The count of 7 matches "a & b c": the double space, the newline and the tags between the
        // paragraph and the bold text each collapse to a single space, and &amp; counts as one
        // character.
        Assert.Equal(7, HbHtmlCleaner.VisibleLength("<p>a  &amp;</p>\n<br/><b>b c</b>"));
        Assert.Equal(0, HbHtmlCleaner.VisibleLength(null));
    }

    [Fact]
    public void IsFullPage_FindsDocumentTags()
    {
        Assert.True(HbHtmlCleaner.IsFullPage("<html><body>error page</body></html>"));
        Assert.False(HbHtmlCleaner.IsFullPage("<p>a legal text</p>"));
    }

    [Fact]
    public void Sha256_IsLowerHexOfUtf8()
    {
        Assert.Equal("e3b0c44298fc1c149afbf4c8996fb92427ae41e4649b934ca495991b7852b855", HbHtmlCleaner.Sha256(null));
        // A non-ASCII input still gives 64 characters, which is a 256-bit digest written as hex.
        Assert.Equal(64, HbHtmlCleaner.Sha256("ä").Length);
        Assert.NotEqual(HbHtmlCleaner.Sha256("a"), HbHtmlCleaner.Sha256("b"));
    }
}
