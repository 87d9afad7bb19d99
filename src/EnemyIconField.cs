/*
 * Builds one pooled enemy icon per combat segment of a level under this object, clearing the
 * previous icons first. It can also collect their animators into the static KillAnims list, which
 * all instances share.
 */
using UnityEngine;
using System.Collections.Generic;

public class EnemyIconField : UiHookup<EnemyIconField.DataField, List<UIEnemyIcon>, Level> {
  public enum DataField {
    EnemyIcons
  }
  public DataField type;
  public bool animationKills;

  public List<UIEnemyIcon> Icons { get; private set; }
  public static List<Animator> KillAnims { get; private set; }

  void OnEnable() {
    if (Icons == null) {
      Icons = new List<UIEnemyIcon>();
      KillAnims = new List<Animator>();
      RegisterDisplayField(this, Icons, type);
    }
  }

  public override void HideField() {
    gameObject.SetActive(false);
  }

  public override void ShowField() {
    gameObject.SetActive(true);
  }

  public override void UpdateField(Level level) {
    // Walks backwards so RemoveAt never shifts an entry not yet visited.
    for (int i = Icons.Count - 1; i >= 0; --i) {
      Pooling.Destroy(Icons[i].gameObject);
      Icons.RemoveAt(i);
    }
    if (animationKills) {
      KillAnims.Clear();
    }
    for (int i = 0; i < level.segmentPrefabs.Count; ++i) {
      if (!(level.segmentPrefabs[i] is CombatSegment)) {
        continue;
      }
      var icon = (Pooling.Instantiate(MonoSingleton<UI>.Inst.enemyIconPrefab, transform)).GetComponent<UIEnemyIcon>();
      // Init gets the segment's index among all segments, so segments Combat, other, Combat give
      // icons 0 and 2.
      icon.Init(i);
      Icons.Add(icon);
      if (animationKills) {
        KillAnims.Add(icon.anim);
      }
    }
  }
}
