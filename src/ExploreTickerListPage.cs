/*
 * Lists the tickers of one explore section, optionally narrowed to a category, by overriding the
 * ticker fetch of TickerListPageBase2. The constructor stores the category and section type and
 * builds the title. GetTickers later sends these values, together with the device, language and
 * region codes, in an RPCExploreListRequestV3 and wraps each returned ticker.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;

namespace telvelio
{
    internal class ExploreTickerListPage: TickerListPageBase2
    {
        RPCTickerCategory category;
        RPCExploreSectionType sectionType;

        public ExploreTickerListPage(RPCTickerCategory category, RPCExploreSection section)
        {
            this.category = category;
            this.sectionType = section.SectionType;

            string sectionName = ExploreOverviewBasePage.GetSectionName(section);
            // None means no category filter, so the title is just the section name. Otherwise it
            // reads "<category> - <section>".
            if (category != RPCTickerCategory.None)
            {
                Title = Tr.Get("Categories." + category.EnumToString()) + " - " + sectionName;
            }
            else
            {
                Title = sectionName;
            }
        }

        protected override async Task<List<TickerExcerptViewItem>> GetTickers()
        {
            List<TickerExcerptViewItem> wraps = new List<TickerExcerptViewItem>();

            // create request
            RPCExploreListRequestV3 request = new RPCExploreListRequestV3();
            request.Device = CoreInfo.GetDevice();
            request.Category = category;
            request.SectionType = sectionType;
            request.LanguageCode = App.LanguageCode;
            request.CountryCode = App.RegionCode(true);

            // get response
            RPCExploreListResponse response = await Post<RPCExploreListResponse>(request);
            // A missing result or a zero Count returns an empty list rather than null.
            if (response.HasResult() && response.Result.Count > 0)
            {
                List<RPCTicker> list = response.Result.List;
                foreach (RPCTicker ticker in list)
                {
                    wraps.Add(new TickerExcerptViewItem(ticker));
                }
            }

            // return tickers
            return wraps;
        }
    }
}
