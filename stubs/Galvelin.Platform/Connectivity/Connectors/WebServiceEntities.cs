// Stand-in for the Galvelin.Connectivity.Core web service entities: the response codes and the base
// response that every post office connector answers with.
namespace Galvelin.Connectivity.Core.Connectors.WebServices.Entities
{
    /// <summary>
    /// Codes a connector answers with. OK is 0; codes below 0 are failures.
    /// </summary>
    public enum ResponseCodeEnum
    {
        OK = 0,
        OperationCanceledByUser = 1,
        Processed = 2,
        LoginFailed = -1,
        SenderNotAuthorized = -2,
        ValidationFailed = -3,
        FileNotFound = -4,
        InvalidParameters = -5,
        ExceptionInProcessingRequest = -6,
        WebServiceIsNotAvailable = -7
    }

    public class BaseResponse
    {
        public BaseResponse()
        {
        }

        public BaseResponse(ResponseCodeEnum responseCode, string errorMessage = null)
        {
            ResponseCode = responseCode;
            ErrorMessage = errorMessage;
        }

        public ResponseCodeEnum ResponseCode { get; set; }

        public string ErrorMessage { get; set; }

        public virtual bool IsSuccess => ResponseCode == ResponseCodeEnum.OK;
    }
}
