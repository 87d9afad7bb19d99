/*
 * Exposes a character holder transform and crowd Animators as inspector fields.
 */
using UnityEngine;
using System.Collections.Generic;

public class CrowdEnvironment : MonoBehaviour
{
  public Transform charHolder;
  public List<Animator> crowdAnims;
}
