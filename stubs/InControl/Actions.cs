// Stand-in for InControl (player action sets, actions and binding sources): actions read their bindings once per input update.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace InControl
{
    /// <summary>
    /// Only None and Escape exist here, while InControl's Key lists the whole keyboard.
    /// </summary>
    public enum Key { None, Escape }

    public enum BindingSourceRejectionType { None, DuplicateBindingOnAction, DuplicateBindingOnActionSet }

    public abstract class BindingSource : IEquatable<BindingSource>
    {
        public abstract string Name { get; }
        public abstract string DeviceName { get; }
        /// <summary>The bound control's value on this update (0 when not pressed).</summary>
        public abstract float GetValue(InputDevice device);
        public abstract bool Equals(BindingSource other);

        public override bool Equals(object obj) { return Equals(obj as BindingSource); }
        public override int GetHashCode() { return (GetType().Name + ":" + Name).GetHashCode(); }
        public static bool operator ==(BindingSource a, BindingSource b)
        {
            if (ReferenceEquals(a, b)) return true;
            if (a is null || b is null) return false;
            return a.Equals(b);
        }
        public static bool operator !=(BindingSource a, BindingSource b) { return !(a == b); }
    }

    /// <summary>A keyboard key, read from the engine's key state.</summary>
    public class KeyBindingSource : BindingSource
    {
        readonly Key key;
        public KeyBindingSource(Key key) { this.key = key; }
        public override string Name { get { return key.ToString(); } }
        public override string DeviceName { get { return "Keyboard"; } }
        public override float GetValue(InputDevice device)
        {
            return Enum.TryParse(key.ToString(), out KeyCode code) && Input.GetKey(code) ? 1f : 0f;
        }
        public override bool Equals(BindingSource other) { return other is KeyBindingSource k && k.key == key; }
    }

    public class BindingListenOptions
    {
        /// <summary>Asked for each binding found while listening; false drops it.</summary>
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }

    public class PlayerAction : OneAxisInputControl
    {
        internal readonly List<BindingSource> bindings = new List<BindingSource>();
        public string Name { get; }
        bool listening; // set while a listen for a new binding runs (none is started by the game)

        public PlayerAction(string name, PlayerActionSet owner)
        {
            Name = name;
            owner.actions.Add(this);
        }

        public void StopListeningForBinding() { listening = false; }

        internal void Update(ulong tick, InputDevice device)
        {
            float v = 0;
            foreach (BindingSource b in bindings)
            {
                float bv = b.GetValue(device);
                if (Math.Abs(bv) > Math.Abs(v)) v = bv;
            }
            Commit(v, tick);
        }
    }

    public class PlayerTwoAxisAction : TwoAxisInputControl
    {
        readonly PlayerAction negX, posX, negY, posY;
        internal PlayerTwoAxisAction(PlayerAction negX, PlayerAction posX, PlayerAction negY, PlayerAction posY)
        {
            this.negX = negX; this.posX = posX; this.negY = negY; this.posY = posY;
        }
        internal void Update() { Set(Mathf.Clamp(posX.Value - negX.Value, -1f, 1f), Mathf.Clamp(posY.Value - negY.Value, -1f, 1f)); }
    }

    public abstract class PlayerActionSet
    {
        internal readonly List<PlayerAction> actions = new List<PlayerAction>();
        readonly List<PlayerTwoAxisAction> twoAxisActions = new List<PlayerTwoAxisAction>();

        /// <summary>The device the actions read; null means the active device.</summary>
        public InputDevice Device { get; set; }
        public BindingListenOptions ListenOptions { get; set; } = new BindingListenOptions();

        protected PlayerActionSet() { InputManager.playerActionSets.Add(this); }

        protected PlayerAction CreatePlayerAction(string name) { return new PlayerAction(name, this); }

        protected PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            var a = new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
            twoAxisActions.Add(a);
            return a;
        }

        /// <summary>Stops updating this set; its actions read released from then on.</summary>
        public void Destroy()
        {
            InputManager.playerActionSets.Remove(this);
            foreach (PlayerAction a in actions) { a.StopListeningForBinding(); a.Reset(); }
            foreach (PlayerTwoAxisAction t in twoAxisActions) t.Set(0, 0);
        }

        internal void Update(ulong tick, InputDevice activeDevice)
        {
            InputDevice device = Device ?? activeDevice;
            foreach (PlayerAction a in actions) a.Update(tick, device);
            foreach (PlayerTwoAxisAction t in twoAxisActions) t.Update();
        }
    }
}
