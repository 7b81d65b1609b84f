/*
 * Polls the keyboard each frame and raises UserInput with a horizontal step and whether the fire
 * key went down this frame, but only while both its own switch and the current level's interaction
 * switch are on.
 */
using System;
using JetBrains.Annotations;
using UnityEngine;

namespace GameCore
{
    public class KBInput : MonoBehaviour
    {
        public KeyCode FireKey = KeyCode.Space;

        public event Action<short, bool> UserInput;

        public bool UserInteractionEnabled { get; set; }

        [UsedImplicitly]
        void Awake()
        {
            UserInteractionEnabled = true;
            GlobalSettings.Input = this;
        }

        [UsedImplicitly]
        void Update()
        {
            if (!UserInteractionEnabled || !GlobalSettings.LevelManager.CurrentLevel.Settings.UserInteractionEnabled)
                return;

            short move = 0;
            // Holding both arrows cancels to 0, so the step is -1, 0 or 1.
            if (Input.GetKey(KeyCode.LeftArrow)) move--;
            if (Input.GetKey(KeyCode.RightArrow)) move++;

            if (UserInput != null) UserInput(move, Input.GetKeyDown(FireKey));
        }

        public void SetLog(string text)
        {
            Debug.Log(text);
        }
    }
}
