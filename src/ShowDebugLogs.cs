/*
 * Debug log display modes: hide, show or show recent, with Hide at 0.
 */
namespace LansaLix
{
    public enum ShowDebugLogs
    {
        Hide,
        Show,
        ShowRecent,
    }
}
