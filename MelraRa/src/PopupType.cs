/// <summary>
/// Popup layout; the number indexes PopupController.warningPanels.
/// </summary>
public enum PopupType
{
    Default,
    Buttons,
    Classic
}
