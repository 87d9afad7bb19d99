/*
 * Links the game's Facebook wrapper to the menu and map UI. Start registers the log-in and
 * profile-picture callbacks and initialises the wrapper, unless a static flag says the player is
 * already logged in. Log-in results toggle the buttons and user details, report the connection
 * state through UpsightJalrovex, and on success request publish permissions. A static instance
 * lets OnStoryLevelUpdated post scores while one exists. Friends shown on the map are wrapped as
 * map data, and when a friend's picture arrives the matching entry is flagged so its map node
 * builds an image.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacebookJalrovex : MonoBehaviour {

	public static FacebookJalrovex instance = null;
	
	public FacebookWrapper facebook;
	public Panel facebookFirstPlayPopup;
	
	[Header("LogIn/Out")]
	public GameObject logInButton;
	public GameObject logOutButton;

	[Header("User")]
	public GameObject userDetails;
	public UnityEngine.UI.Image userProfilePicture;
	public UnityEngine.UI.Text userDisplayName;

	/// <summary>
	/// This is static so the state outlives this component; Start skips initialising the wrapper
	/// again while it is true.
	/// </summary>
	public static bool isLoggedIn;

	public static bool hasPublisherPermissons;

	private

	List<FacebookUserMapData> displayedFriends;
	public List<FacebookUserMapData> DisplayedFriends {
		get { return displayedFriends; }
		set { displayedFriends = value; }
	}

	bool loggingInFromPrompt;
	public bool LoggingInFromPrompt {
		get { return loggingInFromPrompt; }
		set { loggingInFromPrompt = value; }
	}

	/// <summary>
	/// Set only by the log-in button, so the success popup appears for log-ins the player started
	/// by pressing it.
	/// </summary>
	bool shouldShowLogInSuccessDialog = false;

	public void Awake() {
		DisplayedFriends = new List<FacebookUserMapData>();
		instance = this;
	}

	public void OnDestroy() {
		instance = null;
	}

	public void Start() {
		
		this.facebook.logInCallback = this.OnLogInComplete;
		this.facebook.profilePictureCallback = this.OnProfilePictureLoaded;

		if( isLoggedIn )
		{
			// Each UI reference is checked before use because this component can run without the
			// buttons or detail panel assigned.
			if( logInButton )
			{
				logInButton.SetActive(false);
			}
			if( logOutButton )
			{
				logOutButton.SetActive(true);
			}
		}
		else
		{
			this.facebook.Initialise();
		}
	}

	public void OnSplashScreenComplete()
	{
	}

	public static void OnStoryLevelUpdated(int newStoryLevel)
	{
		// Scores are posted only while an instance with a wrapper exists and Facebook has not been
		// marked refused.
		if( instance != null && instance.facebook != null && !SaveData.Inst.FacebookRefused )
		{
			instance.facebook.PostScore(newStoryLevel);
		}
	}

	public void OnLogInButtonPressed()
	{
		PopupGeneric.Trigger("Facebook", "Connecting...", null, true, false);
		// The popup's button is disabled so the connecting message stays up until the log-in
		// result triggers a new popup.
		PopupGeneric.DisableButton();

		shouldShowLogInSuccessDialog = true;

		this.facebook.LogInToFacebook();
	}

	public void OnLogOutButtonPressed() {

		this.facebook.LogOutOfFacebook();
		
		UpsightJalrovex.SetAppConnectedToFacebook(false);

		if( logInButton )
		{
			this.logInButton.SetActive(true);
		}
		if( logOutButton )
		{
			this.logOutButton.SetActive(false);
		}
		if( userDetails )
		{
			this.userDetails.SetActive(false);
		}
		
		isLoggedIn = false;
	}

	private void OnLogInComplete(bool success) {

		if(success) {
			CustomUtils.EdUtils.Log("[facebook_jalrovex] log in successful");

			if( logInButton )
			{
				this.logInButton.SetActive(false);
			}
			if( logOutButton )
			{
				this.logOutButton.SetActive(true);
			}
			if( userDetails )
			{
				this.userDetails.SetActive(true);
			}

			if( userDisplayName )
			{
				this.userDisplayName.text = FacebookWrapper.currentUser.displayName;
			}

			if (shouldShowLogInSuccessDialog)
			{
				PopupGeneric.Trigger("Facebook", "Connection Complete!", null, true, true);
			}

			UpsightJalrovex.SetAppConnectedToFacebook(true);

			SaveData.InitialFacebookPromptShown = true;

			// A log-in started from the prompt pays a one-time 10-gem bonus; the flag is cleared
			// so a later log-in pays nothing.
			if( loggingInFromPrompt )
			{
				SaveData.Gems += 10;
				loggingInFromPrompt = false;
			}

			facebook.GetPublishPermissions( granted => { 

				UnityEngine.Debug.Log("[facebook_jalrovex] publish permissions aquired: " + granted);

				hasPublisherPermissons = granted;

				// Refusing publish permissions also stops later score posting; granting them lets it
				// go on again after an earlier refusal.
				SaveData.Inst.FacebookRefused = !granted;
			});
		}
		else {
			PopupGeneric.Trigger("Facebook", "Connection Failed.", null, true, true);

			// A failed log-in marks Facebook as refused, which stops score posting until publish
			// permissions are granted on a later log-in.
			SaveData.Inst.FacebookRefused = true;

			if( logInButton )
			{
				this.logInButton.SetActive(true);
			}
			if( logOutButton )
			{
				this.logOutButton.SetActive(false);
			}
			if( userDetails )
			{
				this.userDetails.SetActive(false);
			}
		}
		
		isLoggedIn = success;
	}
	
	public class FacebookUserMapData : JalrovexSocial.UserMapData
	{
		public FacebookWrapper.FacebookUser user;

		public override string DisplayName()
		{
			return user.displayName;
		}

		public override Texture2D ProfilePicture()
		{
			// Returns null until the friend's picture has loaded.
			if( ! user.profilePicture )
			{
				return null;
			}
			
			return user.profilePicture.texture;
		}
	}
	
	/// <summary>
	/// Walks the already shuffled friends in order and keeps up to choose of those whose score lies
	/// in [min, max). For example, min 10 and max 20 keeps scores 10 to 19. The node lookup
	/// receives max - 1 as an inclusive upper bound.
	/// </summary>
	public static List<FacebookUserMapData> GetDisplayList(List<FacebookWrapper.FacebookUser> shuffledFbFriends, int choose, int min, int max, MapArt map )
	{
		// Select from the subset of friends who are playing in this level range
		
		List<FacebookUserMapData> selected = new List<FacebookUserMapData>();
		
		foreach( var user in shuffledFbFriends )
		{
			if( selected.Count >= choose )
			{
				break;
			}

			if( user.score >= min && user.score < max )
			{
				FacebookUserMapData userMapData = new FacebookUserMapData();
				userMapData.user = user;
				userMapData.mapNode = JalrovexSocial.FindMapNode(map,user.score,min,max - 1);
				// The image is generated later, once the friend's profile picture has loaded.
				userMapData.shouldGenerateImageNode = false;
				
				selected.Add( userMapData );
			}
		}

		return selected;
	}
	
	private void OnProfilePictureLoaded(FacebookWrapper.FacebookUser user) {

		if(user == FacebookWrapper.currentUser) {
			
			if( userProfilePicture != null )
			{
				this.userProfilePicture.sprite = user.profilePicture;
			}
		} else
		{
			foreach( var userMapData in DisplayedFriends )
			{
				if(userMapData.user == user)
				{
					// Only friends placed on a map node get an image, and the search stops at the
					// first matching entry.
					if( userMapData.mapNode )
					{
						userMapData.shouldGenerateImageNode = true;
					}
					break;
				}
			}
		}
	}
}
