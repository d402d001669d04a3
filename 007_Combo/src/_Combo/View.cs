/*
 * Shared life cycle for the SDK's views, with one static instance list per view type. Instantiate
 * clones the prefab named by the type's ViewPrefab attribute and registers the clone. Destroy
 * unregisters and destroys one view, and DestroyAll does so for every registered view of that
 * type. Show activates the object, and both Show and Hide run the subclass coroutine between the
 * before and after hooks.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace _Combo
{
    /// <summary>
    /// Base of the SDK's views: each is cloned from the prefab its [ViewPrefab] names, and runs its
    /// OnShow/OnHide coroutines between the ViewCallbacks hooks.
    /// </summary>
    internal abstract class View<T> : MonoBehaviour where T : View<T>
    {
        /// <summary>
        /// There is a separate list for each T, because a generic class has separate static fields
        /// for each closed type. ToastView.DestroyAll therefore never touches alerts.
        /// </summary>
        private static readonly List<T> instances = new List<T>();

        /// <summary>
        /// Throws ArgumentException when the prefab is missing, as Object.Instantiate(null) does.
        /// </summary>
        public static T Instantiate()
        {
            var prefab = (ViewPrefabAttribute)Attribute.GetCustomAttribute(typeof(T), typeof(ViewPrefabAttribute));
            var gameObject = (GameObject)UnityEngine.Object.Instantiate(prefab.Instantiate());
            var view = gameObject.GetComponent<T>();
            instances.Add(view);
            return view;
        }

        public static void DestroyAll()
        {
            // Iterates over a copy because each Destroy removes its view from the list. Entries
            // whose objects Unity has already destroyed compare equal to null and are skipped.
            foreach (var view in instances.ToArray())
            {
                if (view != null)
                {
                    view.Destroy();
                }
            }
            instances.Clear();
        }

        protected abstract IEnumerator OnShow();

        protected abstract IEnumerator OnHide();

        public void Show()
        {
            Show(null);
        }

        public void Show(ViewCallbacks callbacks)
        {
            gameObject.SetActive(true);
            StartCoroutine(Run(OnShow(), callbacks?.BeforeShow, callbacks?.AfterShow));
        }

        public void Hide()
        {
            Hide(null);
        }

        public void Hide(ViewCallbacks callbacks)
        {
            // Hide does not deactivate or destroy the object; callers do that in AfterHide when
            // they need to.
            StartCoroutine(Run(OnHide(), callbacks?.BeforeHide, callbacks?.AfterHide));
        }

        public void Destroy()
        {
            instances.Remove((T)this);
            UnityEngine.Object.Destroy(gameObject);
        }

        private static IEnumerator Run(IEnumerator routine, Action before, Action after)
        {
            before?.Invoke();
            // Yielding the inner enumerator makes Unity run it to completion before the after hook
            // runs, so AfterShow fires only once the show animation has ended.
            yield return routine;
            after?.Invoke();
        }
    }
}
