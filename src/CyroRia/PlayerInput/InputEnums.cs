namespace CyroRia.PlayerInput
{
    /// <summary>The device family the player used last.</summary>
    public enum Device
    {
        Keyboard = 0,
        GamePad
    }

    /// <summary>One context per action map; None (the default) has no map enabled.</summary>
    public enum InputContext
    {
        None = 0,
        MainMenu,
        Ingame,
        PauseMenu,
        IngameRewards,
        IngameDialogs,
        IngamePopup,
        Shop,
        VirtualKeyboard,
        Ruin
    }
}
