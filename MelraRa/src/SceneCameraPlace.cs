/// <summary>
/// Camera place; the number indexes SceneCamera's list of places, and PreGame, the place a game
/// returns to, is first, where the camera starts.
/// </summary>
public enum SceneCameraPlace
{
    PreGame,
    GameSelection,
    Settings,
    GameActionCloseView,
    GameActionOverallView,
    GameActionMultiply,
    GameActionGuessNumber,
    ExampleCameraPlace,
    Library,
    Puzzle
}
