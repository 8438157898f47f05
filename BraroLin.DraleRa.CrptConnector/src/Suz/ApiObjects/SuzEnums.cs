/*
 * Lists order status codes 0 to 6 and four numeric token error codes that web responses can
 * return.
 */
namespace BraroLin.DraleRa.CrptConnector.Suz.ApiObjects
{
    enum OrderStatus
    {
        CREATED = 0,
        PENDING = 1,
        DECLINED = 2,
        APPROVED = 3,
        READY = 4,
        CLOSED = 5,
        EXPIRED = 6
    }

    enum SuzWebErrors : int
    {
        TokenNotSpecified = 1090,
        TokenNotFound = 1100,
        TokenDateExpired = 1160,
        TokenNotSupported = 1170
    }
}
