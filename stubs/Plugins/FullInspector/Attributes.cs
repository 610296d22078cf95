// Replacement for the parts of Full Inspector missing from src/FullInspector: the inspector attributes (metadata only).
using System;

namespace FullInspector
{
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method, AllowMultiple = true)]
    public sealed class InspectorCategoryAttribute : Attribute
    {
        public string Category;

        public InspectorCategoryAttribute(string category)
        {
            Category = category;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorMarginAttribute : Attribute
    {
        public int Margin;

        public InspectorMarginAttribute(int margin)
        {
            Margin = margin;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorTooltipAttribute : Attribute
    {
        public string Tooltip;

        public InspectorTooltipAttribute(string tooltip)
        {
            Tooltip = tooltip;
        }
    }

    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Method)]
    public sealed class InspectorCommentAttribute : Attribute
    {
        public string Comment;
        public CommentType Type;

        public InspectorCommentAttribute(string comment) : this(CommentType.Info, comment)
        {
        }

        public InspectorCommentAttribute(CommentType type, string comment)
        {
            Type = type;
            Comment = comment;
        }
    }
}
