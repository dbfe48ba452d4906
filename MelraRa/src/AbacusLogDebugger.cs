/*
 * Awake builds a per-user log directory under persistentDataPath/Saves/EAbacusLogs and creates it
 * if it is absent; when _isOn is false the object deactivates itself instead.
 */
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using Utils;
using Debug = Utils.DebugEx;

/// <summary>
/// Creates a per-user log folder, using the folder "user" when there is no session.
/// </summary>
public class AbacusLogDebugger : Singleton<AbacusLogDebugger>
{
    [SerializeField] List<string> logs;
    
    #region Private Fields and Properties

    private bool _isOn = true;
    private bool _uploadServer = true;
    private string _urlLogs = "/Logs";
    private string _path;
    private string _userFolder;
    #endregion
    #region Unity Methods

    private void Awake()
    {
        // After this early return, _path and _userFolder stay null.
        if(!_isOn)
        {
            gameObject.SetActive(false);
            return;
        }
        _userFolder = Singleton<Session>.CheckInstance() ? Session.I.UserName : "user";
        // Example: UserName "pupil1" gives <persistentDataPath>/Saves/EAbacusLogs/pupil1.
        _path = Application.persistentDataPath + "/Saves/EAbacusLogs/" + _userFolder;
        DirectoryInfo directory = new DirectoryInfo(_path);
        // Create also makes any missing parent folders, such as Saves, so one call is enough.
        if (!directory.Exists)
        {
            directory.Create();
        }
    }
    #endregion
    #region Public Methods

    internal static void AddLogStatic(string str, bool needTime = true)
    {
    }

    #endregion
}
