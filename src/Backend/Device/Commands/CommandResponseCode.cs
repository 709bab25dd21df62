/*
 * Command results. Codes 1 to 4 match the names and numbers of the control point result values,
 * and codes 5 to 7 extend them.
 */
namespace Sydenor.Backend.Device.Commands
{
    public enum CommandResponseCode
    {
        Success = 1,
        NotSupported = 2,
        InvalidParameter = 3,
        OperationFailed = 4,
        
        UnexpectedResult = 5,
        TypeMismatch = 6,
        Expired = 7
    }
}
