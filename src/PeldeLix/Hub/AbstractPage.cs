using UnityEngine;

namespace PeldeLix.Hub
{
    public abstract class AbstractPage : MonoBehaviour
    {
        /// <summary>
        /// Reference of the controller.
        /// </summary>
        protected HubPageController pageController;

        [SerializeField]
        protected GameObject Loader;

        /// <summary>
        /// Name of the page, must be unique for each module.
        /// </summary>
        public abstract string Name
        {
            get;
        }

        /// <summary>
        /// The controller has to be stored before AfterInit runs, so subclasses can use
        /// pageController inside it.
        /// </summary>
        public void Init(HubPageController controller)
        {
            pageController = controller;

            AfterInit();
        }

        protected virtual void AfterInit() { }
    }
}
