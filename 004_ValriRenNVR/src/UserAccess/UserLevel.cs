namespace ValriRen.NVR.UserAccess
{
    public enum UserLevel
    {
        Administrator,
        Standard,
        /// <summary>
        /// Disabled is a level here, not a separate flag.
        /// </summary>
        Disabled
    }
}
