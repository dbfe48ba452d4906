/*
 * Groups the TopicButton children of one theme and tracks which of their toggles are on. Init must
 * run first: it fills levels in sibling order and wires each button's click to a callback that
 * receives this group and the clicked button. The selection methods then read or set toggle states
 * over that array, and SetTopic works as a single-choice setter. Each TopicButton takes its level,
 * topic string and topic_id from GameObject names when it wakes.
 */
using System;
using System.Linq;
using JetBrains.Annotations;
using Lean.Gui;
using UnityEngine;
using UnityEngine.UI;

namespace Panels.GameSettingsPanel
{  
    public class ThemeButtonGroup : MonoBehaviour
    {
        public ThemeType themeType;
        [NonSerialized]
        public TopicButton[] levels;
        public string ThemeShortName => name;

        public void Init(Action<ThemeButtonGroup, TopicButton> onTopicClick)
        {
            // Inactive children are included and the order follows sibling index, so levels.Last()
            // is the lowest child in the hierarchy.
            levels = GetComponentsInChildren<TopicButton>(true).OrderBy(button => button.Index).ToArray();
            foreach (var topicButton in levels)
            {
                // The foreach variable is captured per iteration, so each listener reports its own
                // button.
                topicButton.button.OnClick.AddListener(() => onTopicClick?.Invoke(this, topicButton));
            }
        }
        
        /// <summary>
        /// Passing null clears every level.
        /// </summary>
        public void SetTopic([CanBeNull] TopicButton topicButton)
        {
            foreach (var button in levels)
            {
                // This uses Unity object equality, not the Equals overload on TopicButton, so only
                // that exact instance is turned on and every other toggle is turned off.
                button.toggle.On = button == topicButton;
            }
        }

        public void SetMaxTopic()
        {
            // Last throws if levels is empty.
            SetTopic(levels.Last());
        }
        
        public void ClearTopic()
        {
            SetTopic(null);
        }

        public int GetSelectedLevel()
        {
            // The last toggle that is on, in sibling order, wins; with none on the result is 0.
            var topicButton = levels.LastOrDefault(button => button.toggle.On);

            return topicButton == null ? 0 : topicButton.level;
        }

        public int[] GetSelectedLevels()
        {
            var topicButtons = levels.Where(button => button.toggle.On);
            // When nothing is on, a fixed {2} is returned instead of an empty array; e.g. toggles
            // on for levels 1 and 3 give {1, 3}.
            return topicButtons.Any()
                ? topicButtons.Select(button => button.level).ToArray()
                : new[] {2};
        }

        public System.Collections.Generic.List<TopicButton> GetSelectedButtons()
        {
           return levels.Where(button => button.toggle.On).ToList();
        }
    }

    /// <summary>
    /// ExecuteInEditMode makes Awake run in the editor too, so the names are parsed there as well.
    /// </summary>
    [ExecuteInEditMode]
    public class TopicButton : MonoBehaviour
    {
        public LeanToggle toggle;

        public LeanButton button;

        public Text buttonText;

        [NonSerialized]
        public int level;
        [NonSerialized]
        public string topic;
        [NonSerialized]
        public int topic_id;

        public int Index => transform.GetSiblingIndex();
        
        /// <summary>
        /// This overload does not override Equals(object), so == and default collection lookups
        /// keep reference semantics; it compares topic strings only.
        /// </summary>
        public bool Equals(TopicButton other)
        {
            return topic == other.topic;
        }

        public void SetInteractable(bool interactable)
        {
            button.interactable = interactable;
        }

        void Awake()
        {
            // The GameObject name must be an integer string, or int.Parse throws; e.g. a button
            // named 3 under a grandparent named Add gets level 3 and topic Add3.
            level = int.Parse(name);
            var topicName = transform.parent.parent.name;
            topic = topicName + name;
            topic_id = Api.Types.AccessStatus.GetOldTopic(topic);
        }
    }
}
