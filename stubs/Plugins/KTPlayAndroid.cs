// Stand-in for the KTPlay SDK's Android bridge (KTPlayAndroid). The Java class it names lives on no
// device here, so calls through it reach nothing (see the engine stand-in's AndroidJavaClass).
using UnityEngine;

public static class KTPlayAndroid
{
	public static AndroidJavaClass joKTPlayAdapter = new AndroidJavaClass("com.ktplay.KTPlayAdapter");
}
