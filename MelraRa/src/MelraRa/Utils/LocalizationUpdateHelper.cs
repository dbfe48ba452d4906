/*
 * Start runs UpdateLang only in the editor and only when Session.CheckInstance(true) is false.
 * UpdateLang re-inits the session language, applies the inspector value and refreshes texts.
 */
using TeacherPro;
using UnityEngine;

namespace MelraRa.Utils
{
    public class LocalizationUpdateHelper : MonoBehaviour
    {
        public SystemLanguage language;

        public void UpdateLang()
        {
            Session.InitLang("");
            Session.ChangeLanguage(language);
            GameHelper.UpdateTextLanguage();
        }

        private void Start()
        {
            if (Session.CheckInstance(true) || !Application.isEditor)
                return;

            UpdateLang();
        }
    }
}
