/// <summary>
/// A popup that can fade, show or hide, and take text or an element.
/// </summary>
public interface IPopup
{
    void ChangeTransparency(float transparency);

    void SetActive(bool isActive);

    void SetText(string text);

    void SetElement(PopupItem popup);
}
