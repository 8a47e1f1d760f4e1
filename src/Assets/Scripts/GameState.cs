/// <summary>
/// States of the game; 0 is the state before the first change
/// </summary>
public enum GameState
{
    /// <summary>
    /// Numbering starts at 1, so default(GameState), which is 0, matches no named state.
    /// </summary>
    IDLE = 1,
    SPINNING,
    SPINNING_FINISHED,
    SPINNING_FINISHED_TAKEWIN,
    SPINNING_FINISHED_TIPCARD,
    SPINNING_FINISHED_CHESTS,
    PAYTABLE,
    MENU
}
