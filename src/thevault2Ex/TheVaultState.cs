namespace thevault2Ex
{
    using System.Windows.Forms;
    using Microsoft.Win32;

    /// <summary>
    /// The state of The_Vault2 application.
    /// </summary>
    public enum TheVaultState
    {
        Unconfigured,
        Locked,
        ConfigError,
        Unlocked,
        StringsMissing,
        LockedOut
    }
}
