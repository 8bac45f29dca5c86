/*
 * A serializable holder for one free-text note, starting as an empty string rather than null.
 */
using System;

namespace LansaLix.Ares
{
    [Serializable]
    public sealed class DataComment
    {
        public string comment = "";
    }
}
