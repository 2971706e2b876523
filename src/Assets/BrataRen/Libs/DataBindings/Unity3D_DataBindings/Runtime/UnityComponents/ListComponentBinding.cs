/*
 * Builds list rows inside a ScrollRect from a comma-separated string of data paths. When the bound
 * string changes, every existing row is detached and parked in a pool. One
 * ListItemComponentBinding per path is then taken from the pool or instantiated, given a
 * RootPathComponent with that path as prefix and this binding's context, parented under
 * scrollContent and activated. Creation is announced a frame later through
 * OnListItemsCreatedEvent, and removal at once through OnListItemsDestroyedEvent.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using BrataRen.Framework.DataBinding.Utils;

namespace BrataRen.Framework.DataBinding.UnityComponents
{

    public class ListComponentBinding : ComponentBinding<ScrollRect, string>
    {
        public delegate void OnListItemsCreatedDelegate();
        public delegate void OnListItemsDestroyedDelegate();
        public event OnListItemsCreatedDelegate OnListItemsCreatedEvent;
        public event OnListItemsDestroyedDelegate OnListItemsDestroyedEvent;

        public ListItemComponentBinding prefab;
        public Transform scrollContent;

        private string oldValue;
        private List<ListItemComponentBinding> listItems = new List<ListItemComponentBinding>();
        private Queue<ListItemComponentBinding> inactivePool = new Queue<ListItemComponentBinding>();
        
        // Unity Functions
        #region Mono Functions
        protected override void Awake()
        {
            base.Awake();
        }
        #endregion Mono Functions

        #region Public Methods       
        public List<ListItemComponentBinding> GetCurrentListItems()
        {
            // Returns a copy, so callers cannot change the internal list.
            return new List<ListItemComponentBinding>(listItems);
        }

        public List<T> GetCurrentListItems<T>()
        {
            List<T> list = new List<T>();

            foreach (var item in listItems)
            {
                // GetComponent yields null for rows lacking T, so the result still has one entry
                // per row.
                list.Add(item.GetComponent<T>());
            }

            return list;
        }

        #endregion Public Methods

        #region Private Methods 
        private ListItemComponentBinding GetItemPrefab()
        {
            if (inactivePool.Count > 0)
            {
                // The pool is first-in first-out, so rows are reused in the order they were
                // cleared.
                return inactivePool.Dequeue();
            }
            
            return Instantiate(prefab);
        }

        private void ReturnItemPrefab(ListItemComponentBinding item)
        {
            item.gameObject.SetActive(false);
            inactivePool.Enqueue(item);
        }

        private void CreateListObjects(string newValue)
        {
            // If no data provided, just return
            if (string.IsNullOrEmpty(newValue)) { oldValue = newValue; return; }

            // Each piece becomes one row's root path without trimming, so "items.0, items.1" gives
            // roots "items.0" and " items.1".
            string[] paths = newValue.Split(',');

            foreach (var path in paths)
            {                               
                var prefabObj = GetItemPrefab();                
                RootPathComponent rootPathComponent = prefabObj.GetComponent<RootPathComponent>();
                if (rootPathComponent == null)
                {
                    rootPathComponent = prefabObj.gameObject.AddComponent<RootPathComponent>();
                }

                // A pooled row still carries its previous prefix on the same RootPathComponent, so
                // the new root is set and the child paths are refreshed.
                rootPathComponent.RootPath = path;
                rootPathComponent.RefreshChildPaths();

                DBLogger.LogWarning("Root path set to: " + rootPathComponent.rootPath);
                prefabObj.transform.SetParent(scrollContent.transform);
               
                listItems.Add(prefabObj); // Add to the component binding list

                prefabObj.transform.localPosition = Vector3.zero;
                prefabObj.transform.localScale = Vector3.one;
                // Assigned after parenting; ResolveContext keeps a context that is already set
                // instead of searching ancestors.
                prefabObj.ComponentContext = context;
            }

            // This ensures that the list is update so it doesn't need a refresh
            scrollContent.GetComponent<LayoutGroup>().CalculateLayoutInputVertical();

            // Activation comes after the layout pass and covers every row, including pooled ones
            // that ReturnItemPrefab deactivated.
            foreach (var item in listItems)
            {
                item.gameObject.SetActive(true);
            }

            StartCoroutine(SendItemsCreatedEvent());
            oldValue = newValue;          
        }

        private IEnumerator SendItemsCreatedEvent()
        {
            yield return new WaitForEndOfFrame();
            if (OnListItemsCreatedEvent != null) { OnListItemsCreatedEvent(); }
        }

        private void ClearListObjects()
        {
            foreach (var item in listItems)
            {
                item.transform.SetParent(null);
                ReturnItemPrefab(item);
            }

            listItems.Clear();

            if (OnListItemsDestroyedEvent != null) { OnListItemsDestroyedEvent(); }
        }

        protected override void OnValueChanged(string newValue)
        {
            // Rebuilds only when the string differs from the last one built. A repeated "a,b" is
            // ignored, while going from null to "" still clears the list.
            if (string.Compare(oldValue, newValue) != 0)
            {
                Debug.LogWarning("Creating list items: " + this.gameObject.name);
                ClearListObjects();
                CreateListObjects(newValue);
            }
        }


        #endregion
    }
}
