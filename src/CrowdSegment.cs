using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// Crowd mode: each crowd member in turn asks for matchesRequired matches of its element, and the
/// level is won when the last member is satisfied before the timer runs out. Once the last one is
/// satisfied no element is required.
/// </summary>
public class CrowdSegment : TimeAttackSegment
{
	public CrowdMember[] crowdMembers;

	public int CurrentMember { get; private set; }
	public int UsedMatches { get; set; }
	int matchesMade;

	public Element CurrentElementRequired { get { return CurrentMember < crowdMembers.Length ? crowdMembers[CurrentMember].matchElement : Element.Empty; } }
	public bool MatchAvailable { get { return CurrentMember < crowdMembers.Length && UsedMatches < crowdMembers[CurrentMember].matchesRequired; } }

	public override void Init()
	{
		base.Init();
		PlayMusic();
		SpawnEnvironment();
		CurrentMember = UsedMatches = matchesMade = 0;
		ShowMember();
	}

	public void MatchMade(Element element)
	{
		if (CurrentMember >= crowdMembers.Length || element != CurrentElementRequired) return;
		if (++matchesMade < crowdMembers[CurrentMember].matchesRequired)
		{
			UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, (crowdMembers[CurrentMember].matchesRequired - matchesMade).ToString());
			return;
		}
		CrowdEnvironment env = EnvT.GetComponent<CrowdEnvironment>();
		if (env && CurrentMember < env.crowdAnims.Count) env.crowdAnims[CurrentMember].SetTrigger("Happy");
		Player.Character.characterAnim.SetTrigger("Attack");
		CurrentMember++;
		UsedMatches = matchesMade = 0;
		if (CurrentMember == crowdMembers.Length) MonoSingleton<Board>.Inst.LevelEndBonus();
		else ShowMember();
	}

	void ShowMember()
	{
		UiHookup<TextField.DataField, Text, string>.UpdateUiElement(TextField.DataField.MatchesForAction, crowdMembers[CurrentMember].matchesRequired.ToString());
		UiHookup<ImageField.DataField, Image, Sprite>.UpdateUiElement(ImageField.DataField.MatchRequiredA, JalrovexUtils.Properties(CurrentElementRequired).icon);
	}
}
