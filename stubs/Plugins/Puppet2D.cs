// Stand-in for the Puppet2D asset's rig components (Puppet2D_GlobalControl, Puppet2D_SortingLayer).
// Rigs are not drawn here: the global control keeps its flip flag, the sorting layer is a marker.
using UnityEngine;

public class Puppet2D_GlobalControl : MonoBehaviour
{
	public bool flip;
}

public class Puppet2D_SortingLayer : MonoBehaviour
{
}
