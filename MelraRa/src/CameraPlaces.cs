/*
 * Looks up the camera place for a screen format among the serialized ratio and place pairs.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[Serializable]
public class CameraPlaces
{
    [SerializeField] private List<RatioPlacePair> ratio2places = new List<RatioPlacePair>();

    public RatioPlacePair GetByRatio(ScreenFormat ratio)
    {
        for (int i = 0; i < ratio2places.Count; i++)
        {
            if (ratio2places[i].Ratio.Equals(ratio))
                return ratio2places[i];
        }

        // With no match, the first pair is returned if it has a Place; otherwise the result is
        // null.
        if (ratio2places.Count > 0 && ratio2places[0] != null && ratio2places[0].Place != null)
            return ratio2places[0];

        return null;
    }
}
