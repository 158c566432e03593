/*
 * Two trend kinds: Message is zero, the default, and Advertising one.
 */
namespace telvelio
{
    enum TrendType
    {
        Message, Advertising
    }
}
