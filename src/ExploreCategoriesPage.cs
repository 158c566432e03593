/*
 * Builds a button list of ticker categories for the explore area. Each enum value except None and
 * Adult that has a translation under "Categories.<name>" becomes an entry, and the entries are
 * sorted by translated name. Adult is appended only when the mature feature level is enabled and
 * the user's settings allow adult content. Tapping a button pushes an ExploreCategoryOverviewPage
 * for that category.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using telvelio.shared;
using telvelio.shared.RPC;
using Xamarin.Forms;

namespace telvelio
{
    internal class ExploreCategoriesPage: StackPage
    {
        public ExploreCategoriesPage()
          : base("ExplorePage", true)
        {
            AddSpacer(App.SpacerHeight);

            // collect categories
            List<CategoryInfo> categories = new List<CategoryInfo>();
            RPCTickerCategory[] allCategories = EnumHelper.EnumValues<RPCTickerCategory>();
            foreach (RPCTickerCategory category in allCategories)
            {
                // None is not a real category, and Adult is handled separately below so it can be
                // gated and kept out of the sort.
                if (category == RPCTickerCategory.None)
                {
                    continue;
                }
                if (category == RPCTickerCategory.Adult)
                {
                    continue;
                }

                bool hasTranslation;
                string translation = Tr.Get("Categories." + category.EnumToString(), out hasTranslation);
                // Categories without a translation are left out entirely rather than shown under a
                // raw key.
                if (hasTranslation)
                {
                    CategoryInfo info = new CategoryInfo();
                    info.Name = translation;
                    info.Category = category;

                    categories.Add(info);
                }
            }
            // Sorting by the translated name orders the buttons alphabetically in the user's
            // language, not in enum order.
            categories.Sort((a, b) =>
            {
                return a.Name.CompareTo(b.Name);
            });

            // Adult
            if (CoreInfo.HasFeatureLevel(FeatureLevel.EnableMature) && CoreInfo.Settings.ShowAdultContent)
            {
                // Adult is added after sorting, so it always ends up last, and only if it has a
                // translation.
                bool hasTranslation;
                string translation = Tr.Get("Categories." + RPCTickerCategory.Adult.EnumToString(), out hasTranslation);
                if (hasTranslation)
                {
                    CategoryInfo info = new CategoryInfo();
                    info.Name = translation;
                    info.Category = RPCTickerCategory.Adult;

                    categories.Add(info);
                }
            }

            // categories
            StackPage.Section categoriesSection = AddSection("Categories");
            foreach (CategoryInfo info in categories)
            {
                // The category value is attached to the button and handed to Category when the
                // button is tapped.
                var button = AddTextButton<RPCTickerCategory>(info.Name, Category, info.Category);
                button.Label.Text = info.Name;
            }
            EndSection(categoriesSection, false);
        }

        class CategoryInfo
        {
            public string Name;
            public RPCTickerCategory Category;
        }

        private async Task Category(RPCTickerCategory category)
        {
            await Navigation.PushAsync(new ExploreCategoryOverviewPage(category));
        }
    }
}
