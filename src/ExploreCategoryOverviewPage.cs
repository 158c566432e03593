/*
 * Sets the page title from the translated category name, then fills the page by running the shared
 * explore overview update after base initialization.
 */
using System.Threading.Tasks;
using telvelio.shared.RPC;

namespace telvelio
{
    internal class ExploreCategoryOverviewPage : ExploreOverviewBasePage
    {
        /// <summary>
        /// The title is looked up under the "Categories." translation key built from the category's
        /// string form.
        /// </summary>
        public ExploreCategoryOverviewPage(RPCTickerCategory category) : base(category, "ExplorePage")
        {
            this.Title = Tr.Get($"Categories.{telvelio.shared.EnumHelper.EnumToString(category)}");
        }

        protected override async Task InitalizeAsync()
        {
            await base.InitalizeAsync();

            await this.Update();
        }
    }
}
