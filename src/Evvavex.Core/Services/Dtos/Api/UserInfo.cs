/*
 * Holds the token sent with each request to the lead server.
 */
namespace Evvavex.Core.Services.Dtos.Api
{
    public class UserInfo
    {
        public string Token { get; set; }
    }
}
