/*
 * Share result that adds a post ID string to the IResult members.
 */
namespace Facebook.Unity
{
    public interface IShareResult : IResult
    {
        string PostId { get; }
    }
}
