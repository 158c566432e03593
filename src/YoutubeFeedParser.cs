/*
 * Turns a sequence of feed entry XML elements into FeedItem objects. Links come from children
 * whose name matches the caller's link element. Title, summary and thumbnail come from a child
 * named group. Each entry element yields exactly one item, in input order, even when none of its
 * children match.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using telvelio.bridgeservice;

public class YoutubeFeedParser : FeedParser
{
    protected override IList<FeedItem> Parse (IEnumerable<XElement> elements, string DescriptionElement, string LinkElement, string DateElement, string TitleElement, Encoding encoding)
    {
        var list = new List<FeedItem>();
        foreach(var element in elements) {
            var item = new FeedItem();
            // The item is added to the list before its fields are filled, so an entry with no
            // matching children still produces an empty FeedItem.
            list.Add(item);
            item.Element = element;
            foreach (var child in element.Elements())
            {
                var name = child.Name.LocalName;

                // Names are compared by local name only, so namespace prefixes do not matter, and
                // an entry with several matching link children adds several links.
                if (name == LinkElement)
                {
                    // An href attribute, as Atom link elements carry, wins over the element's
                    // text.
                    var href = child.Attribute("href");
                    if (href != null) {
                        item.Links.Add(href.Value);
                    }
                    else
                    {
                        item.Links.Add(child.Value);
                    }
                }
                else if (name == "group")
                {
                    // First throws when the group lacks a title, description or thumbnail child,
                    // and a thumbnail without a url attribute fails on .Value; either case aborts
                    // the whole parse.
                    item.Title = child.Elements().First(i => i.Name.LocalName == "title").Value;
                    item.Summary = child.Elements().First(i => i.Name.LocalName == "description").Value;
                    var thumbnailUrl = child.Elements().First(i => i.Name.LocalName == "thumbnail").Attribute("url").Value;
                    item.Images.Add(thumbnailUrl);
                }
                
            }
        }
        return list;
    }

}
