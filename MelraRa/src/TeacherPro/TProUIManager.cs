/*
 * Central navigation controller for the teacher UI, reached through the singleton. It keeps the
 * lists of pages, panels and windows, opens one by type or instance while closing the others of
 * its kind, and looks them up by type. Awake wires the navigation toggles and the lesson button,
 * initializes every window and leaves only the start window open. It also remembers the panel and
 * toggle that were active before a page or toggle switch, so SetActiveLastPanelAndToggle can
 * return to them.
 */
using Cysharp.Threading.Tasks;
using System.Collections.Generic;
using JetBrains.Annotations;
using Lean.Gui;
using NaughtyAttributes;
using SimpleWifi.Win32Wrapper;
using TeacherPro.UIPrefabs;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using MelraRa;
using TeacherPro.Lessons;
using Utils;

namespace TeacherPro
{
    public class TProUIManager : Singleton<TProUIManager>
    {

        public LeanButton lessonBtn;
        public LeanToggle groupsTogg;

        public LeanToggle abacusTogg;
        public LeanToggle settingsTogg;
        public LeanToggle helpTogg;

        
        public UIOfflinePanel offlinePanel;

        [SerializeField] private List<Page> pages;
        [SerializeField] private List<Panel> panels;
        /// <summary>
        /// The four navigation toggles, in the order GetActiveToggle searches them.
        /// </summary>
        private readonly List<LeanToggle> _toggles = new List<LeanToggle>();
        public Transform windowsParent;
        /// <summary>
        /// Every Window under windowsParent, inactive ones included, collected in Awake.
        /// </summary>
        private Window[] _windows;
        /// <summary>
        /// Panel that SetActiveLastPanelAndToggle reopens, recorded by SetLastPanel.
        /// </summary>
        private Panel _lastActivePanel;
        /// <summary>
        /// Holds the toggle that was current before the present one. SetLastActiveToggle shifts
        /// values between this field and _currActiveToggle.
        /// </summary>
        private LeanToggle _lastActiveToggle;
        private LeanToggle _currActiveToggle;


        private void Awake()
        {
            UIOfflinePanel.SetInstance(offlinePanel);
            
            _windows = windowsParent.GetComponentsInChildren<Window>(true);

            // The groups toggle counts as current at start, so the first toggle switch records it
            // as the previous one.
            _currActiveToggle = groupsTogg;
            
            _toggles.AddRange(new []
            {
                groupsTogg,
                settingsTogg,
                abacusTogg,
                helpTogg
            });

            // These shared listeners are added before the per-toggle ones below, so they run first
            // and record the still-open panel before a new one replaces it. Switching on the
            // abacus toggle leaves any WiFi setup visible.
            foreach (var toggle in _toggles)
            {
                toggle.OnOn.AddListener(() =>
                {
                    SetLastPanel();
                    SetLastActiveToggle(toggle);

                    if (toggle != abacusTogg)
                    {
                        TryHideWifiSetup();
                    }
                });
            }

            lessonBtn.OnClick.AddListener(() =>
            {
                // Opens the group of the latest lesson. When it is not found, the first listed
                // group is used with a 45-minute lesson; with no groups, the click does nothing.
                var group = GetPanel<GroupsPanel>().GetById(LessonManager.I.LatestGroupId);
                if (group == null)
                {
                    if (GetPanel<GroupsPanel>().groups?.Count > 0)
                    {
                        group = GetPanel<GroupsPanel>().groups[0];
                        group.lessonMinutes = 45;
                    }
                    else
                    {
                        return;
                    }
                }
                SetLastPanel();
                OpenGroup(group);

                // This runs after OpenGroup, so the toggle still switched on becomes current and
                // the previous current becomes last.
                SetLastActiveToggle(GetActiveToggle());
                TryHideWifiSetup();
            });

            groupsTogg.OnOn.AddListener(() =>
            {
                OpenPanel<GroupsPanel>();
            });

            // Closes the panels but not other windows, then opens the settings window directly
            // rather than through OpenWindow.
            settingsTogg.OnOn.AddListener(() =>
            {
                CloseAllPanels();
                this.GetWindow<SettingsWind>().Open();
            });

            abacusTogg.OnOn.AddListener(() =>
            {
                OpenPanel<AbacusPanel>();
            });

            helpTogg.OnOn.AddListener(() =>
            {
                OpenPanel<HelpPanel>();
            });

            // Windows are initialized before they are closed, and the start window is the only one
            // opened afterwards.
            foreach (var window in _windows)
            {
                window.Init();
            }

            CloseAllPanels();
            CloseAllWindows();
            CloseAllPages();
            OpenWindow<StartWind>();
        }

        /// <summary>
        /// Records the panel and toggle in use and shows the lesson page alone. It then loads the
        /// group's students into the page's pre-game panel and connects the web socket to the group
        /// by its id.
        /// </summary>
        public void OpenGroup(Group group)
        {
            SetLastPanel();
            SetLastActiveToggle();
            OpenPage<LessonPage>();
            GetPage<LessonPage>().preGamePanel.UpdateStudents(group);
            Api.UtilsApi.wsApi.ConnectToGroup("teach", group.GroupId);
        }
        
        public void OpenGroup(int id)
        {
            // When the id is not in GroupsPanel, this logs an error and opens nothing.
            var group = GetPanel<GroupsPanel>().GetById(id);
            if (group != null)
            {
                OpenGroup(group);
            }
            else
            {
                DebugEx.LogError("There is no such group");
            }
        }

        /// <summary>
        /// Every page of type T is opened, not just the first, because the loop does not stop on a
        /// match.
        /// </summary>
        public void OpenPage<T>(bool closeAnother = true) where T : Page
        {
            if (closeAnother)
            {
                CloseAllPages();
            }

            foreach (var page in pages)
            {
                if (page is T t)
                {
                    t.Open();
                    DebugEx.Log($"Open page: {page.GetType()}");
                }
            }
        }

        /// <summary>
        /// All pages are closed even when the given page is not in the list, in which case nothing
        /// is opened.
        /// </summary>
        public void OpenPage(Page page)
        {
            CloseAllPages();

            foreach (var p in pages)
            {
                if (p == page)
                {
                    p.Open();
                    DebugEx.Log($"Open page: {p.GetType()}");
                }
            }
        }

        /// <summary>
        /// Opens only the first panel of type T and returns it. When none exists, it throws
        /// InvalidOperationException, after the other panels have already been closed if
        /// closeAnother is set.
        /// </summary>
        public T OpenPanel<T>(bool closeAnother = true) where T : Panel
        {
            if (closeAnother)
            {
                CloseAllPanels();
            }

            foreach (var panel in panels)
            {
                if (panel is T t)
                {
                    t.Open();
                    DebugEx.Log($"Open panel: {panel.GetType()}");
                    return t;
                }
            }

            throw new System.InvalidOperationException("There is no such panel");
        }

        /// <summary>
        /// Closes all windows, not the other panels, before opening the given panel.
        /// </summary>
        [UsedImplicitly]
        public void OpenPanel(Panel panel)
        {
            CloseAllWindows();
            panel.Open();
        }

        /// <summary>
        /// Returns null when no window of type T exists.
        /// </summary>
        public T OpenWindow<T>(bool closeAnother = true) where T : Window
        {
            if (closeAnother)
            {
                CloseAllWindows();
            }

            foreach (var window in _windows)
            {
                if (window is T t)
                {
                    window.Open();
                    DebugEx.Log($"Open window: {window.GetType()}");
                    return t;
                }
            }

            return null;
        }

        [UsedImplicitly]
        public void OpenWindow(Window window)
        {
            CloseAllWindows();
            window.Open();
        }

       
        public T GetPage<T>() where T : Page
        {
            Page page = null;
            foreach (var p in pages)
            {
                if (p is T)
                {
                    page = p;
                    break;
                }
            }

            return page as T;
        }

        /// <summary>
        /// The error is logged when the last panel is checked without a match. An empty list
        /// returns null without any log.
        /// </summary>
        public T GetPanel<T>() where T : Panel
        {
            Panel panel = null;
            for (int i = 0; i < panels.Count; i++)
            {
                var p = panels[i];
                if (p is T)
                {
                    panel = p;
                    break;
                }

                if (panels.Count == i + 1)
                {
                    DebugEx.LogError("There is no such panel");
                }
            }

            return panel as T;
        }

        public T GetWindow<T>() where T : Window
        {
            Window window = null;
            foreach (var w in _windows)
            {
                if (w is T)
                {
                    window = w;
                    break;
                }
            }

            return window as T;
        }

        /// <summary>
        /// Every page is closed, but only the active ones are logged.
        /// </summary>
        public void CloseAllPages()
        {
            foreach (var page in pages)
            {
                if (page.gameObject.activeSelf)
                {
                    DebugEx.Log($"Closing page: {page.GetType()}");
                }

                page.Close();
            }
        }

        public void TryHideWifiSetup()
        {
            if (WiFiSetup.IsSetupInProgress)
            {
                WiFiSetup.I.HideSetup();
            }
        }
        
        private void CloseAllPanels()
        {
            foreach (var panel in panels)
            {
                if (panel.gameObject.activeSelf)
                {
                    DebugEx.Log($"Closing panel: {panel.GetType()}");
                }

                panel.Close();
            }
        }

        /// <summary>
        /// Windows are turned off through their leanWind rather than a Close call.
        /// </summary>
        private void CloseAllWindows()
        {
            foreach (var w in _windows)
            {
                w.leanWind.TurnOff();
            }
        }

        /// <summary>
        /// Returns the first active panel in list order, or null.
        /// </summary>
        private Panel GetActivePanel()
        {
            foreach (var p in panels)
            {
                if (p.isActiveAndEnabled)
                {
                    return p;
                }
            }

            return null;
        }

        private LeanToggle GetActiveToggle()
        {
            foreach (var p in _toggles)
            {
                if (p.On)
                {
                    return p;
                }
            }

            return null;
        }

        /// <summary>
        /// Turning the last toggle on fires its OnOn listeners, which record the panel and toggle
        /// again and open that toggle's panel or window.
        /// </summary>
        public void SetActiveLastPanelAndToggle()
        {
            if (_lastActivePanel != null)
            {
                OpenPanel(_lastActivePanel);
            }

            if (_lastActiveToggle != null)
            {
                _lastActiveToggle.On = true;
            }
        }

        public void SetLastPanel(Panel panel = null)
        {
            // A passed panel takes precedence; otherwise the first active panel is used, which may
            // be null.
            _lastActivePanel = panel ?? GetActivePanel();
        }
        /// <summary>
        /// With a toggle, the current one becomes last and the given one becomes current: groups
        /// then abacus leaves last as groups and current as abacus. Without one, both fields are
        /// set to the toggle that is switched on now.
        /// </summary>
        public void SetLastActiveToggle(LeanToggle toggle = null)
        {
            if (toggle != null)
            {
                _lastActiveToggle = _currActiveToggle;
                _currActiveToggle = toggle;
            }
            else
            {
                _lastActiveToggle = GetActiveToggle();
                _currActiveToggle = _lastActiveToggle;
            }
        }

        /// <summary>
        /// Steps run in order: log out all sessions, start closing the web socket without waiting,
        /// end the lesson with true, show the auth page and hide any WiFi setup.
        /// </summary>
        public void Logout()
        {
            ESManager.I.LogoutAll();

            Api.UtilsApi.wsApi.ForceCloseAsync();
            LessonManager.I.EndLesson(true);
            OpenPage<AuthPage>();
            TryHideWifiSetup();
        }
    }
}
