/*
 * Three render targets in snake_case: live, preview and testing content.
 */
namespace Torverex.Contracts.Internal
{
    public enum RenderTarget
    {
        live_content, preview_content, testing_content
    }
}
