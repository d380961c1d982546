// Stand-in for the post office web service searching mode of a SearchTransactions call. (The search
// direction and download status enums are Galvelin.Connect's SendingDirectionEnum and DownloadStatusEnum.)
namespace Galvelin.Connectivity.Connectors.PostOffice.Soap.WebServices
{
    public enum SearchingModeEnum
    {
        MetadataAndSpecifiedIds = 1
    }
}
