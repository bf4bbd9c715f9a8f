using Microsoft.AspNetCore.Mvc;

using SympholightWebApi.Entities;

namespace SympholightWebApi.ResponseCodes
{
    /// <summary>
    /// Answers 400 with an <see cref="ApiResponse"/> carrying the message.
    /// </summary>
    public class ApiBadRequest : BadRequestObjectResult
    {
        public ApiBadRequest(string message) : base(new ApiResponse(message))
        {
        }
    }

    /// <summary>
    /// Answers 404 with an <see cref="ApiResponse"/> carrying the message.
    /// </summary>
    public class ApiNotFound : NotFoundObjectResult
    {
        public ApiNotFound(string message) : base(new ApiResponse(message))
        {
        }
    }

    /// <summary>
    /// Answers 401 with the given body.
    /// </summary>
    public class ApiUnauthorized : UnauthorizedObjectResult
    {
        public ApiUnauthorized(object value) : base(value)
        {
        }
    }
}
