// Stand-in for the two Facebook SDK for Unity types that the SDK fragments in src/Facebook/Unity
// name (AccessToken, IFacebookCallbackHandler); the game itself calls neither.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Assembly-CSharp")]

namespace Facebook.Unity
{
	public class AccessToken
	{
	}

	internal interface IFacebookCallbackHandler
	{
	}
}
