using System;
using System.Collections.Generic;
using UnityEngine;
using CustomUtils;

public class JalrovexSocial : MonoSingleton<JalrovexSocial>
{
    [Header("Friends")]
    public int friendsPerMapNode = 1;
    public GameObject friendProfilePicturePrefab;

    private List<UserMapData> fbDisplayList;
    private FacebookJalrovex.FacebookUserMapData fbUserMapData;
    string[] friendLocators = new string[] { "Friends/FRIEND_A", "Friends/FRIEND_B", "Friends/FRIEND_C" };

    public void Update()
    {
        // Each flagged entry is drawn once, then unflagged so it is not rebuilt every frame.
        foreach (FacebookJalrovex.FacebookUserMapData data in FacebookJalrovex.instance.DisplayedFriends)
        {
            if (data.shouldGenerateImageNode && data.mapNode != null)
            {
                AddProfilePicture(data);
                data.shouldGenerateImageNode = false;
            }
        }

        // The player's own entry is drawn once it has a map node and its picture has loaded.
        if (FacebookJalrovex.isLoggedIn && fbUserMapData != null && fbUserMapData.mapNode != null && fbUserMapData.ProfilePicture() != null)
        {
            AddProfilePicture(fbUserMapData);
        }
    }
    
    public void GameCenterInit()
    {
        
    }

    public void AddProfilePicture(UserMapData data)
    {
        // Fills the first empty locator among at most friendsPerMapNode, then stops; occupied
        // locators are left alone.
        for (int i = 0; i < friendLocators.Length && i < friendsPerMapNode; i++)
        {
            Transform locator = data.mapNode.transform.FindChild(friendLocators[i]);
            // A locator that already has children is treated as occupied.
            if (locator != null && locator.childCount == 0)
            {
                GameObject friend = Instantiate(friendProfilePicturePrefab);
                Transform gfx = friend.transform.FindChild("gfx_friend");
                MeshRenderer render = gfx.GetComponent<MeshRenderer>();
                
                // Assigning a copy keeps each node's texture from changing the shared prefab
                // material.
                render.material = new Material(render.sharedMaterials[0]); // make material unique per map tile object
                render.material.mainTexture = data.ProfilePicture();
                friend.name = data.DisplayName();
                friend.transform.SetParent(locator.transform, false);
                
                EdUtils.Log("[facebook_jalrovex] loaded profile picture for: " + data.DisplayName() +
                    "(" + data.ProfilePicture().width + "x" + data.ProfilePicture().height + ")");
                break;
            }
        }
    }

    public void OnMapLoaded(int mapIndex, MapArt map)
    {
        // clear out existing friends on map nodes
        foreach( MapNode node in map.nodes)
        {
            // Old pictures are removed first so nodes reused across maps show only the new
            // selection.
            ClearProfilePictures(node);
        }

        // calculate score bounds based on level
        // map 0: [0, 9], map 1: [10, 34], map 2: [35, 59], ...
        int scoreLowBound = mapIndex == 0 ? 0 : 10 + ((mapIndex - 1) * 25);
        // The high bound is exclusive; callers pass scoreHighBound-1 where an inclusive upper
        // level is wanted.
        int scoreHighBound = mapIndex == 0 ? 10 : scoreLowBound + 25;
        Debug.Log("[facebook_jalrovex] selected map: " + mapIndex + " [" + scoreLowBound + ", " + (scoreHighBound-1) + "]");
        
        // score bounds are generated for the current map state
        // find out how many friends exist on this map world
        int maxFriendsForMapNodes = Mathf.Min(FacebookWrapper.friends.Count, scoreHighBound - scoreLowBound);
        
        // randomize the user list
        List<FacebookWrapper.FacebookUser> randomizedUsers = FacebookWrapper.friends.Shuffled();
        List<FacebookJalrovex.FacebookUserMapData> displayFriends = new List<FacebookJalrovex.FacebookUserMapData>();

        // if current user fits on this map, remember the map node for that user's profile picture
        if (FacebookWrapper.currentUser.score >= scoreLowBound && FacebookWrapper.currentUser.score < scoreHighBound)
        {
            FacebookJalrovex.FacebookUserMapData fbUserMapData = new FacebookJalrovex.FacebookUserMapData();
            fbUserMapData.user = FacebookWrapper.currentUser;
            fbUserMapData.mapNode = FindMapNode(map, FacebookWrapper.currentUser.score, scoreLowBound, scoreHighBound-1);
            fbUserMapData.shouldGenerateImageNode = false;
            this.fbUserMapData = fbUserMapData;
        }
        else
        {
            // Clearing here stops Update from drawing the user on a map whose score range no
            // longer fits them.
            fbUserMapData = null;
        }
        
        // add random friends with matching scores until list is full
        foreach (FacebookWrapper.FacebookUser user in randomizedUsers)
        {
            // Stop once every score slot on this map could be filled; later shuffled users are
            // skipped.
            if (displayFriends.Count >= maxFriendsForMapNodes)
                break;
            if (user.score >= scoreLowBound && user.score < scoreHighBound)
            {
                FacebookJalrovex.FacebookUserMapData fbUserMapData = new FacebookJalrovex.FacebookUserMapData();
                fbUserMapData.user = user;
                fbUserMapData.mapNode = FindMapNode(map, user.score, scoreLowBound, scoreHighBound-1);
                fbUserMapData.shouldGenerateImageNode = false;
                displayFriends.Add(fbUserMapData);
            }
        }
        
        // remove existing displayed friends that don't match new map category
        for (int o = 0; o < FacebookJalrovex.instance.DisplayedFriends.Count; o++)
        {
            bool found = false;
            for (int d = 0; d < displayFriends.Count && !found; d++)
                if (FacebookJalrovex.instance.DisplayedFriends[o] == displayFriends[d])
                    found = true;
            if (!found)
                FacebookJalrovex.instance.DisplayedFriends[o].user.profilePicture = null;
        }
        
        // for each displayed user, load profile picture if not loaded
        for (int i = 0; i < displayFriends.Count; i++)
        {
            FacebookJalrovex.FacebookUserMapData uData = displayFriends[i];

            // Friends whose score maps past the node array get no node and are never drawn.
            if (uData.mapNode)
            {
                if (uData.ProfilePicture() == null)
                {
                    // A loaded picture is not flagged here; it is drawn only after some other step
                    // sets shouldGenerateImageNode.
                    StartCoroutine(FacebookJalrovex.instance.facebook.LoadProfilePicture(uData.user));
                }
                else
                {
                    // picture already loaded, generate the map node image on next update
                    uData.shouldGenerateImageNode = true;
                }
            }
        }

        for (int i = 0; i < displayFriends.Count; i++)
        {
            Debug.Log("[facebook_jalrovex] chose friend for display: " + displayFriends[i].user.displayName);
        }

        // Replacing the list last keeps the comparison above working against the previous set.
        FacebookJalrovex.instance.DisplayedFriends = displayFriends;

    }

    public static void OnMapDestroyed()
    {
        Debug.Log("[facebook_jalrovex] destroy map");
        
        foreach (FacebookJalrovex.FacebookUserMapData data in FacebookJalrovex.instance.DisplayedFriends)
        {
            // Nulling nodes, the player's own included, makes Update skip these entries until the
            // next map load assigns new nodes.
            data.mapNode = null;
        }
        if (Inst.fbUserMapData != null)
        {
            Inst.fbUserMapData.mapNode = null;
        }
    }
    
    public static MapNode FindMapNode(MapArt map, long score, int level0, int level1)
    {
        // Node index is the score offset from the map's low bound, e.g. score 37 on map 2 (low
        // bound 35) gives node 2; scores past the node array yield null.
        int nodeIndex = (int)score - level0;
        return (nodeIndex >= 0 && nodeIndex < map.nodes.Length) ? map.nodes[nodeIndex] : null;
    }
    
    private void ClearProfilePictures(MapNode node)
    {
        for (int i = 0; i < friendLocators.Length; i++)
        {
            Transform locator = node.transform.FindChild(friendLocators[i]);
            if (locator != null)
            {
                // Each picture's own material copy goes with it.
                foreach (MeshRenderer render in locator.GetComponentsInChildren<MeshRenderer>())
                    Destroy(render.sharedMaterial);
                UnityUtil.DestroyAllChildren(locator.gameObject);
            }
        }
    }

    public abstract class UserMapData
    {
        public MapNode mapNode;
        public bool shouldGenerateImageNode = false;
        
        public abstract string DisplayName();
        public abstract Texture2D ProfilePicture();
    }
}
