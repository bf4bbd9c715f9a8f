/*
 * Runs the rest of the pipeline first. If the result is 401 and nothing has been sent yet, it
 * writes a JSON body {"message": ...} holding the unauthorized text from resources.
 */
using System.Text.Json;

namespace Torverex.HostedService
{

    public sealed class ChallengeMiddleware
    {

        private readonly RequestDelegate _request;

        public ChallengeMiddleware(RequestDelegate requestDelegate)
        {
            _request = requestDelegate ?? throw new ArgumentNullException(nameof(requestDelegate));
        }

        public async Task InvokeAsync(HttpContext context)
        {
            ArgumentNullException.ThrowIfNull(context);

            await _request(context);

            // After the response has started, the headers and content type can no longer change,
            // so the body is only added before that.
            if (context.Response.StatusCode == StatusCodes.Status401Unauthorized && !context.Response.HasStarted)
            {
                context.Response.ContentType = "application/json";
                // Writes straight into the response pipe, so the body is not buffered separately.
                var writer = new Utf8JsonWriter(context.Response.BodyWriter);
                await using (writer.ConfigureAwait(false))
                {
                    writer.WriteStartObject();
                    writer.WriteString("message", Properties.Resources.HttpUnauthorizedMessage);
                    writer.WriteEndObject();
                    await writer.FlushAsync();
                }
            }
        }
    }
}
