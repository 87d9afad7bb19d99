// Issue 2: the game boots from its download server to the map, and its three error paths.
using System;
using System.Globalization;
using System.IO;
using UnityEngine;
using Xunit;

public class BootTests
{
	[Fact]
	public void FirstStartDownloadsEverythingAndOpensTheMap()
	{
		TestGame.Boot(TestGame.NewDir());
		Assert.True(RemoteOTA.InitComplete);
		Assert.True(PanelManager.Inst.Initialized);
		Assert.True(SaveData.AllOtaLoaded);
		Assert.NotEmpty(Levels.LevelLookup);
		Assert.NotEmpty(CharacterManager.AllyLookup);
		Assert.Equal(2, Map.MapScrolls.Length);
	}

	[Fact]
	public void SecondStartWithTheServerUnreachableGoesOnFromTheCache()
	{
		string dir = TestGame.NewDir();
		// The boot is pointed at a copy of the server folder, so the copy can be moved away
		// without touching the shared one.
		string ota = TestGame.CopyOta(dir);
		TestGame.Boot(dir, ota);
		// With the folder gone, the second boot finds nothing at the path it was given and has to
		// carry on with what the first boot stored under dir.
		Directory.Move(ota, ota + "-gone");
		string log = TestGame.Boot(dir, ota);
		Assert.Contains("continuing with old data", log);
		Assert.True(RemoteOTA.InitComplete);
		Assert.NotEmpty(Levels.LevelLookup);
	}

	[Fact]
	public void DesignNumbersAndTheSavedCountdownReadTheSameUnderACommaDecimalLocale()
	{
		CultureInfo culture = CultureInfo.CurrentCulture;
		try
		{
			// The first boot under en-US writes the save. The second boot reads the same dir under
			// de-DE, where the decimal separator is a comma.
			CultureInfo.CurrentCulture = new CultureInfo("en-US");
			string dir = TestGame.NewDir();
			TestGame.Boot(dir);
			DateTime start = StoreFreeOrigamiBoxTimer.CountdownStartTime;
			CultureInfo.CurrentCulture = new CultureInfo("de-DE");
			Assert.DoesNotContain("Exception", TestGame.Boot(dir));
			Assert.True(RemoteOTA.InitComplete);
			// The countdown start that is read back must be within a second of the one that was
			// saved, not reset or shifted.
			Assert.InRange((StoreFreeOrigamiBoxTimer.CountdownStartTime - start).TotalSeconds, -1, 1);
			Assert.Equal(0.99f, PurchaseHandlerDatabase.GetProductInformation("gems_100").unitCost);
			Assert.InRange(AdHandler.InGameGameTriggerHealthThreshold, 0.15f, 0.2f);
		}
		finally
		{
			// This is restored in finally, so a failing assertion doesn't leave de-DE as the
			// current culture for later tests on this thread.
			CultureInfo.CurrentCulture = culture;
		}
	}

	[Fact]
	public void FirstStartWithTheServerUnreachableStopsAtConnectionRequired()
	{
		string dir = TestGame.NewDir();
		// The server path lies inside the fresh, empty dir and doesn't exist, so this first boot
		// has no cache to fall back on.
		TestGame.Boot(dir, Path.Combine(dir, "nowhere"), 5f);
		Assert.False(RemoteOTA.InitComplete);
		Assert.Equal("Internet Connection Required", PopupGeneric.instance.header.text);
	}

	[Fact]
	public void AnotherBinaryNumberStopsAtUpdateRequired()
	{
		string dir = TestGame.NewDir();
		string ota = TestGame.CopyOta(dir);
		// Rewriting binary.txt in the copy makes the server report a binary number different from
		// the one the game expects.
		File.WriteAllText(Path.Combine(ota, "binary.txt"), "2\n");
		TestGame.Boot(dir, ota, 5f);
		Assert.False(RemoteOTA.InitComplete);
		Assert.Equal("Update Required", PopupGeneric.instance.header.text);
		// Its button sends the player to the app store and quits.
		TestGame.Run("call PopupGeneric.OnDismissButtonPressed", "wait 1");
		Assert.True(UnityStandIn.Engine.QuitRequested);
		Assert.False(RemoteOTA.InitComplete);
	}
}
