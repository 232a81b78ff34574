namespace ValleTia.Wizards
{
    /// <summary>
    /// Order of the wizard's buttons, left to right.
    /// </summary>
    public enum ButtonLayoutKind
    {
        BackNextFinishCancel,
        CancelBackNextFinish
    }
}
