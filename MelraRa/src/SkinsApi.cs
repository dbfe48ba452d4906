/*
 * GetGrandfatherSkins hands the callback a fixed list of three skins, all marked as bought,
 * synchronously and without any request.
 */
using System.Collections.Generic;
using UnityEngine;

public class SkinsApi : MonoBehaviour
{
    public static void GetGrandfatherSkins(System.Action<List<Skin>> callback)
    {
        callback?.Invoke(new List<Skin>()
        { 
            new Skin(1, "Standard", 100, true),
            new Skin(2, "NewYear", 1000, true),
            new Skin(3, "Samurai", 1000, true)
        });
    }

    public static void BuyFatherSkin(string id)
    {

    }
}
