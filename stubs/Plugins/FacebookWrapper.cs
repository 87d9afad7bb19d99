// Stand-in for the FacebookWrapper package (its sample is src/FacebookExampleImplementation.cs).
// Nothing reaches Facebook and nobody is signed in: a login fails unless a test called SetUser
// first, and then logs that user in with the given friends. Posted scores are kept in postedScores.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FacebookWrapper : MonoBehaviour
{
	public class FacebookUser
	{
		public string displayName;
		public Sprite profilePicture;
		public int score;
	}

	public static FacebookUser currentUser;
	public static List<FacebookUser> friends = new List<FacebookUser>();
	public static readonly List<int> postedScores = new List<int>();

	static FacebookUser signedInUser;
	static List<FacebookUser> signedInFriends;

	public Action<bool> logInCallback;
	public Action<FacebookUser> profilePictureCallback;

	public static void SetUser(FacebookUser user, List<FacebookUser> userFriends)
	{
		signedInUser = user;
		signedInFriends = userFriends;
	}

	public void Initialise()
	{
		if (signedInUser != null)
			LogInToFacebook();
	}

	public void LogInToFacebook()
	{
		if (signedInUser != null)
		{
			currentUser = signedInUser;
			friends = signedInFriends ?? new List<FacebookUser>();
		}
		if (logInCallback != null)
			logInCallback(signedInUser != null);
	}

	public void LogOutOfFacebook()
	{
		signedInUser = null;
		currentUser = null;
		friends = new List<FacebookUser>();
	}

	public void GetPublishPermissions(Action<bool> callback)
	{
		callback(currentUser != null);
	}

	public void PostScore(int score)
	{
		if (currentUser == null)
			return;
		currentUser.score = score;
		postedScores.Add(score);
	}

	public IEnumerator LoadProfilePicture(FacebookUser user)
	{
		yield return null;
		user.profilePicture = new Sprite(user.displayName);
		if (profilePictureCallback != null)
			profilePictureCallback(user);
	}
}
