/*
 * Public two-value result where TimeOut, not Ok, is zero and so the default.
 */
namespace telvelio.system
{
    public enum CurlResult
    {
        TimeOut,
        Ok
    }
}
