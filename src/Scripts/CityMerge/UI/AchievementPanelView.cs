/*
 * Hosts the achievement list. Each time the list binding creates its items, the Awake callback
 * collects every AchievementItemController under achievementItemRoot again and routes each item's
 * claimed event to one handler, which forwards to the callback given to BindOnItemClickedHandler.
 * StartItems initialises only the items collected so far, so it needs to run after items exist.
 */
using System.Collections.Generic;
using BrataRen.CityMerge.Audio;
using BrataRen.Framework.DataBinding.UnityComponents;
using BrataRen.Framework.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.Events;

namespace BrataRen.CityMerge.UI.Views
{
    public class AchievementPanelView : UIView
    {
        public Button closeButton;
        public List<AchievementItemController> achievementItems;
        public ListComponentBinding achievementListComponentBinding;

        private UnityAction<AchievementItemController> onItemClicked;
        public GameObject achievementItemRoot;

        public void BindCloseButtonHandler(UnityAction onClick)
        {
            closeButton.onClick.AddListener(onClick);
        }

        public void BindOnItemClickedHandler(UnityAction<AchievementItemController> onClick)
        {
            onItemClicked = onClick;
        }
        
        protected override void Awake()
        {
            base.Awake();
           
            achievementListComponentBinding.OnListItemsCreatedEvent += () =>
            {
                achievementItems = new List<AchievementItemController>(achievementItemRoot.GetComponentsInChildren<AchievementItemController>());
                // Detaching before attaching means an item that is collected again after a rebuild
                // still has the handler only once.
                DetachEventHandlers();
                AttachEventHandlers();
            };
        }
        public void StartItems()
        {
            foreach (var item in achievementItems)
            {
                item.Init();
            }
        }

        private void DetachEventHandlers()
        {
            foreach (var item in achievementItems)
            {
                item.OnClaimedEvent -= OnItemClaimed;
            }
        }

        private void AttachEventHandlers()
        {
            foreach (var item in achievementItems)
            {
                item.OnClaimedEvent += OnItemClaimed;
            }
        }

        private void OnItemClaimed(AchievementItemController itemController)
        {
            // A claim made before any handler is bound is dropped.
            if (onItemClicked != null)
            {
                onItemClicked(itemController);
            }
        }
    }
}
