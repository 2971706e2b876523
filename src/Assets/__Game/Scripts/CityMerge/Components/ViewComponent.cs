/*
 * Entitas component that links an entity to its GameObject and drives that object's visuals. It
 * moves the view, sets sprite sort orders, and re-parents the building sprite under a pooled
 * "PartyAnim" object to play or stop the party animation. It also resizes an "ice" child sprite to
 * show freeze progress.
 */
using System;
using System.Linq;
using Entitas;
using Entitas.Unity.VisualDebugging;
using BrataRen.Framework.Pooling;
using BrataRen.Framework.Services;
using UnityEngine;

namespace BrataRen.CityMerge.Components
{
    [Game]
    public class ViewComponent : IComponent
    {
        public GameObject view;
        public int entityId;

        public void LerpViewToPosition(Vector3 end, float duration = 0.1f, LeanTweenType easeType = LeanTweenType.linear, Action onComplete = null)
        {
            // On completion the position is set to the end point exactly, and only then is
            // onComplete called.
            LeanTween.move(view, end, duration).setEase(easeType).setOnComplete(() =>
            {
                SetViewToPosition(end);
                if (onComplete != null) onComplete();
            });
        }

        public void SetViewToPosition(Vector3 position)
        {
            view.transform.position = position;
        }

        public void SetViewLayerOrder(int sortOrder){
            // Spaces layer orders four apart so child sprites can sit in between; order 3 becomes
            // 12, and the "ice" child gets 13.
            SetSpriteRendererSortLayer(sortOrder * 4);
        }

        public void SetSpriteRendererSortLayer(int sortOrder){
            if(view != null){
                // GetComponentInChildren also searches the view object itself, so the first
                // renderer found becomes the base order.
                SpriteRenderer renderer = view.GetComponentInChildren<SpriteRenderer>();

                if(renderer != null){
                    renderer.sortingOrder = sortOrder;

                    var iceT = view.transform.Find("ice");
                    if(iceT != null){
                        iceT.GetComponent<SpriteRenderer>().sortingOrder = sortOrder + 1;
                    }
                }
            }
        }
        
        public void SetPartyHouse(bool value){
            SetPlayNode(value);
            // SetPlayNode has an empty body, so only passing true has any effect here.
            if (value == true)
                SetPartyAnimation(value);
        }

        public void SetPartyAnimation(bool value)
        {
            var node = view.GetComponentInChildren<SpriteRenderer>().gameObject;
            // Looks on the sprite's current parent, which is the party animator object if a party
            // animation is already applied.
            var animators = node.transform.parent.gameObject.GetComponents<Animator>();
            var animatorObject = animators.Where(
                component => component!=null && component.gameObject.name.ToLower().Contains("partyanim")
                ).Select(component => component.gameObject).FirstOrDefault();
            
            // If no such animator is found, an object is requested from the pool under the key
            // "PartyAnim".
            var animatorObjectCreated = animatorObject ?? ServiceLocator.Instance.GetService<PoolProvider>().RequestGameObject("PartyAnim");

            if (value)
            {
                animatorObjectCreated.transform.SetParent(view.gameObject.transform);
                animatorObjectCreated.transform.position = view.transform.position;

                // The sprite node is moved under the animator object so the animator can drive it;
                // it is re-centred on the view position.
                node.transform.SetParent(animatorObjectCreated.transform);
                node.transform.position = view.transform.position;

                animatorObjectCreated.SetActive(true);
            }
            else
            {
                if (view.GetComponentInChildren<Animator>() != null)
                {

                    var animatorC = node.transform.parent.gameObject.GetComponent<Animator>();
                    // The sprite is restored only if its parent carries an Animator whose object
                    // name matches; that parent is then destroyed.
                    if (animatorC != null && animatorC.gameObject.name == animatorObjectCreated.gameObject.name)
                    {
                        var parentObj = node.transform.parent.gameObject;

                        node.transform.SetParent(view.transform);
                        node.transform.position = view.transform.position;
                        parentObj.DestroyGameObject();
                    }
                    animatorObjectCreated.gameObject.DestroyGameObject();
                }
            }
        }

        public void SetPlayNode(bool value){
        }

        public void RemovePartyHouse()
        {
            // Does nothing unless an Animator exists under the view; in that case it stops the
            // animation and hides the first particle system found.
            if (view.GetComponentInChildren<Animator>() != null)
            {
                SetPartyAnimation(false);
                var emmitor = view.GetComponentInChildren<ParticleSystem>();
                if (emmitor != null)
                {
                    var emmitorObj = emmitor.gameObject;
                    emmitorObj.SetActive(false);
                }
            }
        }
        
        public void UpdateFreezeAnimation(float progress){
            // Requires an "ice" child with a SpriteRenderer; Find returns null otherwise, and the
            // next line fails.
            Transform icon = view.transform.Find("ice");
            SpriteRenderer iceRenderer = icon.GetComponent<SpriteRenderer>();

            float h = iceRenderer.sprite.rect.size.y * progress;
            if(h > iceRenderer.sprite.rect.size.y){
                h = iceRenderer.sprite.rect.size.y;
            }
            
            // Scales pixel sizes by 0.01. Example: a 200×300 px sprite at progress 0.5 gets size
            // (2, 1.5); the height is capped once progress exceeds 1.
            iceRenderer.size = new Vector2(iceRenderer.sprite.rect.size.x * 0.01f, h * 0.01f);
        }
    }
}
