using Ixmebex.Security.DDS;

namespace WeltaVio
{
    ////handler for the result of each dongle check, with its details and validity
    public delegate void SMSRaisedEvent(ProductInfo dProductInfo, bool bValid);
}
