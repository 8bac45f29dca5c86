using System;
using UnityEngine;
using UnityEngine.Localization.SmartFormat.Core.Extensions;

namespace LansaLix
{
    [Serializable]
    public sealed class LocSourceContext : ISource
    {
        /// <summary>
        /// Wraps the resolved text so later selectors in a chain still have a value to pass along.
        /// </summary>
        public sealed class ResultObject
        {
            public string result = string.Empty;

            public override string ToString()
            {
                return result;
            }
        }

        public bool TryEvaluateSelector(ISelectorInfo selectorInfo)
        {
            // The placeholder's first selector does all the work; the whole dotted selector list
            // is joined into one parameter name, e.g. "a.b.c".
            if (selectorInfo.SelectorIndex == 0)
            {
                // First part of selector chain [context] tells us that we enter the context source.

                if (selectorInfo.Placeholder == null)
                {
                    return false;
                }

                // Needs an ILocalizationParameterContext among the format arguments; without one
                // this source declines.
                if (!LocalizationSystemHelper.TryGetSmartFormatArgOfType(selectorInfo.FormatDetails.OriginalArgs, out ILocalizationParameterContext context))
                {
                    return false;
                }

                // This enables us to have keys with dots
                string parameterName = String.Join('.', selectorInfo.Placeholder.Selectors);

                if (!context.TryGetLocalizationParameterReplacementText(parameterName, out string replacementText))
                {
                    return false;
                }

                // NOTE: For some strange reason the following massively limits how far into the selector chain we can "descend",
                // so we need to wrap it in a ResultObject so that we can. Ref: https://github.com/axuno/SmartFormat/issues/241
                selectorInfo.Result = new ResultObject
                {
                    result = replacementText
                };
                return true;
            }

            // Chaining any further selectors simply passes by the ResultObject through the chain.
            if (selectorInfo.CurrentValue is ResultObject resultObject)
            {
                selectorInfo.Result = resultObject;
                return true;
            }

            return false;
        }
    }
}
