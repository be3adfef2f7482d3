/*
 * Lists the gamepad buttons as named values, starting with None.
 */
namespace FenreNix.KeyBindings
{
    public enum GamepadButton
    {
        /// <summary>
        /// None is the first member and so the value zero, the default of any unset field.
        /// </summary>
        None,
        DPadUp,
        DPadDown,
        DPadLeft,
        DPadRight,
        ButtonSouth,
        ButtonEast,
        ButtonWest,
        ButtonNorth,
        LeftShoulder,
        RightShoulder,
        LeftTrigger,
        RightTrigger,
        LeftStickButton,
        RightStickButton,
        Start,
        Select
    }
}
