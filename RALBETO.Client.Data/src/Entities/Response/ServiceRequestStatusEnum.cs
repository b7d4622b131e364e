/*
 * Holds only Error, -1, the value ResponseMessage.Success carries on failure.
 */
namespace RALBETO.Client.Data.Entities.Response
{
    public enum ServiceRequestStatusEnum
    {
        Error = -1
    }
}
