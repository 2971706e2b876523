/*
 * Each entry in the shop list wires its buy button, and its rewarded button if one is assigned, to
 * events that pass this item to whatever subscribed, so the item itself performs no purchase. On
 * Start it also shows the currency icon that matches the active world and hides the others.
 * UpdateBuildingImage swaps the building sprite for a given level and world.
 */
using UnityEngine;
using UnityEngine.UI;

namespace BrataRen.CityMerge.UI
{
    public class ShopItemController : Framework.DataBinding.UnityComponents.ListItemComponentBinding
    {
        [SerializeField]
        public Text costText;

        [SerializeField]
        public Button buyButton;

        [SerializeField]
        public Button rewardedButton;

        private GameDataContext gameDataContext; 
        private ShopPanelController shopPanelController;

        public GameObject coin;
        public GameObject money;
        public GameObject winterCoin;

        public GameObject NewImage;

        public GameObject buildingImage;

        private System.Collections.Generic.List<SpriteRenderer> childSprites;
        private System.Collections.Generic.List<Button>         childButtons;

        private Data.DataProvider dataProvider;

        public ShopItemController() { }

        /// <summary>
        /// Stores the panel controller; an instance made through the parameterless constructor
        /// leaves it null.
        /// </summary>
        public ShopItemController(ShopPanelController shopPanelController)
        {
            this.shopPanelController = shopPanelController;
        }
        public delegate void OnClickedBuyDelegate(ShopItemController item);
        public event OnClickedBuyDelegate OnClickedBuyEvent;

        public delegate void OnClickedRewardDelegate(ShopItemController item);
        public event OnClickedRewardDelegate OnClickedRewardEvent;

        // Use this for initialization
        override protected void Start()
        {
            base.Start();

            // buyButton has no null check and must be assigned, while rewardedButton is optional.
            buyButton.onClick.AddListener(OnClickedBuy);
            if (rewardedButton != null)
            {
                rewardedButton.onClick.AddListener(OnClickedRewarded);
            }

            
            // Each icon is optional and tested on its own against the world at Start, so with
            // WorldType.Second only money is shown and coin and winterCoin are hidden; a later
            // world change does not re-run this.
            if (coin != null)
            {
                coin.SetActive(BrataRen.CityMerge.WorldArea.World.ActiveWorld == BrataRen.CityMerge.WorldArea.WorldType.First);
            }

            if (money != null)
            {
                money.SetActive(BrataRen.CityMerge.WorldArea.World.ActiveWorld == BrataRen.CityMerge.WorldArea.WorldType.Second);
            }

            if (winterCoin != null)
            {
                winterCoin.SetActive(BrataRen.CityMerge.WorldArea.World.ActiveWorld == BrataRen.CityMerge.WorldArea.WorldType.Third);
            }
        }

        void OnClickedBuy()
        {

            // An event with no subscribers is null, so the check keeps a click with no listener
            // from throwing.
            if (OnClickedBuyEvent != null)
            {
                OnClickedBuyEvent(this);
            }
        }

        void OnClickedRewarded()
        {
            if (OnClickedRewardEvent != null)
            {
                OnClickedRewardEvent(this);
            }

        }
        public void UpdateBuildingImage(int buildingVoLevel, global::BrataRen.CityMerge.WorldArea.WorldType worldType)
        {
            // buildingImage must carry an Image component, because GetComponent returns null
            // otherwise and setting sprite on it throws.
            this.buildingImage.GetComponent<Image>().sprite = BuildingImageFactory.Instance.GetBuildingImage(buildingVoLevel,worldType);
        }
    }
}
