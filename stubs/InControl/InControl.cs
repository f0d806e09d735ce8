// Stand-in for InControl: named player actions whose pressed state the host sets.
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    public class PlayerAction
    {
        public string Name;
        public PlayerActionSet Owner;
        private bool pressed;
        private int changedFrame = -1;

        public PlayerAction(string name = "", PlayerActionSet owner = null)
        {
            Name = name; Owner = owner;
            owner?.Actions.Add(this);
        }

        public bool IsPressed => pressed;
        // True during the frame the state changed.
        public bool WasPressed => pressed && changedFrame == Time.frameCount;
        public bool WasReleased => !pressed && changedFrame == Time.frameCount;
        public float Value => pressed ? 1f : 0f;

        // Host side: hold or release the control.
        public void SetPressed(bool value)
        {
            if (value == pressed) return;
            pressed = value;
            changedFrame = Time.frameCount;
        }
    }

    public class PlayerActionSet
    {
        public readonly List<PlayerAction> Actions = new List<PlayerAction>();
        protected PlayerAction CreatePlayerAction(string name) => new PlayerAction(name, this);
    }
}
