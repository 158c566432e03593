/*
 * Adds no members to Switch; everything it does is inherited.
 */
using Xamarin.Forms;

namespace telvelio
{
    class ExtendedSwitch : Switch
    {
    }
}
