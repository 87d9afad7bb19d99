/*
 * Gives a random value from minValue to maxValue, both ends included.
 */
using UnityEngine;

public class GoldBag : MonoBehaviour
{
    public string itemName;
    public Sprite icon;
    public int minValue;
    public int maxValue;
    
    public int GetValue()
    {
        return Random.Range(minValue, maxValue + 1);
    }
}
