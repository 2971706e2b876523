/*
 * List item for one achievement that shows the currency icon of the active world and raises an
 * event when its claim button is pressed. Start wires the button and sets the icons, and the
 * item's ID comes from its binding path.
 */
using BrataRen.Framework.DataBinding;
using BrataRen.Framework.DataBinding.UnityComponents;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.CityMerge.WorldArea;

namespace BrataRen.CityMerge.UI
{
    public class AchievementItemController : ListItemComponentBinding
    {
        #region Public_Fields
        public GameObject coin;
        public GameObject money;
        public GameObject aztec;
        public GameObject activeCoin;
        public GameObject activeMoney;
        public GameObject activeAztec;
        
        public Button claimButton;
        public Slider ProgressSlider;
        
        public delegate void OnClickedClaimDelegate(AchievementItemController item);
        
        public event OnClickedClaimDelegate OnClaimedEvent;
        #endregion


        #region Setup
        /// <summary>
        /// Parses the last dot-separated segment of ContextPath: a path ending in .12 gives 12, and
        /// a non-numeric segment gives 0 because TryParse fails.
        /// </summary>
        public int Id
        {
            get
            {
                var split = ContextPath.Split(new char[]{'.'});
                var last = split[split.Length-1]; //last one is the id of the achievement
                int id;
                int.TryParse(last, out id);
                return id;
            }
        }

        protected override void Start()
        {
            base.Start();
            claimButton.onClick.AddListener(OnClaim);
            Init();
        }

        /// <summary>
        /// Each world turns on its pair of plain and active icons and hides the others; any other
        /// world leaves all six hidden.
        /// </summary>
        public void Init()
        {
            //Set right icon
            var firstWorld = World.ActiveWorld == WorldType.First;
            coin.SetActive(firstWorld);
            activeCoin.SetActive(firstWorld);
            var secondWorld = World.ActiveWorld == WorldType.Second;
            money.SetActive(secondWorld);
            activeMoney.SetActive(secondWorld);
            var thirdWorld = World.ActiveWorld == WorldType.Third;
            aztec.SetActive(thirdWorld);
            activeAztec.SetActive(thirdWorld);
        }
        #endregion
        #region CustomMethods

            void OnClaim()
            {
                // Passes this item so one handler can serve every item in the list; with no
                // subscribers, nothing happens.
                if (OnClaimedEvent!=null) OnClaimedEvent(this);
            }

        #endregion


    }
}
