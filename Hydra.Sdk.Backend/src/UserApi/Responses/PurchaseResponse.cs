/*
 * Purchase reply adding only the IsPurchased flag to BaseResponse.
 */
namespace Backend.UserApi.Responses
{
    public class PurchaseResponse : BaseResponse
    {
        public bool IsPurchased { get; set; }
    }
}
