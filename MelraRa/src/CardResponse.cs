/*
 * Card payload that accepts two response formats: each getter picks its fields by
 * Session.IsNewApi, and new-API bundle and icon paths are built from url.
 */
using System;
using UnityEngine;
using Utils;

[Serializable]
public class CardResponse
{
    public int ar_code;
    public string url;
    public string title;
    public string name;
    public int[] puzzle;
    public int[] pazzle;
    public int[] puzzles;
    public int version;
    public bool issued;
    public bool isOpen;
    public bool processing;
    public long data;
    public string icons;
    public int ar_card;
    public string issued_teacher;
    public string _id;
    
    /// <summary>
    /// Empty when ar_code is 0, even if the old format set ar_card.
    /// </summary>
    public string Id => ar_code != 0 ? ARCode.ToString() : "";
    
    public int ARCode
    {
        get
        {
            // The old format prefers a non-zero ar_card. Codes of 65 and above are shifted by 3,
            // so 65 becomes 68 while 10 stays 10.
            int arCode = Session.IsNewApi ? ar_code : ar_card != 0 ? ar_card : ar_code;
            if(arCode >= 65)
                arCode += 3;
            return arCode;
        }
    }
    
    public string Title => Session.IsNewApi ? title : name;
    public bool IsOpen => Session.IsNewApi ? issued : isOpen;
    
    public bool Issued => Session.IsNewApi ? issued : data != 0;
    
    /// <summary>
    /// The new-API icon path always uses the Android folder, whatever the platform.
    /// </summary>
    public string Icons => Session.IsNewApi ? $"ar-card/{url}/Android/icon.png" : icons;
    
    /// <summary>
    /// For example, url "x" on iOS gives "ar-card/x/iOS/x".
    /// </summary>
    public string Bundle => Session.IsNewApi ? $"ar-card/{url}/{Platform}/{url}" : url;

    public int NonZeroCount
    {
        get
        {
            if (Puzzles == null) return 0;
            
            int count = 0;
            for (int i = 0; i < Puzzles.Length; i++)
            {
                if (Puzzles[i] != 0)
                    count++;
            }
            return count;
        }
    }

    /// <summary>
    /// The new format falls back to pazzle when puzzle is null or empty.
    /// </summary>
    public int[] Puzzles => Session.IsNewApi ? (puzzle?.Length > 0 ? puzzle : pazzle) : puzzles;
    
    private string Platform => ApplicationEx.platform == RuntimePlatform.IPhonePlayer ? "iOS" : "Android";
}
