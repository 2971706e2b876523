using System.Collections;
using Newtonsoft.Json;
using UnityEngine;

namespace BrataRen.CityMerge.Tutorial
{
    /// <summary>Root of Data/tutorial.</summary>
    public class TutorialDataRoot
    {
        public TutorialData[] tutorialData;
    }

    /// <summary>One tutorial step: starts when all its conditions are triggers of the context, ends on dismissWhen.</summary>
    public class TutorialData
    {
        /// <summary>
        /// Used to build the "&lt;id&gt;_completed" and "after_&lt;id&gt;" trigger names.
        /// </summary>
        public string id;
        public int step;
        public string text;
        public string[] conditions;
        /// <summary>
        /// Null completes the tutorial on dismissal. Otherwise this is the trigger name that
        /// completes it.
        /// </summary>
        public string completeWhen;
        /// <summary>
        /// Compared against "tap_anywhere", "tap_highlight", "finger_down", "button_click",
        /// "open_crate" and "merge_building".
        /// </summary>
        public string dismissWhen;
        public bool pauseGame;
        public bool raycast;
        public bool ignoreWeirdLoop;
        public bool showHighlight;
        public bool isAlignedToLeft;
        public bool isAlignedToRight;
        public bool showAnimation;
        public bool hasArrow;
        public Vector2 popupPosition;
        public Vector2 animationPosition;
        public Vector2 arrowPosition;
        public float arrowRotation;
        /// <summary>
        /// Authored in 1080x1920 canvas pixels, measured from the bottom-left.
        /// </summary>
        public Rect[] highlightRects;
        public Rect buttonRect;
        public string buttonText;
        public string animation;
        public string[] hideUI;

        /// <summary>
        /// Runtime state, never read from JSON.
        /// </summary>
        [JsonIgnore]
        public bool isCompleted;
        [JsonIgnore]
        public IEnumerator loop;
    }
}
