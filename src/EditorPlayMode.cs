namespace LansaLix
{
    /// <summary>
    /// Treat these as documentation
    /// </summary>
    public static class EditorPlayMode
    {
        /// <summary>
        /// Always true, so conditions on it never change behaviour; they only document intent.
        /// </summary>
        public static bool IsPlaying => true;
    }
}
