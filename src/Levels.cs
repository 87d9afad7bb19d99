/*
 * Resolves levels and story progress. Init must run before any lookup, filling the static
 * code-to-Level dictionary from RemoteOTA; the current level and segment then follow from Game's
 * map node and segment index. Progress queries walk the map scrolls, subtracting each scroll's
 * node count until the remaining index fits.
 */
using System.Collections.Generic;
using UnityEngine;

public class Levels : MonoSingleton<Levels>
{
    public static bool LevelSelected;

    private static Dictionary<string, Level> _levelLookup;
    public static Dictionary<string, Level> LevelLookup => _levelLookup;

    public Level CurrentLevel => LevelLookup[Game.CurrentMapNode.levelCode];
    public LevelSegment CurrentSegment => CurrentLevel.segmentPrefabs[Game.CurrentLevelSegment];
    
    public MapNode ProgressMapNode
    {
	    get
	    {
		    // E.g. scrolls of 10 and 25 nodes with StoryLevel 12: 2 remains after the first,
		    // giving node 2 of the second; past every scroll yields null.
		    var todoLevel = SaveData.StoryLevel;
		    for (int i = 0; i < Map.MapScrolls.Length; i++)
		    {
			    if (todoLevel >= Map.MapScrolls[i].nodes.Length)
			    {
				    todoLevel -= Map.MapScrolls[i].nodes.Length;
			    }
			    else
			    {
				    return Map.MapScrolls[i].nodes[todoLevel];
			    }
		    }
		    return null;
	    }
    }

    public void Init()
    {
	    _levelLookup = MonoSingleton<RemoteOTA>.Inst.GetLevels();
    }

    public int ChapterProgress(int chapter)
    {
	    var todoLevel = SaveData.StoryLevel;
	    for (int i = 0; i < Map.MapScrolls.Length; i++)
	    {
		    if (i == chapter)
		    {
			    // The asked chapter is capped at its last node index; an unfinished earlier
			    // chapter returns its own leftover index instead.
			    return Mathf.Min(Map.MapScrolls[i].nodes.Length - 1, todoLevel);
		    }
		    if (todoLevel >= Map.MapScrolls[i].nodes.Length)
		    {
			    todoLevel -= Map.MapScrolls[i].nodes.Length;
		    }
		    else
		    {
			    return todoLevel;
		    }
	    }
	    return todoLevel;
    }

    public int LevelToChapter(int level)
    {
	    var testLevel = level;
	    for (int i = 0; i < MonoSingleton<Map>.Inst.mapScrollNames.Length; i++)
	    {
		    // Uses fixed sizes, 10 then 25: level 30 leaves 20, so chapter 1.
		    if (testLevel < (i == 0 ? 10 : 25))
		    {
			    return i;
		    }
		    testLevel -= i == 0 ? 10 : 25;
	    }
	    return MonoSingleton<Map>.Inst.mapScrollNames.Length - 1;
    }
    
    public int UnlockedChapters => LevelToChapter(SaveData.StoryLevel);
    
    public LevelSegment GetLevelSegment()
    {
	    return GetLevelSegment(SaveData.StoryLevel);
    }
    
    public LevelSegment GetLevelSegment(int levelIndex)
    {
	    var testLevel = levelIndex;
	    for (int i = 0; i < Map.MapScrolls.Length; i++)
	    {
		    if (testLevel < Map.MapScrolls[i].nodes.Length)
		    {
			    // Returns that level's first segment prefab.
			    return LevelLookup[Map.MapScrolls[i].nodes[testLevel].levelCode].segmentPrefabs[0];
		    }
		    testLevel -= Map.MapScrolls[i].nodes.Length;
	    }
	    return (null);
    }
}
