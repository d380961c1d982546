// Stand-in for the post office connector's own copy of the response codes, so that code importing the
// Soap namespaces (and not the Core entities) can name them. Same names and values as
// Galvelin.Connectivity.Core.Connectors.WebServices.Entities.ResponseCodeEnum, which the responses carry.
using CoreEntities = Galvelin.Connectivity.Core.Connectors.WebServices.Entities;

namespace Galvelin.Connectivity.Connectors.PostOffice.Soap
{
    public enum ResponseCodeEnum
    {
        OK = CoreEntities.ResponseCodeEnum.OK,
        OperationCanceledByUser = CoreEntities.ResponseCodeEnum.OperationCanceledByUser,
        Processed = CoreEntities.ResponseCodeEnum.Processed,
        LoginFailed = CoreEntities.ResponseCodeEnum.LoginFailed,
        SenderNotAuthorized = CoreEntities.ResponseCodeEnum.SenderNotAuthorized,
        ValidationFailed = CoreEntities.ResponseCodeEnum.ValidationFailed,
        FileNotFound = CoreEntities.ResponseCodeEnum.FileNotFound,
        InvalidParameters = CoreEntities.ResponseCodeEnum.InvalidParameters,
        ExceptionInProcessingRequest = CoreEntities.ResponseCodeEnum.ExceptionInProcessingRequest,
        WebServiceIsNotAvailable = CoreEntities.ResponseCodeEnum.WebServiceIsNotAvailable
    }
}
