/*
 * Adds no members to ScrollView; everything it does is inherited.
 */
using Xamarin.Forms;

namespace telvelio
{
    class ExtendedScrollView : ScrollView
    {
    }
}
