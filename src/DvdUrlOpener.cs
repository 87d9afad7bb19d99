#pragma warning disable 0649

using UnityEngine;
using UnityEngine.UI;

public class DvdUrlOpener : MonoBehaviour
{
    public string dvdLink;
    public string wellalorLink;

    public void DvdLink()
    {
        // Only the US region links to dvdLink and records the link; other regions open
        // wellalorLink.
        bool us = Region.S_Region == Region.ERegion.US;
        Application.OpenURL(us ? dvdLink : wellalorLink);
        if (us) UpsightJalrovex.SetUserLinkedToDvd();
    }
}
