/*
 * Drives a floating popup that shows a value and one icon, drifts up and fades out over moveTime,
 * then deactivates itself. SetImageType shows the icon whose index matches the
 * FloatingGameObjectType value among coin, bucks and party note. SetDoubleCoinProduction swaps the
 * coin for its doubled version. Animate first restores full opacity, so a pooled popup can run
 * again after a previous animation.
 */
using System;
using Game.Scripts.Utils;
using TMPro;
using UnityEngine;

namespace BrataRen.CityMerge {
  public class FloatingGameObject : MonoBehaviour {
    public float moveAmount;
    public float moveTime;
    
    public TextMeshPro TMpro;
    public SpriteRenderer coin;

    public GameObject coinObj;
    public GameObject DoubleCoinObj;
    public GameObject bucksObj;
    public GameObject partyNoteObj;

    private readonly GameObject[] _gameObjects;
    public Material[] PartyNoteMaterials;

    /// <summary>
    /// Unity sets inspector fields after the constructor runs, so Awake fills the array again with
    /// the assigned objects.
    /// </summary>
    public FloatingGameObject() {
      _gameObjects =  new GameObject[3];
      _gameObjects [0] = coinObj;
      _gameObjects[1] = bucksObj;
      _gameObjects[2] = partyNoteObj;
    }

    private void Awake() {
      _gameObjects[0] = coinObj;
      _gameObjects[1] = bucksObj;
      _gameObjects[2] = partyNoteObj;
    }

    public void SetText(String text, Color color) {
      String t = String.Format("{0:0.00}", text);
      if (TMpro != null) {
        TMpro.text = t;
        TMpro.color = color;
      }
    }

    public void SetText(String text) {
      if (TMpro != null) TMpro.text = text;
    }

    public void SetDoubleCoinProduction(bool value) {
      if (coinObj != null) coinObj.SetActive(!value);
      if (DoubleCoinObj != null) {
        DoubleCoinObj.SetActive(value);
      }
    }

    public void Animate() {
      if(coin != null) {
        coin.color = Color.white;
      }

      if(TMpro != null) {
        TMpro.alpha = 1;
      }

      // Cancels tweens already running on this GameObject before starting new ones.
      LeanTween.cancel(gameObject);
      // Moves up by moveAmount from the current local y, so each run starts where the object now
      // sits. On completion the object is deactivated.
      LeanTween.moveLocalY(gameObject, transform.localPosition.y + moveAmount, moveTime)
        .setEase(LeanTweenType.easeOutQuad)
        .setOnComplete(() => {
          gameObject.SetActive(false);
        });

      if(TMpro != null) {
        // Fades the text alpha from its reset value of 1 to 0 over the same duration as the move.
        LeanTween.value(TMpro.gameObject, TMpro.alpha, 0, moveTime)
          .setEase(LeanTweenType.easeInCubic)
          .setOnUpdate((val) => {
            TMpro.alpha = val;
          }
        );
      }

      if (coin != null) {
        LeanTween.color(coin.gameObject, new Color(1, 1, 1, 0), moveTime)
          .setEase(LeanTweenType.easeInCubic);
      }
    }

    public void SetImageType(FloatingGameObjectType type) {

      // For example, a type with value 1 shows bucks and hides the coin and party note; a value
      // outside 0 to 2 hides all three.
      for (int i = 0; i < _gameObjects.Length; i++) {
        GameObject imageObject = _gameObjects[i];
        if (imageObject != null) {
          imageObject.SetActive(i == (int) type);
        }
      }
    }
  }
}
