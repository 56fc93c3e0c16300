namespace LogCmdlet.API.Enums
{
    /// <summary>
    /// What becomes of password values in the text that is logged
    /// </summary>
    public enum PasswordBehavior
    {
        DoNotPassword
    }
}
