/*
 * Carries one text message for an API reply, empty when built without an argument.
 */
namespace SympholightWebApi.Entities
{
    public class ApiResponse
    {
        public string Message { get; set; } = string.Empty;

        public ApiResponse()
        {
        }

        public ApiResponse(string message)
        {
            this.Message = message;
        }
    }
}
