/*
 * MonoBehaviour holding a skin's id, name, price and bought flag, with a constructor that sets all
 * four.
 */
using UnityEngine;
using UnityEngine.UI;

public class Skin : MonoBehaviour
{
    public int id;
    public string name;
    public int price;
    public bool isBought;

    public Skin() { }

    public Skin(int id, string name, int price, bool isBought)
    {
        this.id = id;
        this.name = name;
        this.price = price;
        this.isBought = isBought;
    }
}
