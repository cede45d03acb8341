/*
 * Base screen: Initialise keeps the prefab and sprite managers for subclasses, and SetActive shows
 * or hides the whole game object; both are virtual.
 */
using UnityEngine;

namespace GridUI
{
    public class GameScreen : MonoBehaviour
    {
        protected PrefabManager prefabManager;
        protected SpriteManager spriteManager;

        public virtual void Initialise(PrefabManager prefabManager, SpriteManager spriteManager)
        {
            this.prefabManager = prefabManager;
            this.spriteManager = spriteManager;
        }

        public virtual void SetActive(bool isActive)
        {
            gameObject.SetActive(isActive);
        }
    }
}
