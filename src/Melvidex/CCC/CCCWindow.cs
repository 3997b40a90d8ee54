/*
 * Base for windows: Open activates the object and then calls OnOpen, Close calls OnClose(false)
 * and then deactivates, Awake calls OnInit, and destruction calls OnClose(true), so a subclass can
 * tell a close from a teardown.
 */
using UnityEngine;

namespace Melvidex.CCC
{
    public abstract class CCCWindow : MonoBehaviour
    {
        protected abstract void OnInit();
        protected abstract void OnOpen();
        protected abstract void OnClose(bool wasDestroyed);

        public void Open()
        {
            gameObject.SetActive(true);
            OnOpen();
        }

        public void Close()
        {
            OnClose(false);
            gameObject.SetActive(false);
        }

        private void Awake()
        {
            OnInit();
        }

        private void OnDestroy()
        {
            OnClose(true);
        }
    }
}
