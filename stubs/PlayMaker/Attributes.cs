// Stand-in for the PlayMaker editor attributes (HutongGames.PlayMaker ActionCategory, Tooltip,
// RequiredField, UIHint, ArrayEditor) and their enums: they only label the actions' fields.
using System;

namespace HutongGames.PlayMaker
{
    /// <summary>
    /// PlayMaker's own ActionCategory has many more categories; this stub keeps six.
    /// </summary>
    public enum ActionCategory
    {
        Animator,
        Audio,
        Game,
        GameLogic,
        Role,
        StateMachine
    }

    public enum UIHint
    {
        Variable
    }

    /// <summary>
    /// PlayMaker's own VariableType also has Float, Int, GameObject and others; this stub keeps
    /// two.
    /// </summary>
    public enum VariableType
    {
        Bool,
        String
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActionCategoryAttribute : Attribute
    {
        public ActionCategoryAttribute(ActionCategory category) { Category = category; }

        public ActionCategory Category { get; private set; }
    }

    [AttributeUsage(AttributeTargets.All)]
    public sealed class TooltipAttribute : Attribute
    {
        public TooltipAttribute(string text) { Text = text; }

        public string Text { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class RequiredFieldAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class UIHintAttribute : Attribute
    {
        public UIHintAttribute(UIHint hint) { Hint = hint; }

        public UIHint Hint { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class ArrayEditorAttribute : Attribute
    {
        public ArrayEditorAttribute(VariableType type) { ElementType = type; }

        public VariableType ElementType { get; private set; }
    }
}
