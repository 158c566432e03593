/*
 * Turns raw feed bytes into a list of FeedItem objects, each holding an entry's title, summary,
 * guid, links and image URLs. Parse(byte[]) sends the bytes through ParseData, which decodes and
 * parses the XML, repairs bad escaping when parsing fails, and reads the bytes again in the
 * declared encoding. Parse(XDocument) then picks RSS, Atom or RDF by the root element and hands
 * the entry elements, with the child names to look for, to the shared item parser. Images come
 * from enclosure, media and encoded HTML children, from links with image extensions, and last from
 * img tags in the summary that share the first link's domain. The date helpers turn feed date
 * strings into UTC by swapping zone abbreviations for numeric offsets.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Xml.Linq;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using telvelio.system;

/// <summary>
/// One parsed feed entry. Links and Images start empty and are filled in document order, so
/// Links[0] is the first link found, which the image fallback relies on. Element keeps the source
/// XML element, so callers can read fields that are not copied here.
/// </summary>
public class FeedItem
{
    public string Title { get; set; }
    public string Summary { get; set; }
    public XElement Element;
    public string Guid;
    public List<string> Links = new List<string>();
    public List<string> Images = new List<string>();
}

public class FeedParser
{
    /// <summary>
    /// Captures in group 1 the nearest double-quoted src value after each img tag. Singleline lets
    /// a tag span lines, and single-quoted or unquoted src values are not matched.
    /// </summary>
    private static Regex imgTag = new Regex(@"<img.*?src=""(.*?)""", RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.IgnoreCase);
    /// <summary>
    /// Used to repair XML that will not parse. The first branch matches text between a '&gt;' and
    /// the next '&lt;' whose content does not end in '&gt;'. The second matches text between double
    /// quotes. Both name their delimiters start and end and the text between them content, which
    /// match() escapes again.
    /// </summary>
    const string pattern = @"(?<start>>)(?<content>.+?(?<!>))(?<end><)|(?<start>"")(?<content>.+?)(?<end>"")";

    /// <summary>
    /// Exact formats tried with the invariant culture, only after zone replacement and a plain
    /// TryParse have both failed.
    /// </summary>
    private static readonly string[] customDateFormats = new string[] 
    { 
        "ddd MMM dd HH:mm:ss zzz yyyy"
    };

    /// <summary>
    /// Maps time zone abbreviations to the numeric offset text that replaces them at the end of a
    /// date string. GMT maps to itself, so such strings are left as they are.
    /// </summary>
    private static Dictionary<string, string> timeZoneFormats = new Dictionary<string, string>()
    {
        {"CST", "-0600"},
        {"EDT", "-0400"},
        {"EST", "-0500"},
        {"PDT", "-0700"},
        {"PST", "-0800"},
        {"ACDT", "+1030"},
        {"ACST", "+0930"},
        {"ADT", "-0300"},
        {"AEDT", "+1100"},
        {"AEST", "+1000"},
        {"AHDT", "-0900"},
        {"AHST", "-1000"},
        {"AST", "-0400"},
        {"AT", "-0200"},
        {"AWDT", "+0900"},
        {"AWST", "+0800"},
        {"BAT", "+0300"},
        {"BDST", "+0200"},
        {"BET", "-1100"},
        {"BST", "-0300"},
        {"BT", "+0300"},
        {"BZT2", "-0300"},
        {"CADT", "+1030"},
        {"CAST", "+0930"},
        {"CAT", "-1000"},
        {"CCT", "+0800"},
        {"CDT", "-0500"},
        {"CED", "+0200"},
        {"CET", "+0100"},
        {"CEST", "+0200"},
        {"EAST", "+1000"},
        {"EED", "+0300"},
        {"EET", "+0200"},
        {"EEST", "+0300"},
        {"FST", "+0200"},
        {"FWT", "+0100"},
        {"GMT", "GMT"},
        {"GST", "+1000"},
        {"HDT", "-0900"},
        {"HST", "-1000"},
        {"IDLE", "+1200"},
        {"IDLW", "-1200"},
        {"IST", "+0530"},
        {"IT", "+0330"},
        {"JST", "+0900"},
        {"JT", "+0700"},
        {"MDT", "-0600"},
        {"MED", "+0200"},
        {"MET", "+0100"},
        {"MEST", "+0200"},
        {"MEWT", "+0100"},
        {"MST", "-0700"},
        {"MT", "+0800"},
        {"NDT", "-0230"},
        {"NFT", "-0330"},
        {"NT", "-1100"},
        {"NST", "+0630"},
        {"NZ", "+1100"},
        {"NZST", "+1200"},
        {"NZDT", "+1300"},
        {"NZT", "+1200"},
        {"ROK", "+0900"},
        {"SAD", "+1000"},
        {"SAST", "+0900"},
        {"SAT", "+0900"},
        {"SDT", "+1000"},
        {"SST", "+0200"},
        {"SWT", "+0100"},
        {"USZ3", "+0400"},
        {"USZ4", "+0500"},
        {"USZ5", "+0600"},
        {"USZ6", "+0700"},
        {"UT", "-0000"},
        {"UTC", "-0000"},
        {"UZ10", "+1100"},
        {"WAT", "-0100"},
        {"WET", "-0000"},
        {"WST", "+0800"},
        {"YDT", "-0800"},
        {"YST", "-0900"},
        {"ZP4", "+0400"},
        {"ZP5", "+0500"},
        {"ZP6", "+0600"}
    };

    /// <summary>
    /// A case-insensitive suffix test only. The extension must be the very last characters, so a
    /// URL with a query string after the extension gives false, and no dot is required before it. A
    /// null url throws NullReferenceException.
    /// </summary>
    public static bool IsImageUrl(string url)
    {
        return url.EndsWith("jpg", StringComparison.OrdinalIgnoreCase) || url.EndsWith("jpeg", StringComparison.OrdinalIgnoreCase) || url.EndsWith("png", StringComparison.OrdinalIgnoreCase) || url.EndsWith("gif", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Returns the absolute URIs of img sources in an HTML fragment, in order of appearance. Null
    /// or empty input gives an empty list. With hostCheck set, sources without an image extension
    /// are skipped before anything else is done.
    /// </summary>
    public static List<Uri> GetImageSource(string htmlSource, bool hostCheck = false)
    {
        var result = new List<Uri>();

        if (string.IsNullOrEmpty(htmlSource))
        {
            return result;
        }

        MatchCollection matchesImgSrc = imgTag.Matches(htmlSource);

        foreach (Match m in matchesImgSrc)
        {
            string href = m.Groups[1].Value;

            if (hostCheck && !IsImageUrl(href))
            {
                continue;
            }

            // Drops the query string, so "/p.jpg?w=300" becomes "/p.jpg". A '?' at index 0 is left
            // in place, since offset must be above zero.
            int offset = href.IndexOf('?');
            if (offset > 0)
            {
                href = href.Substring(0, offset);
            }

            try
            {
                // Relative or malformed sources make the Uri constructor throw. The catch below
                // passes the exception to EH.Handle and skips that source, so one bad tag does not
                // end the scan.
                Uri resultUri = new Uri(href);

                // Images whose host ends with this suffix are left out of the result.
                if (resultUri.Host.EndsWith("feedsportal.com"))
                {
                    continue;
                }

                result.Add(resultUri);
            }
            catch (Exception ex)
            {
                EH.Handle(ex, typeof(FeedParser));
            }
        }

        return result;
    }

    /// <summary>
    /// MatchEvaluator for the repair regex. CDATA content is returned untouched. Other content is
    /// decoded and then encoded, so existing entities are not escaped twice. For example "&gt;Tom
    /// &amp; Jerry&lt;" becomes "&gt;Tom &amp;amp; Jerry&lt;", while "&gt;a &amp;amp; b&lt;" stays
    /// the same, because decoding first turns &amp;amp; back into &amp;.
    /// </summary>
    string match(Match m)
    {
        string innerText = m.Groups["content"].Value;
        if (innerText.StartsWith("<![CDATA"))
        {
            return m.Groups["start"].Value + m.Groups["content"].Value + m.Groups["end"].Value;
        }
        else
        {
            return m.Groups["start"].Value + HttpUtility.HtmlEncode(HttpUtility.HtmlDecode(m.Groups["content"].Value)) + m.Groups["end"].Value;
        }
    }

    /// <summary>
    /// Parses a whole string into an XDocument. DTDs are processed but no resolver is set for
    /// external resources, entity expansion is capped at 10,000,000 characters, and insignificant
    /// whitespace is dropped. An XmlException from a malformed document propagates to the caller.
    /// </summary>
    static XDocument ParseXml(string xmlString)
    {
        var settings = new System.Xml.XmlReaderSettings
        {
            DtdProcessing = System.Xml.DtdProcessing.Parse,
            XmlResolver = null,
            MaxCharactersFromEntities = 10000000,
            IgnoreWhitespace = true
        };

        using (var reader = System.Xml.XmlReader.Create(new System.IO.StringReader(xmlString), settings))
        {
            return XDocument.Load(reader);
        }
    }

    XDocument ParseData(byte[] streamData)
    {
        // The bytes are decoded as UTF-8 and trimmed first, since whitespace before an XML
        // declaration makes the parse fail.
        string xmlString = System.Text.Encoding.UTF8.GetString(streamData, 0, streamData.Length).Trim();
        XDocument doc = null;

        // A parse error triggers one repair pass with the escaping regex and a second parse. If
        // that also fails, the XmlException leaves this method.
        try
        {
            doc = ParseXml(xmlString);
        }
        catch (System.Xml.XmlException ex)
        {
            EH.Handle(ex, GetType());
            //if parsing fails "repair the string"
            xmlString = Regex.Replace(xmlString, pattern, new MatchEvaluator(match));
            //try to parse again
            doc = ParseXml(xmlString);
        }

        if (doc == null)
        {
            throw new ArgumentException("Invalid Feed Data");
        }

        // Kept for when reading the data again in its declared encoding fails.
        XDocument utf8Doc = doc;

        // When the declaration names an encoding other than UTF-8, the raw bytes are decoded again
        // in that encoding and parsed with the same repair step. Any exception in this block falls
        // back to the UTF-8 document kept above. This includes a missing declaration or an
        // encoding name that GetEncoding does not know.
        try
        {
            Encoding encoding = System.Text.Encoding.GetEncoding(doc.Declaration.Encoding);

            if (encoding != null && encoding != System.Text.Encoding.UTF8)
            {
                doc = null;
                xmlString = encoding.GetString(streamData, 0, streamData.Length);
                try
                {
                    doc = ParseXml(xmlString);
                }
                catch (System.Xml.XmlException ex)
                {
                    EH.Handle(ex, GetType());
                    //if parsing fails "repair the string"
                    xmlString = Regex.Replace(xmlString, pattern, new MatchEvaluator(match));
                    //try to parse again
                    doc = ParseXml(xmlString);
                }
            }
        }
        catch
        {
            doc = utf8Doc;
        }

        if (doc == null)
        {
            throw new ArgumentException("Invalid Feed Data");
        }

        return doc;
    }

    /// <summary>
    /// Public entry point. Any failure in decoding, parsing or item extraction is passed to
    /// EH.Handle and then thrown again to the caller.
    /// </summary>
    public IList<FeedItem> Parse(byte[] streamData)
    {
        try
        {
            XDocument doc = ParseData(streamData);
            return Parse(doc);
        }
        catch (Exception ex)
        {
            EH.Handle(ex, GetType());
            throw ex;
        }
    }

    /// <summary>
    /// Chooses the feed format from the lower-cased local name of the root element: rss, feed for
    /// Atom, or rdf, which also matches an RDF root. The encoding passed on is null when the
    /// declaration says UTF-8, or when it is missing or unknown, because the empty catch swallows
    /// those lookup errors.
    /// </summary>
    IList<FeedItem> Parse(XDocument doc)
    {
        var rootElement = doc.Root.Name.LocalName.ToLower();
        Encoding encoding = null;

        try
        {
            encoding = System.Text.Encoding.GetEncoding(doc.Declaration.Encoding);

            if (encoding != null && encoding == System.Text.Encoding.UTF8)
            {
                encoding = null;
            }
        }
        catch
        {

        }

        if (rootElement == "rss")
        {
            return ParseRss(doc, encoding);
        }
        else if (rootElement == "feed")
        {
            return ParseAtom(doc, encoding);
        }
        else if (rootElement == "rdf")
        {
            return ParseRdf(doc, encoding);
        }
        else
        {
            throw new ArgumentException("Unknow Feed Format");
        }
    }

    private string DecodeString(string text, Encoding encoding)
    {
        if (encoding == null)
        {
            return text;
        }

        return text;
    }

    /// <summary>
    /// Builds one FeedItem per element and adds it to the list before its children are read.
    /// Children are matched by local name only, so prefixes such as media: or content: are ignored,
    /// and the first matching branch wins. Because summary is checked before the description name,
    /// in Atom, where the description name is content, a content element fills Summary and never
    /// reaches the enclosure branch. A later child of the same name overwrites Title and Summary
    /// but appends to Links.
    /// </summary>
    protected virtual IList<FeedItem> Parse(IEnumerable<XElement> elements, string DescriptionElement, string LinkElement, string DateElement, string TitleElement, Encoding encoding)
    {
        var list = new List<FeedItem>();

        foreach (var ele in elements)
        {
            var feedItem = new FeedItem();
            list.Add(feedItem);
            feedItem.Element = ele;

            foreach (var childEle in ele.Elements())
            {
                var name = childEle.Name.LocalName;

                if (name == "summary")
                {
                    feedItem.Summary = DecodeString(childEle.Value, encoding);
                }
                else if (name == DescriptionElement)
                {
                    feedItem.Summary = DecodeString(childEle.Value, encoding);
                }
                else if (name == "guid")
                {
                    var guid = DecodeString(childEle.Value, encoding);
                    feedItem.Guid = guid;
                    // A guid starting with http becomes the item's link only when no link element
                    // has been read yet. So a guid before the link puts both in Links, while a
                    // guid after the link is left out of Links.
                    if (!string.IsNullOrEmpty(guid) && guid.StartsWith("http") && feedItem.Links.Count == 0)
                    {
                        feedItem.Links.Add(guid);
                    }
                }
                else if (name == TitleElement)
                {
                    feedItem.Title = DecodeString(childEle.Value, encoding);
                }
                else if (name == LinkElement)
                {
                    // Atom links carry the URL in an href attribute, while RSS links hold it as
                    // element text.
                    var linkAttribute = childEle.Attribute("href");
                    if (linkAttribute != null)
                    {
                        feedItem.Links.Add(linkAttribute.Value);
                    }
                    else
                    {
                        feedItem.Links.Add(childEle.Value);
                    }
                }
                else if (name == "enclosure" || name == "content")
                {
                    // Image URLs come from a url attribute on enclosure or content elements, and
                    // from any url child element. Each is kept only if it ends in an image
                    // extension.
                    var attribute = childEle.Attribute("url");
                    if (attribute != null && IsImageUrl(attribute.Value))
                    {
                        feedItem.Images.Add(attribute.Value);
                    }

                    foreach (var subEle in childEle.Elements())
                    {
                        var subName = subEle.Name.LocalName;

                        if (subName == "url")
                        {
                            var subNameValue = subEle.Value;

                            if (!string.IsNullOrEmpty(subName) && IsImageUrl(subNameValue))
                            {
                                feedItem.Images.Add(subNameValue);
                            }
                        }
                    }
                }
                else if (name == "encoded")
                {
                    // Embedded HTML is scanned only while no image has been found, and only its
                    // first img source is kept.
                    if (feedItem.Images.Count == 0)
                    {
                        var imageList = GetImageSource(childEle.Value);
                        if (imageList.Count > 0)
                        {
                            feedItem.Images.Add(imageList[0].ToString());
                        }
                    }
                }
                else if (name == "group")
                {
                    // Looks one level into group elements for content children whose url attribute
                    // is an image.
                    foreach (var subEle in childEle.Elements())
                    {
                        var subName = subEle.Name.LocalName;

                        if (subName == "content")
                        {
                            var attribute = subEle.Attribute("url");
                            if (attribute != null && IsImageUrl(attribute.Value))
                            {
                                feedItem.Images.Add(attribute.Value);
                            }
                        }
                    }
                }
            }

            // Links whose URL itself ends in an image extension are also counted as images.
            foreach (var link in feedItem.Links)
            {
                if (IsImageUrl(link))
                {
                    feedItem.Images.Add(link);
                }
            }

            // Last resort when no image was found. Img sources in the summary are kept only if
            // their URL contains the last two host labels of the first link. For a first link on
            // host a.b.c the domain is b.c, so a summary image whose URL contains b.c is taken and
            // any other is not.
            if (feedItem.Images.Count == 0)
            {
                if (feedItem.Links.Count > 0)
                {
                    var imageList = GetImageSource(feedItem.Summary);

                    try
                    {
                        var uri = new Uri(feedItem.Links[0]);

                        // A single-label host gives index -1 and throws. That, or a first link
                        // that is not an absolute URI, lands in the catch and leaves the item
                        // without images.
                        var hostParts = uri.Host.Split('.');
                        var domain = hostParts[hostParts.Length - 2] + "." + hostParts[hostParts.Length - 1];

                        foreach (var imageUri in imageList)
                        {
                            if (imageUri.ToString().IndexOf(domain) >= 0)
                            {
                                feedItem.Images.Add(imageUri.ToString());
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        EH.Handle(ex, GetType());
                    }
                }
            }
        }

        return list;
    }

    IList<FeedItem> ParseAtom(XDocument doc, Encoding encoding)
    {
        // Atom entries are only the direct children of the root that are named entry.
        var elements = doc.Root.Elements().Where(i => i.Name.LocalName == "entry");
        return Parse(elements, "content", "link", "published", "title", encoding);
    }

    IList<FeedItem> ParseRss(XDocument doc, Encoding encoding)
    {
        // RSS items are taken from the first channel element anywhere under the root. First throws
        // InvalidOperationException when there is none, which Parse(byte[]) reports and rethrows.
        var elements = doc.Root.Descendants().First(i => i.Name.LocalName == "channel").Elements().Where(i => i.Name.LocalName == "item");
        return Parse(elements, "description", "link", "pubDate", "title", encoding);
    }

    IList<FeedItem> ParseRdf(XDocument doc, Encoding encoding)
    {
        // RDF items are collected from every depth under the root, because in RDF feeds they sit
        // beside the channel rather than inside it.
        var elements = doc.Root.Descendants().Where(i => i.Name.LocalName == "item");
        return Parse(elements, "description", "link", "date", "title", encoding);
    }

    /// <summary>
    /// Fallback date parser. A trailing zone abbreviation is first swapped for its offset, so "...
    /// 10:00:00 EST" becomes "... 10:00:00 -0500", which DateTime.TryParse can read. Then each
    /// custom exact format is tried. When all of these fail, the string is written to the console
    /// and DateTime.MinValue is returned.
    /// </summary>
    private static DateTime TryParseCustomDateFormsts(string dateString)
    {
        // Longer keys first, so a zone such as CEST is not taken for EST.
        foreach (var item in timeZoneFormats.OrderByDescending(f => f.Key.Length))
        {
            if (dateString.EndsWith(item.Key))
            {
                // Only the first, and therefore longest, matching key is applied, because of the
                // break.
                dateString = dateString.Replace(item.Key, item.Value);
                break;
            }
        }

        var result = DateTime.MinValue;
        if (DateTime.TryParse(dateString, out result))
        {
            return result;
        }

        for (int i = 0; i < customDateFormats.Length; i++)
        {
            var format = customDateFormats[i];

            try
            {
                return DateTime.ParseExact(dateString, format, System.Globalization.CultureInfo.InvariantCulture);
            }
            catch (Exception ex)
            {
                // Each failing format's exception goes to EH.Handle before the next format is
                // tried.
                EH.Handle(ex, typeof(FeedParser));
            }
        }

        Console.WriteLine("Parsing RSS Date String failed: " + dateString);
        return DateTime.MinValue;
    }

    /// <summary>
    /// Tries a plain DateTime.TryParse before the custom fallback and returns the result in UTC.
    /// ToUniversalTime treats a value of Unspecified kind as local time.
    /// </summary>
    protected DateTime ParseDate(string dateString)
    {
        DateTime result = DateTime.MinValue;

        if (!DateTime.TryParse(dateString, out result))
        {
            result = TryParseCustomDateFormsts(dateString);
        }

        return result.ToUniversalTime();
    }
}
