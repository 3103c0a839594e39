namespace JalraNix.IVVaultMenu.Menus
{
    /// <summary>
    /// None is 0, so a default value means no action.
    /// </summary>
    internal enum FavoriteAction
    {
        None = 0,
        Toggle = 1,
        List = 2,
        Spawn = 3,
        OpenMenu = 4,
        Press = 5,
    }
}
