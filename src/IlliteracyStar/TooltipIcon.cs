namespace System.Balloon
{
    // icon beside the title of a balloon tooltip, the wParam of TTM_SETTITLE
    public enum TooltipIcon
    {
        /// <summary>
        /// These numbers are sent unchanged to the control, so never renumber them.
        /// </summary>
        None = 0,
        Info = 1,
        Warning = 2,
        Error = 3
    }
}
