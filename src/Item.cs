/*
 * Holds one reward or shop entry: its type, quantity, cost and an optional origami code.
 * Serialized writes these four fields as comma-separated text, and the string constructor reads
 * them back in the same order. The properties sort the type into currency, boost, box or origami
 * groups and work out an origami entry's rarity and ally.
 */
using System;
using CustomUtils;

public class Item
{
  #region Prefs
  public RewardType type;
  public int quantity;
  public int cost;
  #endregion
  #region Constructors
  public Item() {}
  /// <summary>
  /// Needs at least four fields; Enum.Parse and int.Parse throw on unknown names or non-numeric
  /// text. A null OrigamiCode serialises to "Coins,100,0,", which reads back with an empty code.
  /// </summary>
  public Item(string serializedString)
  {
    string[] items = serializedString.Split(',');
    type = (RewardType)Enum.Parse(typeof(RewardType), items[0]);
    quantity = int.Parse(items[1]);
    cost = int.Parse(items[2]);
    OrigamiCode = items[3];
  }
  #endregion
  #region Properties
  public bool IsCurrency => type == RewardType.Coins || type == RewardType.Gems || type == RewardType.Paper;
  public bool IsBoost => type == RewardType.Sword || type == RewardType.Helmet || type == RewardType.Blast;
  public bool IsBox => type == RewardType.Box_Common || type == RewardType.Box_Premium;
  public bool IsOrigami =>
    type == RewardType.Origami_Common || type == RewardType.Origami_Rare || type == RewardType.Origami_Epic || type == RewardType.Origami_Legendary;
  /// <summary>
  /// Takes the text after the first underscore, so Origami_Rare gives "Rare"; a type name with no
  /// underscore throws.
  /// </summary>
  public string OrigamiRarityName => type.ToString().Split('_')[1];
  public Rarity OrigamiRarity => (Rarity)Enum.Parse(typeof(Rarity), OrigamiRarityName);
  public string OrigamiCode { get; set; }
  public AllyVariant OrigamiAlly => CharacterManager.AllyLookup[OrigamiCode];
  #endregion
  #region Other
  public string Serialized()
  {
    return $"{type},{quantity},{cost},{OrigamiCode}";
  }
  #endregion
}
