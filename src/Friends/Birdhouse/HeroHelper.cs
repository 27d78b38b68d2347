/*
 * Runs a callback over HeroControllers under the enclosing SceneController, either every one or
 * only those whose tracking face targets this object's transform. Without a SceneController
 * parent, neither method calls the block.
 */
using UnityEngine;

namespace Friends.Birdhouse {
  public class HeroHelper : MonoBehaviour {
    public delegate void HeroBlock(HeroController hero);

    public void EachHero(HeroBlock block) {
      var sceneController = GetComponentInParent<SceneController>();
      if (sceneController != null) {
        var heroList = sceneController.GetComponentsInChildren<HeroController>();
        foreach (var hero in heroList) {
          if (hero != null) {
            block(hero);
          }
        }
      }
    }

    public void EachHeroLookingAtThis(HeroBlock block) {
      var sceneController = GetComponentInParent<SceneController>();
      if (sceneController != null) {
        var heroList = sceneController.GetComponentsInChildren<HeroController>();
        foreach (var hero in heroList) {
          // A hero counts only when it has a Face and that face's Target is exactly this object's
          // transform.
          if (hero != null && hero.Face != null && hero.Face.Target == GetComponent<Transform>()) {
            block(hero);
          }
        }
      }
    }
  }
}
