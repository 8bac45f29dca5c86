/*
 * A property attribute that marks a field as a localization field, with an option to show its key
 * field.
 */
using UnityEngine;

namespace LansaLix
{
    public sealed class LocalizeAttribute : PropertyAttribute
    {
        public bool ShowKeyField { get; private set; }

        public LocalizeAttribute(bool showKeyField = false)
        {
            ShowKeyField = showKeyField;
        }
    }
}
