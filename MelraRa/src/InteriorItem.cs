/*
 * A buyable interior object whose built state drives its visibility, like Building but with no
 * bonuses: setting IsBuild shows or hides the GameObject and, when true, raises
 * OnInteriorConstruct.
 */
using UnityEngine;

public class InteriorItem : MonoBehaviour
{
    [field: SerializeField] public int Id { get; set; }
    public string Name
    {
        get
        {
            string[] splitName = gameObject.name.Split(' ');
            // Unlike Building, the name is split on spaces and 'Text' is appended: 'Sofa 2' looks
            // up 'SofaText' and shows it followed by ' 2'; tokens after the second are ignored.
            string type = splitName[0].Trim() + "Text";
            string number = splitName.Length > 1 ? splitName[1] : string.Empty;

            if (!string.IsNullOrEmpty(number))
            {
                return $"{Session.GetLanguageString(type)} {number}";
            }
            else
            {
                return Session.GetLanguageString(type);
            }
        }
    }
    [field: SerializeField] public int Price { get; set; }
    [field: SerializeField] public int Floor { get; set; }

    public bool IsBuild
    {
        get => isBuild;
        set
        {
            isBuild = value;
            gameObject.SetActive(isBuild);

            if (isBuild)
            {
                OnInteriorConstruct?.Invoke();
            }
        }
    }
    public event System.Action OnInteriorConstruct;

    [SerializeField] private bool isBuild;
}
