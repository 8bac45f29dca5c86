/*
 * Carries a build number and a termination time for an admin action.
 */
using System;

namespace LansaLix.Ares.Networking
{
    public class NewBuildAdminAction : IAdminAction
    {
        public string BuildNumber { get; set; } = "";
        public DateTime TerminationDateTime { get; set; }
    }
}
