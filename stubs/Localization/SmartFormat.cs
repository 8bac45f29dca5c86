// Stand-in for Unity Localization's smart-format types (UnityEngine.Localization.SmartFormat.*):
// the persistent variables hold their value, and the source/selector types the product's own
// sources implement. Nothing here parses or formats text.
using System;
using System.Collections.Generic;

namespace UnityEngine.Localization.SmartFormat.PersistentVariables
{
    public interface IVariable
    {
        object GetSourceValue(UnityEngine.Localization.SmartFormat.Core.Extensions.ISelectorInfo selector);
    }

    public interface IVariableValueChanged : IVariable
    {
        event Action<IVariable> ValueChanged;
    }

    [Serializable]
    public class Variable<T> : IVariableValueChanged
    {
        private T m_Value;

        public event Action<IVariable> ValueChanged;

        public T Value
        {
            get { return m_Value; }
            set
            {
                if (EqualityComparer<T>.Default.Equals(m_Value, value))
                {
                    return;
                }
                m_Value = value;
                ValueChanged?.Invoke(this);
            }
        }

        public object GetSourceValue(UnityEngine.Localization.SmartFormat.Core.Extensions.ISelectorInfo selector)
        {
            return Value;
        }

        public override string ToString()
        {
            return Value?.ToString();
        }
    }

    [Serializable]
    public class BoolVariable : Variable<bool> { }

    [Serializable]
    public class IntVariable : Variable<int> { }

    [Serializable]
    public class LongVariable : Variable<long> { }

    [Serializable]
    public class FloatVariable : Variable<float> { }

    [Serializable]
    public class StringVariable : Variable<string> { }
}

namespace UnityEngine.Localization.SmartFormat.Core.Parsing
{
    public class Selector
    {
        public Selector(string rawText)
        {
            RawText = rawText;
        }

        public string RawText { get; }

        public override string ToString()
        {
            return RawText;
        }
    }

    public class Placeholder
    {
        public List<Selector> Selectors { get; } = new List<Selector>();
    }
}

namespace UnityEngine.Localization.SmartFormat.Core.Formatting
{
    public class FormatDetails
    {
        public IList<object> OriginalArgs { get; set; }
    }
}

namespace UnityEngine.Localization.SmartFormat.Core.Extensions
{
    using UnityEngine.Localization.SmartFormat.Core.Formatting;
    using UnityEngine.Localization.SmartFormat.Core.Parsing;

    public interface ISelectorInfo
    {
        string SelectorText { get; }
        int SelectorIndex { get; }
        string SelectorOperator { get; }
        object CurrentValue { get; }
        object Result { get; set; }
        Placeholder Placeholder { get; }
        FormatDetails FormatDetails { get; }
    }

    public interface ISource
    {
        bool TryEvaluateSelector(ISelectorInfo selectorInfo);
    }
}
