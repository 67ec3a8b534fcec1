using System.Collections.Generic;
using System.Security;

namespace QPulseRestService.CoreServices.RssFeed
{
    /// <summary>
    /// Provides a base class for an RSS feed
    /// </summary>
    public class RssFeed
    {
        /// <summary>
        /// The RSS channel containing the items
        /// </summary>
        public RssChannel Channel;

        /// <summary>
        /// Construct an RssFeed class
        /// </summary>
        public RssFeed()
        {
            // Channel is never null after construction, although the public field can be
            // reassigned.
            Channel = new RssChannel();
        }
    }

    /// <summary>
    /// Contains the Metadata and collection of <see cref="RssItem">RSS Items</see> that represents the
    /// data to be publised.
    /// </summary>
    public class RssChannel
    {
        /// <summary>
        /// Construct an RssChannel class
        /// </summary>
        public RssChannel()
        {
            // Items starts empty and cannot be replaced, only filled.
            Items = new List<RssItem>();
        }

        /// <summary>
        /// A name which should represent the subject or source of the data being published in the
        /// RSS document
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// A Url that should represent the subject or source of the data being published in the
        /// RSS document
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// A brief description about the subject or source of the data being published
        /// </summary>
        public string Description { get; set; }

        /// <summary>
        /// They collection of items to be rendered in the RSS document
        /// </summary>
        public List<RssItem> Items { get; private set; }
    }


    /// <summary>
    /// Represents an RSS Item that has properties to be published in an Rss Document
    /// </summary>
    public class RssItem
    {
        /// <summary>
        /// A permanent url to the data being published, this Url
        /// should not change over time
        /// </summary>
        public string PermaLink { get; set; }

        /// <summary>
        /// A Url to the Quality system that can be used to view the data being published
        /// </summary>
        public string Link { get; set; }

        /// <summary>
        /// Url to where the associated RSS document is located
        /// </summary>
        public string RssLink { get; set; }

        /// <summary>
        /// Gets or sets the Title element that will be used when rendering the Description element 
        /// of the RSS document
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// Gets or sets the Description element that will be used when rendering the Description element 
        /// of the RSS document
        /// </summary>
        public string Description { get; set; }
    }

    /// <summary>
    /// Responsible for formatting an instance of an <see cref="RssFeed">RSS object</see> into a well-formed Rss Document. 
    /// </summary>
    public class RssFormatter
    {
        /// <summary>
        /// Formats the RSS object into a well-formed RSS document
        /// </summary>
        /// <param name="feed">The feed.</param>
        /// <returns>The RSS document text</returns>
        public string FormatRss(RssFeed feed)
        {
            // Builds the document by concatenating resource templates. A null feed throws.
            var sb = new System.Text.StringBuilder();

            // The declaration is appended without a line break, so the rss element follows it on
            // the same line.
            sb.Append(RssResources.XmlDeclaration);
            sb.AppendLine(RssResources.BeginRssElement);
            sb.AppendLine(RssResources.BeginChannelElement);

            // Channel fields that are null or empty are left out rather than written as empty
            // elements.
            if (!string.IsNullOrEmpty(feed.Channel.Title))
            {
                sb.AppendFormat(RssResources.TitleElementFormatString, XmlText(feed.Channel.Title));
            }
            if (!string.IsNullOrEmpty(feed.Channel.Link))
            {
                sb.AppendFormat(RssResources.LinkElementFormatString, XmlText(feed.Channel.Link));
            }
            if (!string.IsNullOrEmpty(feed.Channel.Description))
            {
                sb.AppendFormat(RssResources.DescriptionElementFormatString, XmlText(feed.Channel.Description));
            }

            // An empty item list still yields a valid channel with no item elements.
            foreach(var entry in feed.Channel.Items)
            {
                sb.AppendLine(RssResources.BeginItemElement);
                // An item with every field empty produces a blank line between its item tags.
                sb.AppendLine(BuildItemString(entry));
                sb.AppendLine(RssResources.EndItemElement);
            }

            sb.AppendLine(RssResources.EndChannelElement);
            sb.AppendLine(RssResources.EndRssElement);
     
            return sb.ToString();
        }

        private static string BuildItemString(RssItem item)
        {
            var sb = new System.Text.StringBuilder();

            // Element order is description, title, guid, link, rsslink. Empty fields are omitted,
            // which also keeps null away from XmlText.
            if (!string.IsNullOrEmpty(item.Description))
            {
                sb.AppendFormat(RssResources.DescriptionElementFormatString, XmlText(item.Description));
            }
            if (!string.IsNullOrEmpty(item.Title))
            {
                sb.AppendFormat(RssResources.TitleElementFormatString, XmlText(item.Title));
            }
            if (!string.IsNullOrEmpty(item.PermaLink))
            {
                sb.AppendFormat(RssResources.PermaLinkElementFormatString, XmlText(item.PermaLink));
            }
            if (!string.IsNullOrEmpty(item.Link))
            {
                sb.AppendFormat(RssResources.LinkElementFormatString, XmlText(item.Link));
            }
            if (!string.IsNullOrEmpty(item.RssLink))
            {
                sb.AppendFormat(RssResources.RssLinkElementFormatString, XmlText(item.RssLink));
            }

            return sb.ToString();
        }

        private static string XmlText(string value)
        {
            // The templates insert values verbatim, so markup characters must be escaped here. For
            // example, "R&D <v2>" becomes "R&amp;D &lt;v2&gt;".
            return SecurityElement.Escape(value);
        }
    }
}
