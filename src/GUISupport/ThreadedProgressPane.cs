namespace ValleTia.GUISupport
{
    /// <summary>
    /// A busy indicator for long operations that block the user interface: the progress pane's
    /// marquee bar, shown from the first Start to the matching last Stop.
    /// </summary>
    public static class ThreadedProgressPane
    {
        private static int s_count;

        public static void StartProgressBar()
        {
            if (s_count++ == 0)
                ProgressPane.SetupProgressBar(string.Empty, true);
        }

        public static void StopProgressBar()
        {
            if (s_count == 0)
                return;
            if (--s_count == 0)
                ProgressPane.RemoveProgressBar();
        }
    }
}
