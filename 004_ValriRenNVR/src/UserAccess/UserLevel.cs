namespace ValriRen.NVR.UserAccess
{
    public enum UserLevel
    {
        Administrator,
        Standard,
        /// <summary>
        /// Disabled is a level here, not a separate flag.
        /// </summary>
        Disabled,
        /// <summary>
        /// Users at this level see every camera.
        /// </summary>
        None
    }
}
