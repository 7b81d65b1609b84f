/*
 * Hides liana children to match the level's line count and highlights the row the player moves
 * through. Start trims the children and clears every highlight, then subscribes to the player's
 * move events; OnDestroy removes those handlers. A move start fades the starting row's highlight
 * in a coroutine, and a finished move makes the target row fully opaque. needToShow links the two:
 * it stops a fade when the player ends on the row being faded.
 */
using System.Collections;
using System.Collections.Generic;
using GameCore;
using JetBrains.Annotations;
using UnityEngine;

namespace GameField
{
    public class LianasController : MonoBehaviour
    {
        public SpriteRenderer[] RowHighlights;

        private byte gameLines;
        private Coroutine rowHighlightRoutine;
        private Color cFull = new Color(1f, 1f, 1f, 1f);
        /// <summary>
        /// Same white as cFull but fully transparent, so only alpha changes.
        /// </summary>
        private Color cEmpty = new Color(1f, 1f, 1f, 0f);
        private int needToShow = -1;

        [UsedImplicitly]
        private void Start()
        {
            this.gameLines = GlobalSettings.LevelManager.CurrentLevel.GameLines;

            // Six lines keep all children; other counts not listed here also leave every child
            // active.
            switch (gameLines)
            {
                case 6:
                    break;
                case 5:
                    transform.GetChild(6).gameObject.SetActive(false);
                    break;
                case 4:
                    transform.GetChild(6).gameObject.SetActive(false);
                    transform.GetChild(0).gameObject.SetActive(false);
                    break;
                case 3:
                    transform.GetChild(6).gameObject.SetActive(false);
                    transform.GetChild(5).gameObject.SetActive(false);
                    transform.GetChild(0).gameObject.SetActive(false);
                    break;
            }

            // ховати виділення по рядках ліан
            foreach (var hrow in RowHighlights)
                hrow.color = this.cEmpty;

            // виділення по рядку навігації гравця
            GlobalSettings.Player.OnPlayerMoveStart += Player_OnPlayerMoveStart;
            GlobalSettings.Player.OnPlayerMoveDone += Player_OnPlayerMoveDone;
        }

        private void OnDestroy()
        {
            GlobalSettings.Player.OnPlayerMoveStart -= Player_OnPlayerMoveStart;
            GlobalSettings.Player.OnPlayerMoveDone -= Player_OnPlayerMoveDone;
        }

        private void Player_OnPlayerMoveDone(int targetRow)
        {
            this.needToShow = targetRow;
            // ConvertRow maps the player row to a highlight index, since fewer lines hide child 0.
            RowHighlights[ConvertRow(targetRow)].color = cFull;
        }

        private void Player_OnPlayerMoveStart(int initialRow)
        {
            // Reset so a new fade is not stopped by the previous move's target row.
            this.needToShow = -1;
            rowHighlightRoutine = StartCoroutine(RowHighlight(RowHighlights[ConvertRow(initialRow)], initialRow));
        }

        private IEnumerator RowHighlight(SpriteRenderer sr, int currentRow)
        {
            while (true)
            {
                // Alpha drops by 0.2 every 0.03 s, so a full highlight fades out in about five
                // steps, roughly 0.15 s.
                yield return new WaitForSeconds(0.03f);
                // The player landed on this row and MoveDone already set it opaque, so fading ends
                // here.
                if (this.needToShow == currentRow)
                {
                    break;
                }

                var ca = sr.color;
                ca.a -= 0.2f;

                if (ca.a <= 0)
                {
                    sr.color = this.cEmpty;
                    this.needToShow = -1;
                    break;
                }

                sr.color = ca;
            }
        }

        /// <summary>
        /// With 3 or 4 lines, row 0 maps to highlight 1, e.g. 4 lines and row 2 give 3.
        /// </summary>
        private int ConvertRow(int playerRow)
        {
            switch (gameLines)
            {
                case 6:
                case 5:
                    return playerRow;
                case 4:
                case 3:
                    return playerRow + 1;
            }

            return playerRow;
        }
    }
}
