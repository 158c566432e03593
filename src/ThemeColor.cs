/*
 * Theme color slots; None is -1, so TextColor starts at zero.
 */
namespace telvelio
{
    enum ThemeColor
    {
        None = -1,
        TextColor,
        TickerNameColor,
        MessageTitleColor,
    }
}
