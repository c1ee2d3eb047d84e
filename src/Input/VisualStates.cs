namespace ILOG.Controls.Gantt.Input
{
    /// <summary>
    /// Names of the visual states shared by the controls.
    /// </summary>
    internal static class VisualStates
    {
        /// <summary>
        /// The state of a cell that has the keyboard focus.
        /// </summary>
        public const string StateFocused = "Focused";

        /// <summary>
        /// The state of a cell that does not have the keyboard focus.
        /// </summary>
        public const string StateUnfocused = "Unfocused";
    }
}
