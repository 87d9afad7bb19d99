/*
 * Starts AppsFlyer tracking once per app run, forces portrait orientation, and passes any
 * conversion data it receives on to UpsightJalrovex.
 */
using UnityEngine;
using UnityEngine.SceneManagement;


public class AppFlyer_Init : MonoBehaviour {

	string IOS_DEVELOPER_KEY = "YOUR_APPSFLYER_DEV_KEY";
	string IOS_APP_ID = "YOUR_IOS_APP_ID";

	/// <summary>
	/// Static, so the guard holds across scene reloads and across other instances of this
	/// component; it is set only after every setup call has run.
	/// </summary>
	static bool initialised = false;

	void Start(){
		if (initialised)
			return;

		Screen.orientation = ScreenOrientation.Portrait;

		Debug.Log ("AppFlyer Did Initialise");

		AppsFlyer.init( IOS_DEVELOPER_KEY );
		AppsFlyer.setAppID( "com.jalravex.jalrovex" );

        AppsFlyer.loadConversionData ("AppsFlyerTrackerCallbacks", "didReceiveConversionData", "didReceiveConversionDataWithError");

		Debug.Log ("LoadConversionDataWasTriggered");

		AppsFlyer.createValidateInAppListener( "AppsFlyerTrackerCallbacks", "onInAppBillingSuccess", "onInAppBillingFailure" );

		initialised = true;
	}

	// AppsFlyer's answer to the request above, sent by name to this object.
	void didReceiveConversionData(string conversionData){
		UpsightJalrovex.SetAppConversionData(conversionData);
	}


}
