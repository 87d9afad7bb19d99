using UnityEngine;
using UnityEngine.UI;
using System;
using System.Collections.Generic;

public class FacebookExampleImplementation : MonoBehaviour {

	public FacebookWrapper facebook;
	
	[Header("LogIn/Out")]
	public GameObject logInButton;
	public GameObject logOutButton;

	[Header("User")]
	public GameObject userDetails;
	public Image userProfilePicture;
	public Text userDisplayName;
	
	[Header("Friends")]
	public int maxFriendsToDisplayInUserInterface = 10;
	public List<FacebookWrapper.FacebookUser> displayedFriends { get; private set; }

	public void Awake() {
		this.displayedFriends = new List<FacebookWrapper.FacebookUser>();
	}

	public void Start() {
		
		// Callbacks are set before Initialise so a login completed during initialisation is still
		// handled.
		this.facebook.logInCallback = this.OnLogInComplete;
		this.facebook.profilePictureCallback = this.OnProfilePictureLoaded;

		this.facebook.Initialise();
	}

	public void OnLogInButtonPressed() {
		this.facebook.LogInToFacebook();
	}

	public void OnLogOutButtonPressed() {
		this.facebook.LogOutOfFacebook();
		this.logInButton.SetActive(true);
		this.logOutButton.SetActive(false);
		this.userDetails.SetActive(false);
	}

	private void OnLogInComplete(bool success) {

		if(success) {
			Console.Out.WriteLine("[facebook_impl] log in successful");

			this.logInButton.SetActive(false);
			this.logOutButton.SetActive(true);
			this.userDetails.SetActive(true);
			this.userDisplayName.text = FacebookWrapper.currentUser.displayName;

			Console.Out.WriteLine("[facebook_impl] generating displayed friends list");

			// Friends are chosen before pictures load. Loading only fetches users whose picture is
			// null.
			this.ChooseRandomFriendsForDisplay(this.maxFriendsToDisplayInUserInterface);
			this.LoadProfilePicturesForDisplayedFriends();
		}
		else {
			this.logInButton.SetActive(true);
			this.logOutButton.SetActive(false);
			this.userDetails.SetActive(false);
		}
	}

	private void OnProfilePictureLoaded(FacebookWrapper.FacebookUser user) {

		// Only the player's own picture reaches the UI. Friend pictures are only logged.
		if(user == FacebookWrapper.currentUser) {
			this.userProfilePicture.sprite = user.profilePicture;
		}

		// Expects profilePicture to be set when this callback fires.
		Console.Out.WriteLine("[facebook_impl] loaded profile picture for: " + user.displayName + "(" + user.profilePicture.texture.width + "x" + user.profilePicture.texture.height + ")");
	}

	public void ChooseRandomFriendsForDisplay(int maxSelectedFriends) {

		// Determine the upper range of friends that may be selected

		int selectFriends = Mathf.Min(maxSelectedFriends, FacebookWrapper.friends.Count);

		// Copy and then shuffle the list of all friends to select a random subset

		List<FacebookWrapper.FacebookUser> shuffled = new List<FacebookWrapper.FacebookUser>(FacebookWrapper.friends);

		for(int i = 0; i < shuffled.Count; i++) {
			int swapIndex = UnityEngine.Random.Range(i, shuffled.Count);

			FacebookWrapper.FacebookUser swap = shuffled[swapIndex];
			shuffled[swapIndex] = shuffled[i];
			shuffled[i] = swap;
		}

		// Take the first N randomly selected friends

		List<FacebookWrapper.FacebookUser> selected = new List<FacebookWrapper.FacebookUser>(); 

		for(int i = 0; i < selectFriends; i++) {
			selected.Add(shuffled[i]);
		}

		// Mark any existing displayed friends that are no longer to be displayed

		for(int i = 0; i < this.displayedFriends.Count; i++) {

			bool remains = false;

			for(int j = 0; j < selected.Count && !remains; j++) {
				// Friends are matched by reference, not by id.
				if(this.displayedFriends[i] == selected[j]) {
					remains = true;
				}
			}

			// Mark friend txture for disposal if it is no longer to be shown (assumes texture managed by Unity cleans up assets)

			if(!remains) {
				// Clearing the picture means a later reselection loads it again.
				this.displayedFriends[i].profilePicture = null;
			}
		}

		// Store the new displayed friends list

		this.displayedFriends = selected;

		// Console trace new friends selected
		for(int i = 0; i < this.displayedFriends.Count; i++) {
			Console.Out.WriteLine("[facebook_impl] choose friend for display: " + this.displayedFriends[i].displayName);
		}
	}

	public void LoadProfilePicturesForDisplayedFriends() {
		foreach(var user in this.displayedFriends) {
			if(user.profilePicture == null) {
				StartCoroutine(this.facebook.LoadProfilePicture(user));
			}
		}
	}
}
