/*
 * Declares enums for brand and application type, each with one value.
 */
namespace PricelistMobile.Sources.Server_Data
{
    public enum Brands
    {
        EVMEVIO
    }

    public enum ApplicationType
    {
        CONSUMER_APP
    }
}
