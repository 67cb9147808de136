// Stand-in for the PlayMaker variables (HutongGames.PlayMaker NamedVariable, FsmInt, FsmBool, FsmFloat,
// FsmString, FsmGameObject, FsmVector2): a name and a Value, made from a plain value as PlayMaker does.
using UnityEngine;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// Holds PlayMaker-style variables: each subclass keeps a Name and a typed Value, and an
    /// implicit conversion wraps a plain value in a new, unnamed variable.
    /// </summary>
    public abstract class NamedVariable
    {
        public string Name { get; set; }
    }

    public class FsmInt : NamedVariable
    {
        public int Value { get; set; }

        public static implicit operator FsmInt(int value) { return new FsmInt { Value = value }; }
    }

    public class FsmBool : NamedVariable
    {
        public bool Value { get; set; }

        public static implicit operator FsmBool(bool value) { return new FsmBool { Value = value }; }
    }

    public class FsmFloat : NamedVariable
    {
        public float Value { get; set; }

        public static implicit operator FsmFloat(float value) { return new FsmFloat { Value = value }; }
    }

    public class FsmString : NamedVariable
    {
        public string Value { get; set; }

        public static implicit operator FsmString(string value) { return new FsmString { Value = value }; }
    }

    public class FsmGameObject : NamedVariable
    {
        public GameObject Value { get; set; }

        public static implicit operator FsmGameObject(GameObject value) { return new FsmGameObject { Value = value }; }
    }

    public class FsmVector2 : NamedVariable
    {
        public Vector2 Value { get; set; }

        public static implicit operator FsmVector2(Vector2 value) { return new FsmVector2 { Value = value }; }
    }
}
