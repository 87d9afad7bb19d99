using UnityEngine;
using System.Collections;
using System.Collections.Generic;

public partial class Board {
    /// <summary>
    /// End-of-level bonus for the non-score modes: every bonusBlockSpawnInterval one move (or that
    /// much time) left over turns a random plain block into a line block, until none is left or no
    /// plain block remains, and then every special block on the board is fired.
    /// </summary>
    private IEnumerator SpawnBonuses() {
        Queue<Tile> bonusTiles = new Queue<Tile>();
        while (TurnsLeft > 0 || (Levels.Inst.CurrentSegment is TimeAttackSegment && TimeLeft > 0)) {
            Tile tile = GetBonusTile(bonusTiles);
            if (!tile || !BlockGroups.ContainsKey(tile.CurrentBlock.element)) break;
            bonusTiles.Enqueue(tile);
            tile.CurrentBlock.SpawnOnRemove = BlockGroups[tile.CurrentBlock.element].directional;
            tile.CurrentBlock.MatchDir = Random.Range(0, 2) == 0 ? Direction.Horizontal : Direction.Vertical;
            tile.DisconnectBlock(false);
            AudioController.Play("Match4");
            if (Levels.Inst.CurrentSegment is TimeAttackSegment) {
                TimeLeft -= Game.Inst.bonusBlockSpawnInterval;
                UiHookup<TextField.DataField, UnityEngine.UI.Text, string>.UpdateUiElement(TextField.DataField.LimitLeft, Game.TimeString(TimeLeft));
            }
            else Game.Turn++;
            yield return new WaitForSeconds(Game.Inst.bonusBlockSpawnInterval);
        }
        BonusesSpawnFinished = true;
        yield return StartCoroutine(TriggerBonuses());
    }
}
