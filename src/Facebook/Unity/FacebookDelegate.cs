/*
 * Generic callback taking one result, restricted to types that implement IResult.
 */
namespace Facebook.Unity
{
    public delegate void FacebookDelegate<T>(T result) where T : IResult;
}
