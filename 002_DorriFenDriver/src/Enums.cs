namespace DorriFen.Driver
{
    /// <summary>
    /// Server set chosen by Constants.ChangeServer.
    /// </summary>
    public enum EnvRunning
    {
        Local,
        Development,
        Production
    }

    /// <summary>
    /// wsType codes of the map page's requests.
    /// </summary>
    public enum WSType
    {
        SearchPlaces = 0,
        FetchAddress = 1,
        ToggleDriverStatus = 2
    }

    /// <summary>
    /// wsType codes of the profile page's requests.
    /// </summary>
    public enum WsType
    {
        GetDataOnce = 0,
        Update = 1
    }

    /// <summary>
    /// The driver's status as the server stores it (user.status).
    /// </summary>
    public enum CarStatus
    {
        Offline = 0,
        Available = 1
    }

    /// <summary>
    /// How User.Update copies: everything, or only the driver's editable profile fields.
    /// </summary>
    public enum UserStatus
    {
        nonVerifiedDriverUser,
        normalDriverUser
    }
}
