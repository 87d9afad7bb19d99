/*
 * Login result that adds an AccessToken on top of the IResult members.
 */
namespace Facebook.Unity
{
    public interface ILoginResult : IResult
    {
        AccessToken AccessToken { get; }
    }
}
