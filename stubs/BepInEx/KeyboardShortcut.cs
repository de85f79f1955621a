// Stands in for BepInEx's KeyboardShortcut: a main key plus held modifiers, as stored in the config file.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace BepInEx.Configuration
{
    public struct KeyboardShortcut
    {
        private readonly KeyCode[] _modifiers;

        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => _modifiers;

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers)
        {
            MainKey = mainKey;
            _modifiers = modifiers;
        }

        /// <summary>The main key went down this frame with every modifier held.</summary>
        public bool IsDown() => Input.GetKeyDown(MainKey) && _modifiers.All(Input.GetKey);

        /// <summary>The main key and every modifier are held.</summary>
        public bool IsPressed() => Input.GetKey(MainKey) && _modifiers.All(Input.GetKey);

        public override string ToString() =>
            MainKey == KeyCode.None ? "Not set" : string.Join(" + ", _modifiers.Prepend(MainKey));

        /// <summary>Reads the ToString form back ("G", "G + LeftShift", "Not set").</summary>
        internal static KeyboardShortcut Parse(string text)
        {
            if (text == "Not set")
            {
                return new KeyboardShortcut(KeyCode.None);
            }
            KeyCode[] keys = text.Split('+').Select(k => Enum.Parse<KeyCode>(k.Trim())).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }
}
