namespace RALBETO.Client.Data.Entities.Response
{
    public enum ServiceRequestStatusEnum
    {
        Error = -1,
        Unsuccessful = 0,
        Success = 1
    }
}
