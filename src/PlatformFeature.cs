/*
 * Platform features as flag bits; the first bit used is 1 << 1, so the value 1 is unused and
 * SessionTickets | Friends is 6.
 */
using System;

namespace LansaLix
{
    [Flags]
    public enum PlatformFeature
    {
        None           = 0,
        SessionTickets = 1 << 1,
        Friends        = 1 << 2,
        Analytics      = 1 << 3,
        Achievements   = 1 << 4
    }
}
